using Newtonsoft.Json;
using NextDesignerElements.Interfaces;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Interfaces;
using NextDesignerMathematics.Optimization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerElements
{
    /// <summary>
    /// A model which contains one or more ResultElements.
    /// 
    /// Parent of a ResultModel is an object of calculation, for example a window (WindowElement).
    /// The ResultModel contains only one initial assumption of orientation, determined by ratio width/height of the window or a door.
    /// </summary>
    public class ResultModel : IElementSceneConvertable, IJsonConvertable, IComparableWithinTolerance, IResult, IProperties, ICloneElementWithGuidOrWithout<ResultModel>
    {
        private List<ResultElement> _resultElements;

        /// <summary>
        /// Set only from the constructor. The setter rejects an empty list or repeated element
        /// GUIDs with ArgumentException.
        /// </summary>
        public List<ResultElement> ResultElements
        {
            get { return _resultElements; }
            private set
            {
                if (value.Count == 0 | value == null)
                {
                    throw new ArgumentException("Result Model cannot be empty");
                }

                // Check uniqueness of GUID
                var guids = value.Select(x => x.Guid).ToList();
                // Compares the total count with the distinct count. For example, 3 elements with 2
                // distinct GUIDs throws.
                if (guids.Distinct().Count() != guids.Count)
                {
                    throw new ArgumentException("All Elements should have unique GUIDs");
                }

                // Stored only after both checks pass.
                _resultElements = value;
            }
        }

        /// <summary>
        /// For example "SiteAnalysisYearly"
        /// </summary>
        public string NameOfAnalysisUsed { get; }

        public Guid Guid { get; }

        public Guid ParentGuid { get; }

        /// <summary>
        /// It creates a new ResultModel. 
        /// </summary>
        /// <param name="nameOfAnalysisUsed">The name of the analysis which produced the results.</param>
        /// <param name="resultElements">The smallest partial part of a model. The total result is an arithmetic mean of all ResultElements.</param>
        /// <param name="guid">The GUID of the model.</param>
        /// <param name="parentGuid">The GUID of the object of calculation.</param>
        [JsonConstructor]
        public ResultModel(string nameOfAnalysisUsed, List<ResultElement> resultElements, Guid guid, Guid parentGuid)
        {
            NameOfAnalysisUsed = nameOfAnalysisUsed;
            // Copies the caller's list, so adding to or removing from it later does not change
            // this model. The elements themselves are shared, not cloned.
            ResultElements = resultElements.ToList();
            Guid = guid;
            ParentGuid = parentGuid;
        }

        /// <summary>
        /// It returns a deep clone of the object.
        /// </summary>
        /// <param name="createNewGuid">If true, it create a new GUID for the clone.</param>
        public ResultModel Clone(bool createNewGuid = false)
        {
            // The elements keep their own GUIDs. Only the model's GUID can be renewed.
            var guid = createNewGuid ? Guid.NewGuid() : Guid;
            return new ResultModel(NameOfAnalysisUsed, ResultElements.Select(x => x.Clone(false)).ToList(), guid, ParentGuid);
        }

        public override string ToString()
        {
            return $"{NameOfAnalysisUsed} Result Model with {ResultElements.Count} Result Elements";
        }
        /// <summary>
        /// It returns a JSON string that can be deserialized into a new object.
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
        public static ResultModel FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<ResultModel>(jsonString);
        }

        /// <summary>
        /// Produces a single entry keyed by the analysis name. Its value is the pass rate with
        /// Unknown conclusions excluded.
        /// </summary>
        public Result ToResult()
        {
            return new Result(new SortedDictionary<string, double> { { NameOfAnalysisUsed, HowManyPassed(true) } });
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            if (!(another is ResultModel anotherResultModel)) return false;

            return ToleranceEquals(anotherResultModel);
        }

        /// <summary>
        /// Counts each conclusion once. An unrecognised value throws, so HowManyPassed and ToResult
        /// throw as well.
        /// </summary>
        public (int sumOfPassing, int sumOfNonPassing, int sumOfUnclear) SumResultConclusions()
        {
            int pass = 0;
            int notPass = 0;
            int unclear = 0;
            foreach (var element in ResultElements)
            {
                switch (element.ResultConclusion)
                {
                    case Enums.ResultConclusion.Accepted:
                        pass++;
                        break;

                    case Enums.ResultConclusion.Rejected:
                        notPass++;
                        break;

                    case Enums.ResultConclusion.Unknown:
                        unclear++;
                        break;

                    default:
                        throw new ArgumentException("Not recognized Result Conclusion type");
                }
            }

            return (pass, notPass, unclear);
        }

        public Dictionary<string, string> ToProperties()
        {
            var result = ToResult();

            return result.ToProperties();
        }

        /// <summary>
        /// It calculates the percentage of performance passing of the the elements.
        /// </summary>
        /// <param name="ignoreUnknown">If true, it ignores unclear cases.</param>
        public double HowManyPassed(bool ignoreUnknown = true)
        {
            // If the denominator is 0, the double division returns NaN. That happens when all
            // elements are Unknown and ignoreUnknown is true.
            var conclusionSum = SumResultConclusions();
            var denominator = ignoreUnknown ? (conclusionSum.sumOfPassing + conclusionSum.sumOfNonPassing) : (conclusionSum.sumOfPassing + conclusionSum.sumOfNonPassing + conclusionSum.sumOfUnclear);

            // This is a fraction from 0 to 1, not a percentage. For example, 3 accepted, 1
            // rejected and 2 unknown gives 3/4 = 0.75 when Unknown is ignored, and 3/6 = 0.5 when
            // it is counted.
            return (double)conclusionSum.sumOfPassing / denominator;
        }

        /// <summary>
        /// The scene carries the model-level properties, which include the pass rate, along with
        /// one element per ResultElement.
        /// </summary>
        public ElementScene ToElementScene()
        {
            var listOfElements = new List<Element>();
            foreach (var resultElement in ResultElements)
            {
                listOfElements.Add(resultElement.ToElement());
            }

            return new ElementScene(listOfElements, ToProperties());
        }

        public List<IHierarchyElement> ToHierarchyElements()
        {
            var hierarchyElements = new List<IHierarchyElement>();

            foreach (var resultElement in ResultElements)
            {
                hierarchyElements.Add(resultElement);
            }

            return hierarchyElements;
        }

        /// <summary>
        /// Skips the model's own GUID. The elements are compared pairwise by index, so their order
        /// must match.
        /// </summary>
        public bool ToleranceEqualsWithoutGuid(ResultModel another)
        {
            if (another.NameOfAnalysisUsed != NameOfAnalysisUsed) return false;

            if (another.ResultElements.Count != ResultElements.Count) return false;

            for (int i = 0; i < another.ResultElements.Count; i++)
            {
                if (!another.ResultElements[i].ToleranceEquals(ResultElements[i])) return false;
            }

            if (another.ParentGuid != ParentGuid) return false;

            // We do not check for GUID here

            return true;
        }

        /// <summary>
        /// Skips the GUIDs of both the model and the elements, but ray results must still match.
        /// </summary>
        public bool ToleranceEqualsWithoutGuids(ResultModel another)
        {
            if (another.NameOfAnalysisUsed != NameOfAnalysisUsed) return false;

            if (another.ResultElements.Count != ResultElements.Count) return false;

            for (int i = 0; i < another.ResultElements.Count; i++)
            {
                if (!another.ResultElements[i].ToleranceEqualsWithoutGuid(ResultElements[i])) return false;
            }

            if (another.ParentGuid != ParentGuid) return false;

            // We do not check for GUID here

            return true;
        }

        /// <summary>
        /// The loosest comparison. It ignores all GUIDs and ray results, and compares elements by
        /// index.
        /// </summary>
        public bool ToleranceEqualsWithoutGuidsAndWithoutRayResults(ResultModel another)
        {
            if (another.NameOfAnalysisUsed != NameOfAnalysisUsed) return false;

            if (another.ResultElements.Count != ResultElements.Count) return false;

            for (int i = 0; i < another.ResultElements.Count; i++)
            {
                if (!another.ResultElements[i].ToleranceEqualsWithoutGuidAndWithoutRayResults(ResultElements[i])) return false;
            }

            if (another.ParentGuid != ParentGuid) return false;

            // We do not check for GUIDs here

            return true;
        }

        /// <summary>
        /// The model GUID must match exactly before the element-by-element comparison runs.
        /// </summary>
        private bool ToleranceEquals(ResultModel another)
        {
            if (!Guid.Equals(another.Guid)) return false;

            return ToleranceEqualsWithoutGuid(another);
        }
    }
}
