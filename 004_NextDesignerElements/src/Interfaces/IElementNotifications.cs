using System.Collections.Generic;
using NextDesignerElements.Enums;

namespace NextDesignerElements.Interfaces
{
    /// <summary>
    /// Element that can generate notifications.
    /// </summary>
    public interface IElementNotifications
    {
        /// <summary>
        /// Generates the notifications of the element.
        /// </summary>
        /// <param name="typesToIgnore">The types to ignore.</param>
        List<ElementNotification> ToElementNotifications(HashSet<ElementNotificationType> typesToIgnore);
    }



}
