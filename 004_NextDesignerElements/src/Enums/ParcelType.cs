/*
 * Marks a parcel as normal or excluded, serialized to JSON by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NextDesignerElements.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ParcelType
    {
        // basic
        Normal,

        Excluded
    }
}
