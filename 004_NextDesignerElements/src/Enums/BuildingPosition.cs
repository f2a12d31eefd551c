/*
 * Places a building in the middle, left or right, serialized by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NextDesignerElements.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum BuildingPosition
    {
        // basic
        Middle,
        Left,
        Right
    }
}
