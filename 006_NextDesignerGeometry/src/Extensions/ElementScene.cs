using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Graphics;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NextDesignerGeometry.Extensions {
    /// <summary>
    /// Scene class containing generic GeometryElements with additional needed data [Color, Guid, Properties] etc.
    /// </summary>
    public class ElementScene : IComparableWithinTolerance, IAxisBoundable, IProperties, IJsonConvertable {
        // Properties
        private List<Element> _elements;

        /// <summary>
        /// Contains all Elements in Element Scene
        /// </summary>
        public List<Element> Elements {
            get => _elements;
            // The setter enforces two rules: a scene has at least one element, and every element
            // Guid is unique. For example, filtering that leaves nothing, or merging scenes that
            // share an element, throws here.
            private set {
                if (value.Count == 0) {
                    throw new ArgumentException("Element Scene should have at least 1 Element");
                }
                List<Guid> guids = value.Select(x => x.Guid).ToList();
                if (guids.Distinct().Count() != guids.Count) {
                    throw new ArgumentException("All Elements in Element Scene should have unique GUIDs");
                }
                _elements = value;
            }
        }

        /// <summary>
        /// Possible Properties used by the solver, will add properties to Interpretation
        /// </summary>
        public Dictionary<string, string> Properties { get; set; }

        // Constructors
        /// <summary>
        /// Creates an Element Scene from Geometries and instantiatiation properties
        /// </summary>
        /// <param name="geometries">List of geometries to create a default ElementScene from</param>
        /// <exception cref="ArgumentException">If there are no Elements in the scene</exception>
        public ElementScene(List<IGeometryElement> geometries) {
            List<Element> elements = new List<Element>();
            foreach
                (IGeometryElement geometry in geometries) {
                elements.Add(new Element(geometry));
            }

            this.Elements = elements;
            this.Properties = new Dictionary<string, string>();
        }

        /// <summary>
        /// Creates an Element Scene from Elements alone
        /// </summary>
        /// <param name="elements">List of elements to create an ElementScene from</param>
        /// <exception cref="ArgumentException">If there are no Elements in the scene</exception>
        public ElementScene(List<Element> elements) {
            // The incoming list is copied, so adding to or removing from the caller's list does
            // not change the scene. The Element objects themselves are still shared.
            this.Elements = elements.ToList();
            this.Properties = new Dictionary<string, string>();
        }

        /// <summary>
        /// Creates an Element Scene containing properties
        /// </summary>
        /// <param name="elements">List of elements to create an ElementScene from</param>
        /// <param name="properties">Dictionary&lt;string, string&gt; defining properties</param>
        /// <exception cref="ArgumentException">If there are no Elements in the scene</exception>
        [JsonConstructor]
        public ElementScene(List<Element> elements, Dictionary<string, string> properties) {
            this.Elements = elements.ToList();
            // The properties dictionary is stored by reference. GetFiltered and GetWithout pass
            // this.Properties, so the scenes they produce share and mutate the same dictionary.
            this.Properties = properties;
        }

        // Methods

        /// <summary>
        /// Appends Properties to existing Element with guid if new properties with different values than given are appended otherwise throws
        /// </summary>
        /// <param name="elementsGuid">Guid of Element to add Properties to</param>
        /// <param name="propertiesToAdd">Porperties to add</param>
        public void AppendPropertiesToElement(Guid elementsGuid, Dictionary<string, string> propertiesToAdd) {
            // Single throws if no element has this Guid. The setter guarantees there is never more
            // than one match.
            Element element = Elements.Single(x => x.Guid == elementsGuid);
            element.AppendProperties(propertiesToAdd);
        }

        /// <summary>
        /// Outputs a debug ready string of the Element Scene
        /// </summary>
        /// <returns>Outputs only the name of the type and the number of Elements</returns>
        public override string ToString() {
            return $"Element Scene -> Elements: {Elements.Count}";
        }

        /// <summary>
        /// Returns the members of the Element scene as properties to use IProperty interface
        /// </summary>
        /// <returns>Dictionary of properties of the Element scene</returns>
        public Dictionary<string, string> ToProperties() {
            return this.Properties;
        }

        /// <summary>
        /// Builds the Interval3D of the Element Scene
        /// </summary>
        /// <returns>Interval3D connecting the intervals of all Elements</returns>
        public Interval3D ToInterval3D() {
            // Since Elements is never empty, Connect always receives at least one interval.
            return Interval3D.Connect(Elements.Select(element => element.ToInterval3D()).ToList());
        }

        /// <summary>
        /// Builds a Scene containing all Elements in the Element Scene converted to RenderMesh's
        /// </summary>
        /// <returns>Scene containing RenderMesh'ed Meshs'</returns>
        public Scene ToScene() {
            List<Mesh> renderMeshes = new List<Mesh>();
            foreach (Element element in Elements) {
                renderMeshes.Add(element.Geometry.ToRenderMesh());
            }

            return new Scene(renderMeshes);
        }

        /// <summary>
        /// Converts the element scene, seen from the given part of the cube, into a bitmap with transparency, does not respect Color.A!
        /// </summary>
        /// <param name="partOfCube">Uses Part of cube to identify which way the scene must be facing in the Camera</param>
        /// <param name="maxResolution">Maximum resolution is the highest value in each dimension of bitmap in pixels</param>
        /// <returns>Returns a bitmap as representation of the Element Scene</returns>
        /// <exception cref="ArgumentException">maxResolution is smaller than 1 or Facing enum is not an predefined value</exception>
        public Bitmap ToBitmap(PartOfCube partOfCube, int maxResolution = 400) {
            // A resolution below 1 would yield a zero-pixel image dimension, so it is rejected up
            // front.
            if (maxResolution < 1) {
                throw new ArgumentException("Cannot have a resolution < 1");
            }

            Interval3D boundingInterval = ToInterval3D();
            Plane plane = boundingInterval.GetPlaneOn(partOfCube, 0);
            double directionalIntervalX;
            double directionalIntervalY;
            switch (partOfCube) {
                case PartOfCube.TopFace:
                    directionalIntervalX = boundingInterval.IntervalX.GetLength();
                    directionalIntervalY = boundingInterval.IntervalY.GetLength();
                    break;
                case PartOfCube.FrontFace:
                    directionalIntervalX = boundingInterval.IntervalX.GetLength();
                    directionalIntervalY = boundingInterval.IntervalZ.GetLength();
                    break;
                case PartOfCube.LeftFace:
                    directionalIntervalX = boundingInterval.IntervalY.GetLength();
                    directionalIntervalY = boundingInterval.IntervalZ.GetLength();
                    break;
                case PartOfCube.TopRightBackCorner:
                case PartOfCube.TopRightFrontCorner:
                case PartOfCube.TopLeftBackCorner:
                case PartOfCube.TopLeftFrontCorner:
                    // For the corner views, both extents are twice the box diagonal, so the square
                    // view covers the box from any oblique angle, and the aspect ratio is always
                    // 1.
                    directionalIntervalX = boundingInterval.GetDiagonalLength() * 2;
                    directionalIntervalY = boundingInterval.GetDiagonalLength() * 2;
                    break;
                default:
                    throw new ArgumentException("Facing type not recognized during Bitmap creation for Element Scene");
            }
            int resolutionX;
            int resolutionY;
            // A flat scene with zero extent on Y divides to infinity or NaN. For example, with
            // maxResolution 400 and extents 10 by 5, the aspect ratio is 2 and the image is 400 by
            // 200; with extents 5 by 10 it is 200 by 400.
            double aspectRatio = directionalIntervalX / directionalIntervalY;
            if (aspectRatio > 1) {
                resolutionX = maxResolution;
                resolutionY = Math.Max(2, (int)(maxResolution / aspectRatio));
            } else {
                // The casts truncate, so each dimension is kept at a minimum of 2 pixels, the
                // least the Camera accepts.
                resolutionX = Math.Max(2, (int)(maxResolution * aspectRatio));
                resolutionY = maxResolution;
            }
            // The camera is placed 1e6 units away along the view plane, which is intended to put
            // it well clear of the scene.
            Camera camera = new Camera(plane, 1e6, directionalIntervalX, directionalIntervalY, resolutionX, resolutionY);
            var ySlice = camera.Raytrace(ToScene());
            // Colours are passed in element order, matching the order of the meshes built by
            // ToScene, so each hit is coloured by the element at the same index.
            return ySlice.ToBitmap(Elements.Select(x => x.Color).ToList(), Color.Transparent);
        }

        /// <summary>
        /// Converts given parameter of element scene into a bitmap with transparency, does not respect Color.A!
        /// </summary>
        /// <param name="partOfCube">Uses Part of cube to identify which way the scene must be facing in the Camera</param>
        /// <param name="pixelSize">Defines a uniform pixel length in all directions in bitmap</param>
        /// <returns>Returns a bitmap as representation of the Element Scene</returns>
        /// <exception cref="ArgumentException">pixelSize is not larger than tolerance or Facing enum is not an predefined value</exception>
        public Bitmap ToBitmap(PartOfCube partOfCube, double pixelSize) {
            // 0.0001 is the tolerance used here. Only face views are supported, and the pixel
            // count on each axis is the number of pixelSize steps needed to cover that axis
            // extent.
            if (pixelSize <= 0.0001) {
                throw new ArgumentException("Pixel size should be > Tolerance");
            }

            Interval3D boundingInterval = ToInterval3D();
            Plane plane = boundingInterval.GetPlaneOn(partOfCube, 0);
            double directionalIntervalX;
            double directionalIntervalY;
            int resolutionX;
            int resolutionY;
            switch (partOfCube) {
                case PartOfCube.TopFace:
                    directionalIntervalX = boundingInterval.IntervalX.GetLength();
                    directionalIntervalY = boundingInterval.IntervalY.GetLength();
                    resolutionX = boundingInterval.IntervalX.GetMinStepCountToFill(pixelSize);
                    resolutionY = boundingInterval.IntervalY.GetMinStepCountToFill(pixelSize);
                    break;
                case PartOfCube.FrontFace:
                    directionalIntervalX = boundingInterval.IntervalX.GetLength();
                    directionalIntervalY = boundingInterval.IntervalZ.GetLength();
                    resolutionX = boundingInterval.IntervalX.GetMinStepCountToFill(pixelSize);
                    resolutionY = boundingInterval.IntervalZ.GetMinStepCountToFill(pixelSize);
                    break;
                case PartOfCube.LeftFace:
                    directionalIntervalX = boundingInterval.IntervalY.GetLength();
                    directionalIntervalY = boundingInterval.IntervalZ.GetLength();
                    resolutionX = boundingInterval.IntervalY.GetMinStepCountToFill(pixelSize);
                    resolutionY = boundingInterval.IntervalZ.GetMinStepCountToFill(pixelSize);
                    break;
                default:
                    throw new ArgumentException("Facing type not recognized during Bitmap creation for Element Scene");
            }

            Camera camera = new Camera(plane, 1e6, directionalIntervalX, directionalIntervalY, resolutionX, resolutionY);
            var ySlice = camera.Raytrace(ToScene());
            return ySlice.ToBitmap(Elements.Select(x => x.Color).ToList(), Color.Transparent);
        }

        /// <summary>
        /// Returns all underlying geometric elements in a list
        /// </summary>
        /// <returns>List of underlying geometric elements</returns>
        public List<IGeometryElement> ToIGeometryElements() {
            return Elements.Select(x => x.Geometry).ToList();
        }

        /// <summary>
        /// Is considered tolerance equals if Elements are ToleranceEquals and all Properties are equal in value and keys
        /// </summary>
        /// <param name="another">Scene to check if tolerance equality</param>
        /// <returns>True if the scenes are considered tolerance equals</returns>
        public bool ToleranceEquals(IComparableWithinTolerance another) {
            if (another is ElementScene scene) {
                return ToleranceEquals(scene);
            }

            return false;
        }

        /// <summary>
        /// Returns true if this element scene's properties are equals to given element scene's properties
        /// </summary>
        /// <param name="elementScene">Element scene to compare with</param>
        /// <returns>True if this element scene's properties are equals to given element scene's properties</returns>
        public bool PropertiesEquals(ElementScene elementScene) {
            if (this.Properties.Count != elementScene.Properties.Count) {
                return false;
            }

            foreach (KeyValuePair<string, string> keyValuePair in this.Properties) {
                if (!elementScene.Properties.TryGetValue(keyValuePair.Key, out string thisPropertyValue)) {
                    return false;
                }

                if (!keyValuePair.Value.Equals(thisPropertyValue)) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Is considered tolerance equals if Elements are ToleranceEqualsUsingRenderMeshesWithoutPolylinesRepresentation and all Properties are equal in value and keys, Ignores Representation Geometry
        /// </summary>
        /// <param name="another">Element scene to check tolerance equality against</param>
        /// <returns>True if the Elements are considered tolerance equals including Properties but not including representation geometries</returns>
        public bool ToleranceEqualsUsingRenderMeshesWithoutPolylinesRepresentation(ElementScene another) {
            if (another.Elements.Count != Elements.Count) {
                return false;
            }

            // Elements are compared pairwise by index, so the same elements in a different order
            // are not equal.
            for (int i = 0; i < another.Elements.Count; i++) {
                if (!another.Elements[i].ToleranceEqualsUsingRenderMeshesWithoutPolylinesRepresentation(this.Elements[i])) {
                    return false;
                }
            }

            if (!PropertiesEquals(another)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Is considered tolerance equals if Elements are ToleranceEqualsWithoutGuids and all Properties are equal in value and keys
        /// </summary>
        /// <param name="another">Element scene to check if tolerance equality with other Element scene without Guids.</param>
        /// <returns>True if the Elements are considered tolerance equals including Properties but not including guids</returns>
        public bool ToleranceEqualsWithoutGuids(ElementScene another) {
            if (another.Elements.Count != Elements.Count) {
                return false;
            }

            for (int i = 0; i < another.Elements.Count; i++) {
                if (!another.Elements[i].ToleranceEqualsWithoutGuid(this.Elements[i])) {
                    return false;
                }
            }

            if (!PropertiesEquals(another)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a new ElementScene with only the elements included in names. Does not account for GUIDs. Element Guids are preserved
        /// </summary>
        /// <param name="names">Names allowed in the new ElementScene</param>
        /// <returns>New ElementScene with only the elements included in names, with properties</returns>
        public ElementScene GetFiltered(HashSet<string> names) {
            // The filtered elements are the same instances, not clones, and the resulting scene
            // shares this scene's Properties dictionary. If no name matches, the ElementScene
            // constructor throws.
            List<Element> newElements = new List<Element>();
            foreach (Element element in Elements) {
                if (names.Contains(element.Name)) {
                    newElements.Add(element);
                }
            }

            return new ElementScene(newElements, this.Properties);
        }

        /// <summary>
        /// Creates a new ElementScene with everything but the elements defined in names. Does not account for GUIDs. Element Guids are preserved.
        /// </summary>
        /// <param name="names">Names not allowed in the new ElementScene</param>
        /// <returns>New ElementScene with everything but the elements defined in names, with properties</returns>
        public ElementScene GetWithout(HashSet<string> names) {
            // If every element is excluded, the ElementScene constructor throws. The result shares
            // element instances and the Properties dictionary with this scene.
            List<Element> newElements = new List<Element>();
            foreach (Element element in Elements) {
                if (!names.Contains(element.Name)) {
                    newElements.Add(element);
                }
            }

            return new ElementScene(newElements, this.Properties);
        }

        /// <summary>
        /// Splits the ElementScene into multiple of ElementScenes with unique names in each list, combines duplicate Element Names. Does not account for GUIDs. Element Guids are preserved.
        /// </summary>
        /// <returns>List of element scenes with unique name in each, combines elements with duplicate names and attaches properties</returns>
        public List<ElementScene> SplitByElementNames() {
            // Each name yields its own scene, and every name comes from an existing element, so
            // none of the filters can come out empty. All of the resulting scenes share this
            // scene's Properties dictionary.
            HashSet<string> names = GetAllElementNames();
            List<ElementScene> result = new List<ElementScene>();
            foreach (string name in names) {
                result.Add(GetFiltered(new HashSet<string> { name }));
            }

            return result;
        }

        /// <summary>
        /// Merges and combines a List of ElementScenes into a single ElementScene. Useful when instantiating ElementScenes from Json etc.
        /// </summary>
        /// <param name="elementScenes">List of ElementScenes to merge together with properties</param>
        /// <returns>A single ElementScene containing all underlying elements and properties</returns>
        /// <exception cref="ArgumentException">If List is empty cannot merge any ElementScenes</exception>
        public static ElementScene Merge(List<ElementScene> elementScenes) {
            if (elementScenes.Count == 0) {
                throw new ArgumentException("Cannot merge Element Scenes if list is empty");
            }

            Dictionary<string, string> properties = new Dictionary<string, string>();
            List<Element> elements = new List<Element>();
            foreach (ElementScene scene in elementScenes) {
                // Elements are shared, not copied, so merging two scenes that hold the same
                // element throws through the unique-Guid rule.
                elements.AddRange(scene.Elements);
                foreach (KeyValuePair<string, string> pair in scene.Properties) {
                    // Dictionary.Add throws on a duplicate key, so two scenes that define the same
                    // property key with different values cannot be merged; equal values are kept once.
                    if (properties.TryGetValue(pair.Key, out string existingValue) && existingValue == pair.Value) {
                        continue;
                    }
                    properties.Add(pair.Key, pair.Value);
                }
            }

            return new ElementScene(elements, properties);
        }

        /// <summary>
        /// Implicit conversion overload for addition in place
        /// </summary>
        /// <param name="elementScene">To add onto</param>
        /// <param name="vector">Vector to add/move</param>
        /// <returns>A new ElementScene at the new location as a copy of original</returns>
        public static ElementScene operator +(ElementScene elementScene, Vector vector) {
            List<Element> newElements = new List<Element>();
            foreach (Element element in elementScene.Elements) {
                // Each moved element keeps its source Guid, so the original scene and the moved
                // scene cannot be merged together.
                Element newElement = element + vector;
                newElements.Add(newElement);
            }

            // The properties are copied so the moved scene does not share a dictionary with its
            // source, unlike the filtered scenes.
            Dictionary<string, string> properties = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> pair in elementScene.Properties) {
                properties.Add(pair.Key, pair.Value);
            }

            return new ElementScene(newElements, properties);
        }

        /// <summary>
        /// Uses equals override needed for System.Linq.Contains() method
        /// </summary>
        /// <param name="another">Scene to check tolerance equality against</param>
        /// <returns>True if tolerance equal</returns>
        private bool ToleranceEquals(ElementScene another) {
            if (another.Elements.Count != Elements.Count) {
                return false;
            }

            // Elements are compared by index with the full check, which includes Guid and
            // representation polylines, so element order matters.
            for (int i = 0; i < another.Elements.Count; i++) {
                if (!another.Elements[i].ToleranceEquals(this.Elements[i])) {
                    return false;
                }
            }

            if (!PropertiesEquals(another)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets a HashSet of Element names for creating Interpretability classifiers
        /// </summary>
        /// <returns>Returns a hashet with all unique element names contained in the Element Scene</returns>
        public HashSet<string> GetAllElementNames() {
            HashSet<string> result = new HashSet<string>();
            foreach (Element element in Elements) {
                result.Add(element.Name);
            }

            return result;
        }

        /// <summary>
        /// Outputs a JSON representation of the ElementScene
        /// </summary>
        /// <returns>JSON string</returns>
        public string ToJson() {
            string json = JsonConvert.SerializeObject(this);
            return json;
        }

        /// <summary>
        /// Reads JSON into an instance of ElementScene
        /// </summary>
        /// <param name="jsonString">String in JSON format</param>
        /// <returns>An instance of ElementScene</returns>
        public static ElementScene FromJson(string jsonString) {
            // The string is parsed up front so that malformed JSON, or a non-object root, fails
            // before deserialization. Deserialization goes through the JsonConstructor, so an
            // empty element list or duplicate Guids throw there.
            JObject.Parse(jsonString);
            return JsonConvert.DeserializeObject<ElementScene>(jsonString);
        }
    }
}
