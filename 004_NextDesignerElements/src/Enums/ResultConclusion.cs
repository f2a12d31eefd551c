/*
 * Outcome of a result: accepted, rejected or unknown, written to JSON as names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NextDesignerElements.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ResultConclusion
    {
        // basic
        Accepted,
        Rejected,
        Unknown
    }
}
