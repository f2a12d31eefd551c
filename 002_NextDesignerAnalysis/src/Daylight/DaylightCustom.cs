/*
 * Runs daylight analysis on an analytic model against several time requirements at once, with one
 * shared location, true north and sampling step. Analyze and HandAnalyze each build one Daylight
 * per requirement, and each Daylight gets its own SunPath over that requirement's available
 * interval. They then test every element's sample origins against a scene built from the model. A
 * sample passes only if every Daylight passes it. An element is Accepted when at least one sample
 * passes, Rejected otherwise, and Unknown when nothing can be tested. DoesContain intersects the
 * sun direction ranges of all requirements and tests a line's direction against that intersection.
 */
using Newtonsoft.Json;
using NextDesignerAnalysis.Enums;
using NextDesignerAnalysis.Interfaces;
using NextDesignerElements;
using NextDesignerElements.Attributes;
using NextDesignerElements.Enums;
using NextDesignerElements.Parameters;
using NextDesignerGeometry.Graphics;
using NextDesignerGeometry.Interfaces;
using NextDesignerGeometry.Wrappers;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerGeometry.Geometry;
using TimeSpan = NextDesignerElements.TimeSpan;

namespace NextDesignerAnalysis.Daylight
{
    /// <summary>
    /// Settings group whose four properties are its whole state; the Daylight objects are rebuilt
    /// from them on every analysis call, so edits take effect at the next call.
    /// </summary>
    public class DaylightCustom : ParameterGroup, IComparableWithinTolerance, IJsonConvertable, IAnalysis
    {
        #region Properties

        [PropertyAttribute(UserMode.Basic, UnitType.LocationDegree)]
        public LocationOnEarth LocationOnEarth { get; set; }

        [PropertyAttribute(UserMode.Basic, UnitType.TrueNorth)]
        public TrueNorth TrueNorth { get; set; }

        /// <summary>
        /// Sampling step shared by every SunPath this class builds; Daylight throws
        /// ArgumentException for a requirement whose time span to pass is shorter than this step.
        /// </summary>
        [PropertyAttribute()]
        public TimeSpan Step { get; set; }

        /// <summary>
        /// Each requirement becomes one Daylight, and their per-sample results are combined with
        /// AND, so adding a requirement can only keep or lower the number of passing samples.
        /// </summary>
        [PropertyAttribute()]
        public List<NextDesignerElements.TimeRequirement> TimeRequirements { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Json.NET uses this constructor, matching parameter names to the serialized property
        /// names; nothing is validated here, so a bad step or requirement only surfaces when an
        /// analysis builds its Daylight objects.
        /// </summary>
        [JsonConstructor]
        public DaylightCustom(LocationOnEarth locationOnEarth, TrueNorth trueNorth, TimeSpan step,
            List<NextDesignerElements.TimeRequirement> timeRequirements)
        {
            this.LocationOnEarth = locationOnEarth;
            this.TrueNorth = trueNorth;
            this.Step = step;
            this.TimeRequirements = timeRequirements;
        }

        #endregion

        #region Methods
        
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static DaylightCustom FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<DaylightCustom>(jsonString);
        }

        /// <summary>
        /// Returns false for null or for any object that is not a DaylightCustom, otherwise defers
        /// to the private overload.
        /// </summary>
        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            var it = another as DaylightCustom;
            return it != null && ToleranceEquals(it);
        }

        /// <summary>
        /// Method clones DaylightCustom
        /// </summary>
        /// <returns>Cloned DaylightCustom</returns>
        public DaylightCustom Clone()
        {
            // A new list is built, so adding or removing requirements on the clone does not change
            // the original's list; each member is copied through its own Clone method.
            var timeRequirementsList = new List<NextDesignerElements.TimeRequirement>();
            foreach (var requirement in TimeRequirements)
                timeRequirementsList.Add(requirement.Clone());

            var locationOnEarth = LocationOnEarth.Clone();
            var trueNorth = TrueNorth.Clone();
            var step = Step;

            return new DaylightCustom(locationOnEarth, trueNorth, step.Clone(), timeRequirementsList);
        }
        /// <summary>
        /// Method calculates the Results of Daylight analysis of given <paramref name="analyticModel"/>. 
        /// </summary>
        /// <param name="analyticModel">Analytic Model to analyze</param>
        /// <param name="analysisType">Analysis Type, if Rapid  - faster method but provides no extra information for Scene visualization
        /// If WithRayResults - Method is slower than rapid analysis but provides ResultElements with additional information for visualization</param>
        /// <returns>Results Model with Results of Daylight Analysis of each Analytic Element of given <paramref name="analyticModel"/></returns>
        public ResultModel Analyze(AnalyticModel analyticModel, AnalysisType analysisType = AnalysisType.Rapid)
        {
            // One Daylight per requirement, built before the element loop so each SunPath and its
            // sun vectors are computed once per call rather than once per element; the Daylight
            // constructor throws if the span to pass exceeds the available interval or is shorter
            // than Step.
            var daylightList = new List<NextDesignerAnalysis.Daylight.Daylight>();

            foreach (var timeRequirement in this.TimeRequirements)
            {
                var sunPath = new SunPath(this.LocationOnEarth, timeRequirement.TimeIntervalAvailable, Step, this.TrueNorth);
                daylightList.Add(new NextDesignerAnalysis.Daylight.Daylight(sunPath, timeRequirement.TimeSpanToPass));
            }

            var elements = new List<ResultElement>();

            // With no requirements there is nothing to test against, so every element is Unknown
            // and the scene is never built; this branch also guarantees that analysisResultsList
            // below has at least one entry.
            if (TimeRequirements.Count == 0)
            {
                foreach (var element in analyticModel.AnalyticElements)
                    elements.Add(CreateUnknownResultElement(element));
            }
            else
            {
                // Built once and shared by all elements and all requirements of this call.
                var scene = analyticModel.ToScene();

                foreach (var element in analyticModel.AnalyticElements)
                {
                    // An element with no samples, or with any null sample, is reported Unknown as
                    // a whole rather than analysed on its remaining samples.
                    if (element.Samples.Count == 0 || element.Samples.Contains(null))
                        elements.Add(CreateUnknownResultElement(element));
                    else
                    {
                        var points = element.Samples.Select(x => x.Origin).ToList();
                        // Indexed by requirement; each entry is a per-sample list in the same
                        // order as points.
                        var analysisResultsList = new List<bool>[daylightList.Count];
                        // Stays null for Rapid, so the ResultElement then carries no ray results;
                        // for WithRayResults it gathers the rays of every requirement for this
                        // element, requirement after requirement.
                        List<NextDesignerGeometry.Wrappers.RayResult> results = null;

                        switch (analysisType)
                        {
                            case AnalysisType.Rapid:
                                for (int i = 0; i < daylightList.Count; i++)
                                {
                                    analysisResultsList[i] = daylightList[i].RapidAnalyze(points, scene);
                                }
                                break;
                            case AnalysisType.WithRayResults:
                                results = new List<NextDesignerGeometry.Wrappers.RayResult>();

                                for (int i = 0; i < daylightList.Count; i++)
                                {
                                    analysisResultsList[i] = daylightList[i].AnalyzeWithRayResults(points, scene, out var rayresults);
                                    results.AddRange(rayresults);
                                }
                                break;
                            // Any other AnalysisType value, such as an out-of-range integer cast
                            // to the enum, throws.
                            default:
                                throw new ArgumentException("Not recognized AnalysisType");
                        }

                        var analysisResult = new List<bool>();
                        // Combines requirements per sample with AND. Example: three samples,
                        // requirement A gives [true, false, true] and B gives [true, true, false];
                        // the combined list is [true, false, false], so one sample passes.
                        for(int resultNumber = 0; resultNumber < analysisResultsList[0].Count; resultNumber++)
                        {
                            bool isPass = true;
                            foreach(var analysisResulInner in analysisResultsList)
                            {
                                if(!analysisResulInner[resultNumber])
                                {
                                    isPass = false;
                                    break;
                                }
                            }

                            analysisResult.Add(isPass);
                        }

                        // A single passing sample is enough for Accepted; in the example above the
                        // element is Accepted with Samples Count 3 and Samples Passed 1.
                        var conclusion = analysisResult.Contains(true);

                        elements.Add(new ResultElement(element.Mesh,
                            new NextDesignerMathematics.Optimization.Result(new SortedDictionary<string, double>
                            {
                                {"Daylight Samples Count",  points.Count},
                                { "Daylight Samples Passed", analysisResult.Count(c => c) },
                            }), conclusion ? ResultConclusion.Accepted : ResultConclusion.Rejected, element.Guid,
                                    results));
                    }
                }
            }

            // Each call gets a fresh Guid for the result model, linked to the analysed model
            // through its Guid.
            var result = new ResultModel("Daylight", elements, System.Guid.NewGuid(), analyticModel.Guid);

            return result;
        }

        /// <summary>
        /// Method calculates the Results of Daylight analysis of given <paramref name="analyticModel"/>. 
        /// </summary>
        /// <param name="analyticModel">Analytic Model to analyze</param>
        /// <param name="daylightResultsList">Daylight Results List of the same size as number of Analytic Elements. Size is 0 if Analytics Elements are empty</param>
        /// <returns>Results Model with Results of Daylight Analysis of each Analytic Element of given <paramref name="analyticModel"/></returns>
        public ResultModel HandAnalyze(AnalyticModel analyticModel, out List<DaylightResults> daylightResultsList)
        {
            var daylightList = new List<NextDesignerAnalysis.Daylight.Daylight>();

            foreach (var timeRequirement in this.TimeRequirements)
            {
                var sunPath = new SunPath(this.LocationOnEarth, timeRequirement.TimeIntervalAvailable, Step, this.TrueNorth);
                daylightList.Add(new NextDesignerAnalysis.Daylight.Daylight(sunPath, timeRequirement.TimeSpanToPass));
            }

            // Receives one DaylightResults per requirement for each analysed element, ordered by
            // element and then by requirement; elements reported Unknown add nothing, so its
            // length is the requirement count times the number of analysed elements.
            daylightResultsList = new List<DaylightResults>();

            var elements = new List<ResultElement>();

            if (TimeRequirements.Count == 0)
            {
                foreach (var element in analyticModel.AnalyticElements)
                    elements.Add(CreateUnknownResultElement(element));
            }
            else
            {
                var scene = analyticModel.ToScene();

                foreach (var element in analyticModel.AnalyticElements)
                {
                    if (element.Samples.Count == 0 || element.Samples.Contains(null))
                        elements.Add(CreateUnknownResultElement(element));
                    else
                    {
                        var points = element.Samples.Select(x => x.Origin).ToList();
                        var analysisResultsList = new List<bool>[daylightList.Count];
                        
                        for(int i=0; i < daylightList.Count; i++)
                        {
                            // Rays are drawn with length 100 and hidden in the element scene, and
                            // each result is coloured with its own requirement's SunPath; this
                            // path counts misses ray by ray, which also yields a daylight time
                            // span per point.
                            var daylightResults = daylightList[i].HandAnalyze(points, scene, 100, false, daylightList[i].SunPath);
                            analysisResultsList[i] = daylightResults.PointResults;
                            daylightResultsList.Add(daylightResults);
                        }

                        var analysisResult = new List<bool>();
                        for (int resultNumber = 0; resultNumber < analysisResultsList[0].Count; resultNumber++)
                        {
                            bool isPass = true;
                            foreach (var analysisResulInner in analysisResultsList)
                            {
                                if (!analysisResulInner[resultNumber])
                                {
                                    isPass = false;
                                    break;
                                }
                            }

                            analysisResult.Add(isPass);
                        }

                        var conclusion = analysisResult.Contains(true);

                        // Unlike Analyze, no ray results are attached here; the visual data is
                        // returned only through daylightResultsList.
                        elements.Add(new ResultElement(element.Mesh,
                            new NextDesignerMathematics.Optimization.Result(new SortedDictionary<string, double>
                            {
                                {"Daylight Samples Count",  points.Count},
                                { "Daylight Samples Passed", analysisResult.Count(c => c) },
                            }), conclusion ? ResultConclusion.Accepted : ResultConclusion.Rejected, element.Guid, null));
                    }
                }
            }

            var result = new ResultModel("Daylight", elements, System.Guid.NewGuid(), analyticModel.Guid);

            return result;
        }

        public bool DoesContain(Line line, out DirectionRange2D range)
        {
            // Each requirement yields a 2D direction range of the sun for this location and true
            // north, and the intersection keeps only directions inside every range; range is
            // assigned the intersection even when the line falls outside it.
            var vectorsToSun = TimeRequirements.Select(timeRequirement => timeRequirement.ToDirectionRange2DForSun(LocationOnEarth, TrueNorth)).ToList();
            range = DirectionRange2D.GetIntersection(vectorsToSun);
            return range.DoesContain(line.Vector);
        }

        /// <summary>
        /// Both counts are reported as 0 for Unknown elements, even when the element had samples
        /// that were skipped because one of them was null.
        /// </summary>
        private static ResultElement CreateUnknownResultElement(AnalyticElement analyticElement)
        {
            return new ResultElement(analyticElement.Mesh,
                            new NextDesignerMathematics.Optimization.Result(new SortedDictionary<string, double>
                            {
                                {"Daylight Samples Count",  0},
                                { "Daylight Samples Passed", 0 },
                            }), ResultConclusion.Unknown, analyticElement.Guid, null);
        }

        /// <summary>
        /// Location and true north are compared within tolerance but Step exactly in milliseconds;
        /// requirements must match in count and pairwise in order, so the same requirements listed
        /// in another order compare unequal.
        /// </summary>
        private bool ToleranceEquals(DaylightCustom another)
        {
            if (!another.LocationOnEarth.NumericalToleranceEquals(this.LocationOnEarth))
                return false;

            if (!another.TrueNorth.NumericalToleranceEquals(this.TrueNorth))
                return false;

            if (another.Step.Milliseconds != this.Step.Milliseconds)
                return false;

            if (another.TimeRequirements.Count != TimeRequirements.Count)
                return false;

            for (int i = 0; i < another.TimeRequirements.Count; i++)
            {
                if (!another.TimeRequirements[i].ToleranceEquals(TimeRequirements[i]))
                    return false;
            }

            return true;
        }

        #endregion
    }
}
