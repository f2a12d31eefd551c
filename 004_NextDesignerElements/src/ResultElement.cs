/*
 * Represents one analysed part of a parent's geometry. It holds a mesh, a numeric Result, an
 * Accepted, Rejected or Unknown conclusion and optional per-ray results, and links to its parent
 * through ParentGuid. All properties are set in the constructors and exposed read-only, although
 * Move still works on the held mesh. The conclusion drives both the display string and the colour
 * used when the element becomes a scene Element, and ToProperties merges the parent GUID with the
 * Result's own properties. Equality is layered: first the GUID, then the parent, conclusion,
 * result and mesh within tolerance, then the ray results pairwise in order.
 */
using Newtonsoft.Json;
using NextDesignerElements.Enums;
using NextDesignerElements.Interfaces;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using System;
using System.Collections.Generic;
using Color = System.Drawing.Color;
using NextDesignerElements.Settings;
using NextDesignerElements.Extensions;
using NextDesignerImportExport;
using NextDesignerMathematics.Optimization;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using NextDesignerGeometry.Wrappers;
using NextDesignerGeometry.Extensions;


namespace NextDesignerElements
{
    /// <summary>
    /// A part of the element of the facade, for example one surface with WWR of 50% and TVT of 35% from 300 possible surfaces in a particular default hole. 
    /// </summary>
    public class ResultElement : IElementConvertable, IProperties, IHierarchyElement, IGuid, IJsonConvertable, IComparableWithinTolerance, ICloneElementWithGuidOrWithout<ResultElement>
    {
        /// <summary>
        /// Each constructor stores its own clone of the incoming mesh, so Move acts on this
        /// element's Mesh instance rather than the caller's.
        /// </summary>
        public Mesh Mesh { get; }

        public Result Result { get; }

        public ResultConclusion ResultConclusion { get; }

        public Guid Guid { get; }

        public Guid ParentGuid { get; }

        /// <summary>
        /// Null when no ray details were kept. The comparison methods treat null as equal only to
        /// null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public List<RayResult> RayResults { get; }

        /// <summary>
        /// It creates a new ResultElement.
        /// </summary>
        /// <param name="mesh">The geometry of the element.</param>
        /// <param name="result">Total result.</param>
        /// <param name="resultConclusion">Does this element not pass/unclear/pass the minimum demand?</param>
        /// <param name="rayResults">The full information about the calculation process.</param>
        [JsonConstructor]
        public ResultElement(Mesh mesh, Result result, ResultConclusion resultConclusion, Guid guid, Guid parentGuid, List<RayResult> rayResults = null)
        {
            // Used by JsonConvert and by Clone. The GUID is passed in rather than generated, which
            // lets a deserialized or cloned element keep its identity. Result and rayResults are
            // stored as passed; only the mesh is cloned.
            Mesh = mesh.Clone();
            Result = result;
            ResultConclusion = resultConclusion;
            Guid = guid;
            ParentGuid = parentGuid;
            RayResults = rayResults;
        }

        /// <summary>
        /// It creates a new ResultElement.
        /// </summary>
        /// <param name="mesh">The geometry of the element.</param>
        /// <param name="result">Total result.</param>
        /// <param name="resultConclusion">Does this element not pass/unclear/pass the minimum demand?</param>
        /// <param name="rayResults">The full information about the calculation process.</param>
        public ResultElement(Mesh mesh, Result result, ResultConclusion resultConclusion, Guid parentGuid, List<RayResult> rayResults = null)
        {
            Mesh = mesh.Clone();
            Result = result;
            ResultConclusion = resultConclusion;
            // A new GUID is generated on every call, so two elements built from identical inputs
            // differ under ToleranceEquals, which compares Guid first.
            Guid = Guid.NewGuid();
            ParentGuid = parentGuid;
            RayResults = rayResults;
        }

        public ResultElement(AnalyticElement analyticElement, Result result, ResultConclusion resultConclusion, List<RayResult> rayResults = null)
        {
            // Geometry and parent link come from the analytic element: its mesh is cloned and its
            // Guid becomes ParentGuid.
            Mesh = analyticElement.Mesh.Clone();
            Result = result;
            ResultConclusion = resultConclusion;
            Guid = Guid.NewGuid();
            ParentGuid = analyticElement.Guid;
            RayResults = rayResults;
        }

        public ResultElement(AnalyticElement analyticElement, Result result, ResultConclusion resultConclusion, Guid guid, List<RayResult> rayResults = null)
        {
            Mesh = analyticElement.Mesh.Clone();
            Result = result;
            ResultConclusion = resultConclusion;
            // Same as the constructor above except that the caller supplies the GUID.
            Guid = guid;
            ParentGuid = analyticElement.Guid;
            RayResults = rayResults;
        }

        /// <summary>
        /// It moves all the underlying points.
        /// </summary>
        /// <param name="translationVector"></param>
        public void Move(Vector translationVector)
        {
            // Only the mesh is moved; GUIDs, result and ray results are unchanged.
            Mesh.Move(translationVector);
        }

        /// <summary>
        /// It returns a new object with same values. If createNewGuid is true, it create a new GUID.
        /// </summary>
        public ResultElement Clone(bool createNewGuid = false)
        {
            //Deep Copy
            List<RayResult> rayResultsClone;

            // Null stays null, and each ray result is cloned one by one, so the clone gets a new
            // list rather than sharing this element's list.
            if (RayResults == null)
            {
                rayResultsClone = null;
            }
            else
            {
                rayResultsClone = new List<RayResult>();

                foreach (var rayResult in RayResults)
                {
                    rayResultsClone.Add(rayResult.Clone());
                }
            }

            // ParentGuid is always kept; only the element's own GUID can be regenerated.
            var guid = createNewGuid ? Guid.NewGuid() : Guid;

            // Goes through the JSON constructor, which clones the mesh again on top of the
            // Mesh.Clone() passed here.
            return new ResultElement(Mesh.Clone(), Result.Clone(), ResultConclusion, guid, ParentGuid, rayResultsClone);
        }

        public override string ToString()
        {
            string typeString;
            // Any conclusion value outside the three handled cases throws ArgumentException.
            switch (ResultConclusion)
            {
                case ResultConclusion.Accepted:
                    typeString = "Accepted";
                    break;

                case ResultConclusion.Rejected:
                    typeString = "Rejected";
                    break;

                case ResultConclusion.Unknown:
                    typeString = "Unknown";
                    break;

                default:
                    throw new ArgumentException("Unknown ResultConclusion type");
            }

            return $"{typeString} Result Element";
        }

        /// <summary>
        /// It returns a JSON string that can be deserialized by ResultElement.FromJson.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// It returns a new object deserialized from the JSON string.
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static ResultElement FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<ResultElement>(jsonString);
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            // A null or non-ResultElement argument gives false.
            if (!(another is ResultElement anotherHoleElement)) return false;

            return ToleranceEquals(anotherHoleElement);
        }

        public List<Point> ToPoints()
        {
            return Mesh.Vertices;
        }

        public Interval3D ToInterval3D()
        {
            // The bounding interval is computed from the mesh vertices returned by ToPoints.
            return Point.CalculateInterval3D(ToPoints());
        }

        public Color GetColorForResultConclusion()
        {
            // Same three-way mapping as ToString, with colours taken from ColorSettings; an
            // unlisted conclusion throws.
            switch (ResultConclusion)
            {
                case ResultConclusion.Accepted:
                    return ColorSettings.ResultConclusionAccepted;
                case ResultConclusion.Rejected:
                    return ColorSettings.ResultConclusionRejected;
                case ResultConclusion.Unknown:
                    return ColorSettings.ResultConclusionUnknown;
                default:
                    throw new ArgumentException("Not recognized type to color by Result conclusion");

            }
        }

        public Mesh ToRenderMesh()
        {
            // Returns the stored Mesh reference itself, not a clone.
            return Mesh;
        }

        public Dictionary<string, string> ToProperties()
        {
            // The parent GUID goes under a key built by ToClassAndPropertyKey from the property
            // name, and is then merged with the Result's properties by TextTools.Merge.
            var categoryAndNamesDict = new Dictionary<string, string> { { this.ToClassAndPropertyKey(nameof(ParentGuid)), ParentGuid.ToString() } };
            var resultProperties = Result.ToProperties();
            return TextTools.Merge(new List<Dictionary<string, string>> { categoryAndNamesDict, resultProperties });
        }

        public Element ToElement()
        {
            // The element label is the runtime type name, and the colour follows the conclusion.
            return new Element(Mesh, GetColorForResultConclusion(), ToProperties(), Guid, GetType().Name);
        }

        public bool ToleranceEqualsWithoutGuid(ResultElement another)
        {
            // The scalar and geometry checks run before the pairwise ray-result comparison.
            if (!ToleranceEqualsWithoutGuidAndWithoutRayResults(another)) return false;

            if (!AreBothRayResultsSameWithinTolerance(RayResults, another.RayResults)) return false;

            return true;
        }

        public bool ToleranceEqualsWithoutGuidAndWithoutRayResults(ResultElement another)
        {
            // ParentGuid and the conclusion must match exactly; only Result and Mesh are compared
            // within tolerance.
            if (ParentGuid != another.ParentGuid) return false;
            if (ResultConclusion != another.ResultConclusion) return false;
            if (!Result.NumericalToleranceEquals(another.Result)) return false;
            if (!Mesh.ToleranceEquals(another.Mesh)) return false;

            return true;
        }

        private bool ToleranceEquals(ResultElement another)
        {
            // Identity is checked first, so elements with different GUIDs are unequal even when
            // everything else matches.
            if (!(Guid == another.Guid)) return false;
            return ToleranceEqualsWithoutGuid(another);
        }

        private bool AreBothRayResultsSameWithinTolerance(List<RayResult> a, List<RayResult> b)
        {
            // Two nulls count as equal and exactly one null does not. Example: null against an
            // empty list returns false, while two empty lists pass the count check, loop zero
            // times and return true.
            if (a == null)
            {
                if
                    (b == null) return true;
                else
                    return false;
            }
            else
            {
                if
                    (b == null) return false;
            }

            if (a.Count != b.Count) return false;

            // Comparison is by index, so the same ray results in a different order can fail.
            for (var i = 0; i < a.Count; i++)
            {
                if (!a[i].ToleranceEquals(b[i])) return false;
            }

            return true;

        }
    }
}
