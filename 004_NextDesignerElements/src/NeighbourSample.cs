using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NextDesignerElements.Interfaces;
using NextDesignerElements.Extensions;
using NextDesignerElements.Settings;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Interfaces;
using NextDesignerMathematics.Data;

namespace NextDesignerElements
{
    /// <summary>
    /// Neighbour Sample is an isntrument that helps to analyze conditions near the building. 
    /// It consists of Ray that defines sampling direction and distance.
    /// </summary>
    public class NeighbourSample : IElementConvertable, IComparableWithinTolerance, IHierarchyElement, IGuid, IJsonConvertable, ICloneElementWithGuidOrWithout<NeighbourSample>
    {
        /// <summary>
        /// The name of the object
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Ray, which defines direction and distance of Neighbour Analyzer.
        /// </summary>
        public Ray Ray { get; set; }

        /// <summary>
        /// Retrieves Unique ID of the NeighbourSample as Guid (read-only).
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// Retrieves Unique ID of the parent of the NeighbourSample as Guid (read-only).
        /// </summary>
        public Guid ParentGuid { get; }

        /// <summary>
        /// Creates Neighbour Sample from Ray.
        /// </summary>
        /// <param name="ray"> Ray, which shows the location of the sample and sampling direction. </param>
        /// <param name="name"> Neighbour Sample name. </param>
        /// <param name="guid"> Unique ID </param>
        /// <param name="parentGuid"> Unique ID of the parent element. </param>
        [JsonConstructor]
        public NeighbourSample(Ray ray, string name, Guid guid, Guid parentGuid)
        {
            // The name is taken as given, so a null name passes through to ToProperties and
            // ToleranceEquals comparisons.
            Name = name;
            // The ray is cloned on the way in, so the caller's ray can change later without moving
            // this sample; a null ray throws here.
            Ray = ray.Clone();
            Guid = guid;
            ParentGuid = parentGuid;
        }

        /// <summary>
        /// Creates Neighbour Sample from Ray.
        /// </summary>
        /// <param name="ray"> Ray, which shows the location of the sample and sampling direction. </param>
        public NeighbourSample(Ray ray)
        {
            Name = "Neighbour Sample";
            Ray = ray.Clone();
            // Every sample built from a bare ray gets a fresh identity and no parent.
            Guid = Guid.NewGuid();
            ParentGuid = Guid.Empty;
        }

        /// <summary>
        /// Keeping the Guid makes the clone equal under ToleranceEquals; pass true for an
        /// independent copy.
        /// </summary>
        public NeighbourSample Clone(bool createNewGuid = false)
        {
            Guid guid = createNewGuid ? Guid.NewGuid() : Guid;

            // The ray is cloned here and again by the constructor, so the copy never shares the
            // original's ray.
            return new NeighbourSample(Ray.Clone(), Name, guid, ParentGuid);
        }

        /// <summary>
        /// Moves the Neighbour Sample with translation Vector.
        /// </summary>
        public void Move(Vector translationVector)
        {
            // Moves the ray in place; the Ray setter stays public, so a ray assigned through it is
            // not copied and moving one holder moves the other.
            Ray.Move(translationVector);
        }

        /// <summary>
        /// Casts Neighbour Sample to string.
        /// Overrides method defined in parent class.
        /// </summary>            
        public override string ToString()
        {
            return "Neighbour Sample";
        }

        /// <summary>
        /// Generates Interval3D from Neighbour Sample.
        /// </summary>
        /// <returns></returns>
        public Interval3D ToInterval3D()
        {
            return Ray.ToInterval3D();
        }

        /// <summary>
        /// Generates base Point List from Neighbour Sample.
        /// </summary>
        /// <returns></returns>
        public List<Point> ToPoints()
        {
            return Ray.ToPoints();
        }

        /// <summary>
        /// Generates render Mesh from Neighbour Sample.
        /// </summary>
        public Mesh ToRenderMesh()
        {
            return Ray.ToRenderMesh();
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static NeighbourSample FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<NeighbourSample>(jsonString);
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            // Any other type, including null, gives false instead of throwing.
            return another is NeighbourSample && ToleranceEquals((NeighbourSample)another);
        }

        /// <summary>
        /// Skips the sample's own Guid so that a clone made with a new Guid can still match.
        /// </summary>
        public bool ToleranceEqualsWithoutGuid(NeighbourSample another)
        {
            if (ParentGuid != another.ParentGuid) return false;
            if (Name != another.Name) return false;
            if (!Ray.ToleranceEquals(another.Ray)) return false;

            return true;
        }

        public Dictionary<string, string> ToProperties()
        {
            Dictionary<string, string> result = new Dictionary<string, string>
            {
                { this.ToClassAndPropertyKey(nameof(Name)), Name },
                { this.ToClassAndPropertyKey(nameof(Guid)), Guid.ToString() },
                { this.ToClassAndPropertyKey(nameof(ParentGuid)), ParentGuid.ToString() }
            };
            return result;
        }

        public Element ToElement()
        {
            // Colour comes from global settings rather than the sample, so all samples share one
            // colour.
            return new Element(Ray, ColorSettings.NeighbourSampleColor, ToProperties(), Guid, GetType().Name);
        }

        public AnalyticElement ToAnalyticElement()
        {
            // Marks the ray origin with a small sphere of radius 0.5 and ten by ten segments; the
            // ray itself is passed for analysis.
            return new AnalyticElement(Mesh.CreateSphere(Ray.Origin.Clone(), 0.5, 10, 10), new List<Ray> { Ray }, Guid, false);
        }

        /// <summary>
        /// Two nulls are equal, one null is not, and the samples must match pair by pair in the
        /// same order.
        /// </summary>
        public static bool ToleranceEquals(List<NeighbourSample> a, List<NeighbourSample> b)
        {
            if (a == null)
            {
                if (b == null) return true;
                else return false;
            }
            else
            {
                if (b == null) return false;
                else
                {
                    if (a.Count != b.Count) return false;
                    else
                    {
                        for (int i = 0; i < a.Count; i++)
                        {
                            if (!a[i].ToleranceEquals(b[i])) return false;
                        }
                        return true;
                    }
                }
            }
        }

        private bool ToleranceEquals(NeighbourSample another)
        {
            // Identity is checked first, so only the same sample under the same Guid can match.
            if (Guid != another.Guid) return false;

            return ToleranceEqualsWithoutGuid(another);
        }
    }
}
