/*
 * Names the building dimension a constraint limits (height, length, width or number of levels),
 * serialized to JSON by name.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NextDesignerElements.Enums
{
    /// <summary>
    /// Type of constraint.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ConstraintType
    {
        BuildingHeight,
        BuildingLength,
        BuildingWidth,     
        BuildingNumberOfLevels
    }
}
