/*
 * Lists ray outcome states, which Json.NET writes as names rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NextDesignerGeometry.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RayResultState
    {
        Ready,
        Miss,
        Hit,
        HitButTooFar,
    }
}
