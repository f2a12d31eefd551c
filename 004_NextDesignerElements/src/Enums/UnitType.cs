/*
 * Unit a property value carries; None, the first member, is the default. Unlike most enums here,
 * it has no StringEnumConverter attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NextDesignerElements.Enums
{
    public enum UnitType
    {
        None,
        Area,
        Length,
        Degree,
        Radians,
        LocationDegree,
        Ratio,
        TrueNorth
    }
}
