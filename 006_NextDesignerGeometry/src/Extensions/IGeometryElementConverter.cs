/*
 * Tags each IGeometryElement written to JSON with a "Kind" name and uses that name on reading to
 * pick the concrete type, so Element.Geometry round-trips through an interface-typed property. The
 * reader's table and the writer's type checks must list the same kinds.
 */
using Newtonsoft.Json.Linq;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;

namespace NextDesignerGeometry.Extensions {

    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class IGeometryElementConverter : JsonConverter<IGeometryElement> {
        /// <summary>
        /// Maps each "Kind" value to the concrete type that ReadJson deserializes into.
        /// </summary>
        private static readonly Dictionary<string, Type> _map = new Dictionary<string, Type> {
            ["Point"] = typeof(Point),
            ["Line"] = typeof(Line),
            ["Polyline"] = typeof(Polyline),
            ["Ray"] = typeof(Ray),
            ["Mesh"] = typeof(Mesh),
        };

        public override IGeometryElement ReadJson(
            JsonReader reader, Type objectType,
            IGeometryElement existingValue, bool hasExistingValue,
            JsonSerializer serializer) {
            var obj = JObject.Load(reader);
            // A missing "Kind" yields null, which makes the dictionary lookup below throw
            // ArgumentNullException instead of the JsonSerializationException.
            var kind = (string)obj["Kind"];

            if (!_map.TryGetValue(kind, out var concrete))
                throw new JsonSerializationException(
                    $"Unknown geometry kind “{kind}”");

            return (IGeometryElement)obj.ToObject(concrete, serializer);
        }

        public override void WriteJson(
            JsonWriter writer, IGeometryElement value, JsonSerializer serializer) {
            JObject o = JObject.FromObject(value, serializer);

            string kind;
            // Each type test picks the name that ReadJson maps back to that same type.
            if (value is Point)
                kind = "Point";
            else if (value is Line)
                kind = "Line";
            else if (value is Polyline)
                kind = "Polyline";
            else if (value is Ray)
                kind = "Ray";
            else if (value is Mesh)
                kind = "Mesh";
            else
                throw new JsonSerializationException(
                         $"Unexpected {value.GetType()}");
            // The tag is added as the first property of the written object.
            o.AddFirst(new JProperty("Kind", kind));
            o.WriteTo(writer);
        }
    }
}
