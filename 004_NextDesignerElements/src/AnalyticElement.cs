/*
 * Wraps a mesh and a list of sample rays into one element that carries its own Guid, a parent Guid
 * and an obstacle flag. The constructors copy their inputs: the mesh is cloned and the sample list
 * is copied, so later changes to the caller's list do not reach the element. From that state the
 * element produces the representations the rest of the program uses: points and bounds, a coloured
 * Element, a scene with one element per sample, a property dictionary and JSON. Equality within
 * tolerance checks the Guid first and then compares parent, flag, mesh and samples.
 */
using NextDesignerElements.Extensions;
using NextDesignerElements.Interfaces;
using NextDesignerElements.Settings;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Graphics;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace NextDesignerElements
{
    public class AnalyticElement : IElementConvertable, IElementSceneConvertable, IProperties, IHierarchyElement, IGuid, IJsonConvertable, IComparableWithinTolerance, ICloneElementWithGuidOrWithout<AnalyticElement>
    {
        public Mesh Mesh { get; }

        public List<Ray> Samples { get; private set; }

        /// <summary>
        /// When the JSON has no IsObstacle value, Populate makes Json.NET read it as true, the same
        /// default the constructors use.
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IsObstacle { get; }

        public Guid Guid { get; }

        public Guid ParentGuid { get; }

        /// <summary>
        /// Json.NET builds instances through this constructor, so a round trip keeps the stored
        /// Guid and ParentGuid.
        /// </summary>
        [JsonConstructor]
        public AnalyticElement(Mesh mesh, List<Ray> samples, Guid guid, Guid parentGuid, bool isObstacle=true)
        {
            // The mesh is cloned and the sample list copied, so the element does not share the
            // mesh or the list object with the caller.
            Mesh = mesh.Clone();
            Samples = samples.ToList();
            IsObstacle = isObstacle;
            Guid = guid;
            ParentGuid = parentGuid;
        }

        /// <summary>
        /// Same as the JSON constructor, except that the element always gets a fresh Guid.
        /// </summary>
        public AnalyticElement(Mesh mesh, List<Ray> samples, Guid parentGuid, bool isObstacle = true)
        {
            Mesh = mesh.Clone();
            Samples = samples.ToList();
            IsObstacle = isObstacle;
            Guid = Guid.NewGuid();
            ParentGuid = parentGuid;
        }

        /// <summary>
        /// Builds the mesh from the mass's render mesh and uses the mass's Guid as the parent,
        /// linking the element to the mass it came from.
        /// </summary>
        public AnalyticElement(Mass mass, List<Ray> samples, bool isObstacle = true)
        {
            Mesh = mass.ToRenderMesh();
            Samples = samples.ToList();
            IsObstacle = isObstacle;
            Guid = Guid.NewGuid();

            ParentGuid = mass.Guid;
        }

        /// <summary>
        /// Moves the mesh and then each sample by the same vector, so the sample rays stay in place
        /// relative to the mesh.
        /// </summary>
        public void Move(Vector vector)
        {
            Mesh.Move(vector);

            foreach (var sample in Samples)
            {
                sample.Move(vector);
            }
        }

        /// <summary>
        /// With the default false the copy keeps this Guid, which AnalyticModel relies on when it
        /// clones its elements. Samples are cloned one by one before the constructor clones the
        /// mesh again.
        /// </summary>
        public AnalyticElement Clone(bool createNewGuid=false)
        {
            Guid guid = createNewGuid ? Guid.NewGuid() : Guid;
            return new AnalyticElement(Mesh.Clone(), Samples.Select(x => x.Clone()).ToList(), guid, ParentGuid, IsObstacle);
        }

        public override string ToString()
        {
            return $"Analytic Element with { Samples.Count} samples, is obstacle: {IsObstacle}";
        }

        /// <summary>
        /// Returns the mesh's Vertices without copying them in this method.
        /// </summary>
        public List<Point> ToPoints()
        {
            return Mesh.Vertices;
        }

        public Interval3D ToInterval3D()
        {
            return Point.CalculateInterval3D(ToPoints());
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static AnalyticElement FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<AnalyticElement>(jsonString);
        }

        /// <summary>
        /// Anything that is not an AnalyticElement, including null, gives false; otherwise the
        /// Guid-checking overload below is used.
        /// </summary>
        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            AnalyticElement anotherAnalyticElement = another as AnalyticElement;

            return (anotherAnalyticElement != null && ToleranceEquals(anotherAnalyticElement));
        }

        /// <summary>
        /// Returns the stored mesh itself, not a clone.
        /// </summary>
        public Mesh ToRenderMesh()
        {
            return Mesh;
        }

        /// <summary>
        /// The samples appear only as a count under an output key, not as individual rays.
        /// </summary>
        public Dictionary<string, string> ToProperties()
        {
            return new Dictionary<string, string>
            {
                { this.ToClassAndPropertyKey(nameof(IsObstacle)), IsObstacle.ToString() },
                { this.ToClassAndPropertyKey(nameof(ParentGuid)), ParentGuid.ToString() },
                { this.ToClassAndOutputKey(nameof(Samples) + "Count"), Samples.Count.ToString()},
            };
        }

        public Element ToElement()
        {
            // Obstacles and non-obstacles get different colours from ColorSettings, so the flag
            // can be seen in the view.
            System.Drawing.Color color = IsObstacle ? ColorSettings.AnalyticElementColor : ColorSettings.AnalyticElementNotObstacleColor;
            return new Element(Mesh, color, ToProperties(), Guid, GetType().Name);
        }

        public ElementScene ToElementScene()
        {
            // The element's own mesh comes first, followed by one "Sample" element per ray. Each
            // sample element carries only the ParentGuid property and is given no Guid here.
            List<Element> elements = new List<Element>() { ToElement() };

            foreach (var sample in Samples)
            {
                elements.Add(new Element(sample, ColorSettings.SampleColor, new Dictionary<string, string>() { { this.ToClassAndPropertyKey(nameof(ParentGuid)), ParentGuid.ToString() } }, "Sample"));
            }

            return new ElementScene(elements);
        }

        /// <summary>
        /// Returns a clone with the same Guid that keeps only the samples whose origin, flattened
        /// to 2D, lies Outside the mass's flattened bottom outline. Samples inside the outline or
        /// in any other position are dropped, and this element is left unchanged.
        /// </summary>
        public AnalyticElement GetWithoutSamplesInside2D(Mass mass)
        {
            var polyline = mass.BottomOutline.To2D();

            AnalyticElement newAnalyticElement = Clone();
            List<Ray> samples = new List<Ray>();

            foreach (var sample in newAnalyticElement.Samples)
            {
                Point sampleOrigin = sample.Origin;
                sampleOrigin = sampleOrigin.To2D();
                if (sampleOrigin.WhereIsOn(polyline) == WherePointOnPolyline.Outside)
                {
                    samples.Add(sample);
                }
            }

            newAnalyticElement.Samples = samples;
            return newAnalyticElement;
        }

        /// <summary>
        /// Compares the parent and the flag before the mesh and the sample lists, so the tolerance
        /// comparisons only run when those match.
        /// </summary>
        public bool ToleranceEqualsWithoutGuid(AnalyticElement another)
        {
            if (ParentGuid != another.ParentGuid)
            {
                return false;
            }

            if (IsObstacle != another.IsObstacle)
            {
                return false;
            }

            if (!Mesh.ToleranceEquals(another.Mesh))
            {
                return false;
            }

            if (!Ray.ToleranceEquals(Samples, another.Samples))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires equal Guids before the full comparison. ToleranceEqualsWithoutGuid skips this
        /// step.
        /// </summary>
        private bool ToleranceEquals(AnalyticElement another)
        {
            if (Guid != another.Guid)
            {
                return false;
            }

            return ToleranceEqualsWithoutGuid(another);
        }
        
    }
}
