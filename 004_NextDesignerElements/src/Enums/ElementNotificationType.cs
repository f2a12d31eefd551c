/*
 * Kinds of element notification, covering parcel intersections, missing circulation and parent
 * mismatches; written to JSON by member name and usable in IElementNotifications ignore sets.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NextDesignerElements.Enums
{
    /// <summary>
    /// Type of notification.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ElementNotificationType
    {
        BuildingAxisIntersectionWithParcel,
        NoCirculation,
        BuildingMassIntersectionWithParcel,
        GeometricallyNotInsideParent,
        InvalidTypeOfParent
    }
}
