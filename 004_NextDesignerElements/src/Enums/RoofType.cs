/*
 * Roof shapes: flat, gable or hip, serialized as enum names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NextDesignerElements.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RoofType
    {
        Flat,
        Gable,
        Hip
    }
}
