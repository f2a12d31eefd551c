using System;

namespace NextDesignerElements.Interfaces
{
    /// <summary>
    /// Object with Guid.
    /// </summary>
    public interface IGuid
    {
        /// <summary>
        /// Guid of element.
        /// </summary>
        Guid Guid { get; }
       
    }
}
