using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NextDesignerGeometry.Extensions {
    /// <summary>
    /// Class Element, containing generic GeometryElements with additional needed data [Color, Guid, Properties] etc.
    /// </summary>
    public class Element : IComparableWithinTolerance, IAxisBoundable, IProperties, IJsonConvertable {
        // Properties
        /// <summary>
        /// Name of the element for demonstration puproses
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        /// <summary>
        /// The Geometry of this element
        /// </summary>
        [JsonConverter(typeof(IGeometryElementConverter))]
        public IGeometryElement Geometry { get; private set; }

        /// <summary>
        /// Color for console representation etc.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Color Color { get; }

        /// <summary>
        /// Possible Properties used by the solver, will add properties to Interpretation
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> Properties { get; set; }

        /// <summary>
        /// Guid of the element [mainly for reconstruction of optimal solution]
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// Representation of the Element as a closed 3D polyline
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<Polyline> PolylinesRepresentation { get; private set; }

        // Constructors
        /// <summary>
        /// Creates a default element
        /// </summary>
        /// <param name="geometry">Geometry of the Element</param>
        public Element(IGeometryElement geometry) {
            this.Name = "Object";
            this.Geometry = geometry;
            this.Color = Color.White;
            this.Properties = new Dictionary<string, string>();
            this.Guid = System.Guid.NewGuid();
            this.PolylinesRepresentation = new List<Polyline>();
        }

        /// <summary>
        /// Creates an Element overriding the default name attribute
        /// </summary>
        /// <param name="geometry">Geometry of the Element</param>
        /// <param name="name">Name of the Element</param>
        public Element(IGeometryElement geometry, string name) {
            this.Name = name;
            this.Geometry = geometry;
            this.Color = Color.White;
            this.Properties = new Dictionary<string, string>();
            this.Guid = System.Guid.NewGuid();
            this.PolylinesRepresentation = new List<Polyline>();
        }

        /// <summary>
        /// Creates an Element overriding the default color attribute
        /// </summary>
        /// <param name="geometry">Geometry of the Element</param>
        /// <param name="color">Color of the Element</param>
        public Element(IGeometryElement geometry, Color color) {
            this.Name = "Object";
            this.Geometry = geometry;
            this.Color = color;
            this.Properties = new Dictionary<string, string>();
            this.Guid = System.Guid.NewGuid();
            this.PolylinesRepresentation = new List<Polyline>();
        }

        /// <summary>
        /// Creates an Element overriding the default name and color attributes
        /// </summary>
        /// <param name="geometry">Geometry of the Element</param>
        /// <param name="color">Color of the Element</param>
        /// <param name="name">Name of the Element</param>
        public Element(IGeometryElement geometry, Color color, string name) {
            this.Name = name;
            this.Geometry = geometry;
            this.Color = color;
            this.Properties = new Dictionary<string, string>();
            this.Guid = System.Guid.NewGuid();
            this.PolylinesRepresentation = new List<Polyline>();
        }

        /// <summary>
        /// Creates an Element overriding the default guid attribute
        /// </summary>
        /// <param name="geometry">Geometry of the Element</param>
        /// <param name="color">Color of the Element</param>
        /// <param name="guid">Guid of the Element</param>
        public Element(IGeometryElement geometry, Color color, Guid guid) {
            this.Name = "Object";
            this.Geometry = geometry;
            this.Color = color;
            this.Properties = new Dictionary<string, string>();
            this.Guid = guid;
            this.PolylinesRepresentation = new List<Polyline>();
        }

        /// <summary>
        /// Creates an Element overriding the default name and guid attributes
        /// </summary>
        /// <param name="geometry">Geometry of the Element</param>
        /// <param name="color">Color of the Element</param>
        /// <param name="guid">Guid of the Element</param>
        /// <param name="name">Name of the Element</param>
        public Element(IGeometryElement geometry, Color color, Guid guid, string name) {
            this.Name = name;
            this.Geometry = geometry;
            this.Color = color;
            this.Properties = new Dictionary<string, string>();
            this.Guid = guid;
            this.PolylinesRepresentation = new List<Polyline>();
        }

        /// <summary>
        /// Creates an Element overriding the default properties attribute
        /// </summary>
        /// <param name="geometry">Geometry of the Element</param>
        /// <param name="color">Color of the Element</param>
        /// <param name="properties">Properties of the Element</param>
        public Element(IGeometryElement geometry, Color color, Dictionary<string, string> properties) {
            // The given dictionary is stored by reference, not copied, so later changes by the
            // caller show up in this element's Properties.
            this.Name = "Object";
            this.Geometry = geometry;
            this.Color = color;
            this.Properties = properties;
            this.Guid = System.Guid.NewGuid();
            this.PolylinesRepresentation = new List<Polyline>();
        }

        /// <summary>
        /// Creates an Element overriding the default name and properties attributes
        /// </summary>
        /// <param name="geometry">Geometry of the Element</param>
        /// <param name="color">Color of the Element</param>
        /// <param name="properties">Properties of the Element</param>
        /// <param name="name">Name of the Element</param>
        public Element(IGeometryElement geometry, Color color, Dictionary<string, string> properties, string name) {
            this.Name = name;
            this.Geometry = geometry;
            this.Color = color;
            this.Properties = properties;
            this.Guid = System.Guid.NewGuid();
            this.PolylinesRepresentation = new List<Polyline>();
        }

        /// <summary>
        /// Creates an Element overriding the default properties and Guid attributes
        /// </summary>
        /// <param name="geometry">Geometry of the Element</param>
        /// <param name="color">Color of the Element</param>
        /// <param name="properties">Properties of the Element</param>
        /// <param name="guid">Guid of the Element</param>
        public Element(IGeometryElement geometry, Color color, Dictionary<string, string> properties, Guid guid) {
            this.Name = "Object";
            this.Geometry = geometry;
            this.Color = color;
            this.Properties = properties;
            this.Guid = guid;
            this.PolylinesRepresentation = new List<Polyline>();
        }

        /// <summary>
        /// Creates an Element overriding the default name, Guid and properties attributes
        /// </summary>
        /// <param name="geometry">Geometry of the Element</param>
        /// <param name="color">Color of the Element</param>
        /// <param name="properties">Properties of the Element</param>
        /// <param name="guid">Guid of the Element</param>
        /// <param name="name">Name of the Element</param>
        public Element(IGeometryElement geometry, Color color, Dictionary<string, string> properties, Guid guid, string name) {
            this.Name = name;
            this.Geometry = geometry;
            this.Color = color;
            this.Properties = properties;
            this.Guid = guid;
            this.PolylinesRepresentation = new List<Polyline>();
        }

        /// <summary>
        /// Creates an Element from fully defined properties
        /// </summary>
        /// <param name="geometry">Geometry of the Element</param>
        /// <param name="color">Color of the Element</param>
        /// <param name="properties">Properties of the Element</param>
        /// <param name="guid">Guid of the Element</param>
        /// <param name="name">Name of the Element</param>
        /// <param name="polylinesRepresentation">Polylines which represent the element</param>
        [JsonConstructor]
        public Element(IGeometryElement geometry, Color? color, Dictionary<string, string> properties, Guid? guid, string name, List<Polyline> polylinesRepresentation) {
            // Deserialization can omit any field, so each missing value falls back to the same
            // default that the simpler constructors use. A missing Guid gets a new random one,
            // which means an element loaded without a Guid never equals its source under
            // Guid-sensitive comparison.
            this.Name = name ?? "Object";
            this.Geometry = geometry;
            this.Color = color ?? Color.White;
            this.Properties = properties ?? new Dictionary<string, string>();
            this.Guid = guid ?? System.Guid.NewGuid();
            this.PolylinesRepresentation = polylinesRepresentation ?? new List<Polyline>();
        }

        // Methods
        /// <summary>
        /// Appends Properties to existing Element if new properties with different values than given are appended otherwise throws
        /// </summary>
        /// <param name="propertiesToAdd">Properties to add</param>
        public void AppendProperties(Dictionary<string, string> propertiesToAdd) {
            // Keys are checked one by one while inserting, so if the third key of a map already
            // exists, the first two have already been added before the throw. The append is not
            // atomic.
            foreach (KeyValuePair<string, string> pair in propertiesToAdd) {
                if (this.Properties.ContainsKey(pair.Key)) {
                    // This rejects any existing key, even one whose value is identical, so
                    // appending the same map twice always throws on the second call.
                    throw new ArgumentException("Cannot add new properties to an existing Element, cause given key: " + pair.Key + " already exist");
                }
                this.Properties[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Builds the Interval3D of the Element's underlying geometries
        /// </summary>
        /// <returns>Interval3D of the underlying geometry</returns>
        public Interval3D ToInterval3D() {
            return Geometry.ToInterval3D();
        }

        /// <summary>
        /// Returns the members of the Element scene as properties to use IProperty interface
        /// </summary>
        /// <returns>Dictionary of properties of the Element scene</returns>
        public Dictionary<string, string> ToProperties() {
            return this.Properties;
        }

        /// <summary>
        /// Is considered tolerance equals if Guids are equal, Names are equal, Geometries are ToleranceEquals, Colors are equal, and Properties are equal
        /// </summary>
        /// <param name="another">IComparableWithinTolerance</param>
        /// <returns>True if the elements are considered tolerance equals</returns>
        public bool ToleranceEquals(IComparableWithinTolerance another) {
            // Any non-Element argument, null included, returns false instead of throwing.
            if (another is Element element) {
                return ToleranceEquals(element);
            }

            return false;
        }

        /// <summary>
        /// Returns true if this element's properties are equals to given element's properties
        /// </summary>
        /// <param name="element">Element to compare with</param>
        /// <returns>True if this element's properties are equals to given element's properties</returns>
        public bool PropertiesEquals(Element element) {
            // Comparing counts first, then checking that each key exists, makes the comparison
            // symmetric without a second loop. For example, {a:1} and {a:1,b:2} fail here because
            // the counts are 1 and 2.
            if (this.Properties.Count != element.Properties.Count) {
                return false;
            }

            foreach (KeyValuePair<string, string> keyValuePair in this.Properties) {
                if (!element.Properties.TryGetValue(keyValuePair.Key, out string thisPropertyValue)) {
                    return false;
                }

                // The comparison is ordinal and case-sensitive, and it throws if this element
                // holds a null value.
                if (!keyValuePair.Value.Equals(thisPropertyValue)) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Is considered tolerance equals if Guids are equal, Names are equal, Render meshes are ToleranceEquals, Colors are equal, and Properties are equal, Ignores Representation Geometry
        /// </summary>
        /// <param name="element">Element to check tolerance equality against</param>
        /// <returns>True if the Elements are considered tolerance equals including Guids and Properties but not including representation geometries</returns>
        public bool ToleranceEqualsUsingRenderMeshesWithoutPolylinesRepresentation(Element element) {
            if (Guid != element.Guid) {
                return false;
            }

            if (Name != element.Name) {
                return false;
            }

            // Render meshes are compared instead of the raw geometry, so two elements of different
            // geometry kinds can still match if they render the same mesh.
            if (!Geometry.ToRenderMesh().ToleranceEquals(element.Geometry.ToRenderMesh())) {
                return false;
            }

            // The channels are compared one by one instead of with Color.Equals, so a named colour
            // and an ARGB colour with the same values count as equal.
            if ((Color.A != element.Color.A) || (Color.R != element.Color.R) || (Color.G != element.Color.G) || (Color.B != element.Color.B)) {
                return false;
            }

            if (!PropertiesEquals(element)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Is considered tolerance equals if Geometries are ToleranceEquals, Names are equal, Colors are equal, Properties are equal and Representation Geometries are ToleranceEquals, Ignores Guids
        /// </summary>
        /// <param name="another">Element to check if tolerance equality with other Element without Guids.</param>
        /// <returns>True if the Elements are considered tolerance equals including Properties but not including guids</returns>
        public bool ToleranceEqualsWithoutGuid(Element another) {
            if (!this.Geometry.ToleranceEquals(another.Geometry)) {
                return false;
            }

            if (Name != another.Name) {
                return false;
            }

            if ((Color.A != another.Color.A) || (Color.R != another.Color.R) || (Color.G != another.Color.G) || (Color.B != another.Color.B)) {
                return false;
            }

            if (!PropertiesEquals(another)) {
                return false;
            }

            // The order of the representation polylines matters wherever Polyline.ToleranceEquals
            // compares the lists.
            if (!Polyline.ToleranceEquals(PolylinesRepresentation, another.PolylinesRepresentation)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns Polyline representation of the element in 2D
        /// </summary>
        /// <returns>List of 2D polyline</returns>
        public List<Polyline> PolylinesRepresentationTo2D() {
            return PolylinesRepresentation.Select(x => x.To2D()).ToList();
        }

        /// <summary>
        /// Creates a new instance Element with the same attribute values
        /// </summary>
        /// <param name="createNewGuid">Create a new Guid for this new Element, if false will use same GUID</param>
        /// <returns>Returns a new Element instance</returns>
        public Element Clone(bool createNewGuid = false) {
            // The default keeps the Guid, which makes the copy pass Guid-sensitive ToleranceEquals
            // against the source; only createNewGuid = true gives it a fresh identity.
            var guid = createNewGuid ? System.Guid.NewGuid() : Guid;
            var name = Name;
            // The geometry is cloned because operator + moves it in place afterwards; sharing it
            // would also move the original element.
            var geometry = Geometry.CloneToIGeometryElement();
            var color = Color;
            var properties = new Dictionary<string, string>(Properties);
            var polylines = new List<Polyline>();
            foreach (var polyline in PolylinesRepresentation) {
                polylines.Add(polyline.Clone());
            }
            return new Element(geometry, color, properties, guid, name, polylines);
        }

        /// <summary>
        /// Implicit conversion overload for addition in place
        /// </summary>
        /// <param name="element">To add onto</param>
        /// <param name="vector">Vector to add/move</param>
        /// <returns>A new Element at the new location as a copy of original</returns>
        public static Element operator +(Element element, Vector vector) {
            // The clone keeps the original Guid, so a moved copy and its source cannot sit
            // together in one ElementScene, whose Elements setter rejects duplicate Guids.
            var newElement = element.Clone();
            newElement.Geometry.Move(vector);
            var reps = new List<Polyline>();
            // The polylines are rebuilt from the source element rather than the clone, and the
            // cloned list is then replaced by this shifted one.
            foreach (var rep in element.PolylinesRepresentation) {
                reps.Add(rep + vector);
            }
            newElement.PolylinesRepresentation = reps;

            return newElement;
        }

        /// <summary>
        /// Implicit conversion overload for addition in place
        /// </summary>
        /// <param name="element">To add onto</param>
        /// <param name="propertiesToAdd">Append properties to a new copied ElementScene</param>
        /// <returns>A new Element at the new location as a copy of original</returns>
        public static Element operator +(Element element, Dictionary<string, string> propertiesToAdd) {
            // Properties are added to the clone's own dictionary, so the source element keeps its
            // original Properties even when a duplicate key throws.
            var newElement = element.Clone();

            // A duplicate key throws, and no partially updated copy is ever returned to the
            // caller.
            foreach (KeyValuePair<string, string> pair in propertiesToAdd) {
                if (newElement.Properties.ContainsKey(pair.Key)) {
                    throw new ArgumentException("Cannot add new properties to an existing Element, cause given key: " + pair.Key + " already exist");
                }
                newElement.Properties[pair.Key] = pair.Value;
            }

            return newElement;
        }

        /// <summary>
        /// Uses equals override needed for System.Linq.Contains() method
        /// </summary>
        /// <param name="another">Element to check tolerance equality against</param>
        /// <returns>True if tolerance equal including Color, Guid, IGeometryElement, Name, Properties</returns>
        private bool ToleranceEquals(Element another) {
            if (Guid != another.Guid) {
                return false;
            }

            if (Name != another.Name) {
                return false;
            }

            if (!Geometry.ToleranceEquals(another.Geometry)) {
                return false;
            }

            if ((Color.A != another.Color.A) || (Color.R != another.Color.R) || (Color.G != another.Color.G) || (Color.B != another.Color.B)) {
                return false;
            }

            if (!PropertiesEquals(another)) {
                return false;
            }

            if (!Polyline.ToleranceEquals(PolylinesRepresentation, another.PolylinesRepresentation)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Outputs a JSON representation of the Element
        /// </summary>
        /// <returns>JSON string</returns>
        public string ToJson() {
            // Geometry is written through IGeometryElementConverter, which adds a Kind tag so that
            // FromJson can rebuild the concrete type.
            string json = JsonConvert.SerializeObject(this);
            return json;
        }

        /// <summary>
        /// Reads JSON into an instance of Element
        /// </summary>
        /// <param name="jsonString">String in JSON format</param>
        /// <returns>An instance of Element</returns>
        public static Element FromJson(string jsonString) {
            // The string is parsed once up front so that malformed JSON, or JSON whose root is not
            // an object, fails with a JObject parse error before deserialization starts.
            JObject.Parse(jsonString);

            return JsonConvert.DeserializeObject<Element>(jsonString);
        }
    }
}
