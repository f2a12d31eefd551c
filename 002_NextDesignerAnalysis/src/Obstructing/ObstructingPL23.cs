namespace NextDesignerAnalysis.Obstructing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using NextDesignerAnalysis.Enums;
    using NextDesignerAnalysis.Interfaces;
    using NextDesignerElements;
    using NextDesignerElements.Enums;
    using NextDesignerElements.Parameters;
    using NextDesignerGeometry.Extensions;
    using NextDesignerGeometry.Geometry;
    using NextDesignerGeometry.Graphics;
    using NextDesignerGeometry.Wrappers;
    using NextDesignerMathematics.Converters;
    using NextDesignerMathematics.Data;
    using NextDesignerMathematics.Interfaces;
    using NextDesignerMathematics.Optimization;

    /// <summary>
    /// Analysis Class to do the Obstructing type of analysis to detect if Mesh is obstructing the space near user through facade windows.
    /// </summary>
    /// <remarks>Key Assumption: PL23 Analysis doesn't check obstructing for Zero Z.</remarks>
    /// <seealso cref="NextDesignerElements.Parameters.ParameterGroup" />
    /// <seealso cref="NextDesignerMathematics.Interfaces.IJsonConvertable" />
    /// <seealso cref="NextDesignerAnalysis.Interfaces.IAnalysis" />
    public class ObstructingPL23 : ParameterGroup, IJsonConvertable, IAnalysis
    {
        /// <summary>
        /// Backing field for the <see cref="RayResolution"/>.
        /// </summary>
        private int _rayResolution = 0;

        /// <summary>
        /// Backing field for the <see cref="MinimalAcceptedFactorOfSamplesForElementToPass"/>.
        /// </summary>
        private double _minimalAcceptedFactorOfSamplesForElementToPass = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObstructingPL23" /> class.
        /// </summary>
        /// <param name="isDowntown">if set to <c>true</c> analysis parameters will be calculated for downtown.</param>
        /// <param name="windowWidth">The window width.</param>
        /// <param name="wallThickness">Thickness of the wall.</param>
        /// <param name="rayResolution">The ray resolution.</param>
        /// <param name="minimalAcceptedFactorOfSamplesForElementToPass">The minimal accepted factor of samples for element to pass.</param>
        [JsonConstructor]
        public ObstructingPL23(bool isDowntown, double windowWidth, double wallThickness, int rayResolution, double minimalAcceptedFactorOfSamplesForElementToPass = 1)
        {
            this.IsDowntown = isDowntown;
            this.WindowWidth = windowWidth;
            this.WallThickness = wallThickness;
            this.RayResolution = rayResolution;

            // Built from window width and wall thickness; a non-positive value throws from
            // CalculateWindowSectorAngle.
            this.CircularSegmentAngle = GeometricCalculations.CalculateWindowSectorAngle(this.WindowWidth, this.WallThickness);
            // Sixty degrees, in radians, of consecutive unobstructed rays needed to pass.
            this.AngleWithoutHitsRequired = Math.PI / 3;
            // Cone tilt of atan(2), about 63.4 degrees, downtown, otherwise 45 degrees.
            this.AngleBetweenConeAndXy = this.IsDowntown ? Math.Atan(2) : Math.PI / 4;
            // The horizontal reach (17.5 downtown, 35.0 otherwise) is divided by the cosine of the
            // tilt to get a distance along the ray. Example: 35 / cos(45 deg) is about 49.5.
            this.RequiredMaxDistanceToAcceptHit = this.IsDowntown ? (17.5 / Math.Cos(this.AngleBetweenConeAndXy)) : (35.0 / Math.Cos(this.AngleBetweenConeAndXy));

            // Order matters: AngleStep needs CircularSegmentAngle and RayResolution, and the ray
            // count needs AngleStep and AngleWithoutHitsRequired.
            this.AngleStep = this.CalculateAngleStep();
            this.RequiredNumberOfRaysToPass = this.CalculateRequiredNumberOfRaysToPass();
            // The setter accepts only values in [0, 1] and throws otherwise.
            this.MinimalAcceptedFactorOfSamplesForElementToPass = minimalAcceptedFactorOfSamplesForElementToPass;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObstructingPL23" /> class.
        /// </summary>
        /// <param name="circularSegmentAngle">The circular segment angle, which is the angle representing facade's window. Max angle which window can face.</param>
        /// <param name="angleWithoutHitsRequired">The angle where there is no hits required to ignore obstructing.
        /// Angle required before obstructing can start to exist.</param>
        /// <param name="rayResolution">Amount of rays within <paramref name="circularSegmentAngle"/>.</param>
        /// <param name="angleBetweenConeAndXy">The angle between XY planned and Segment (or Cone when description).</param>
        /// <param name="requiredMaxDistanceToAcceptHit">Required to pass max distance to consider if the ray hits the mesh.</param>
        public ObstructingPL23(double circularSegmentAngle, double angleWithoutHitsRequired, int rayResolution, 
            double angleBetweenConeAndXy, double requiredMaxDistanceToAcceptHit)
        {
            this.CircularSegmentAngle = circularSegmentAngle;
            this.AngleWithoutHitsRequired = angleWithoutHitsRequired;
            this.RayResolution = rayResolution;
            this.AngleBetweenConeAndXy = angleBetweenConeAndXy;
            this.RequiredMaxDistanceToAcceptHit = requiredMaxDistanceToAcceptHit;

            this.AngleStep = this.CalculateAngleStep();
            this.RequiredNumberOfRaysToPass = this.CalculateRequiredNumberOfRaysToPass();
            // This constructor always needs every sample to pass.
            this.MinimalAcceptedFactorOfSamplesForElementToPass = 1;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ObstructingPL23"/> is downtown.
        /// </summary>
        /// <value>
        ///   <c>true</c> if downtown; otherwise, <c>false</c>.
        /// </value>
        public bool IsDowntown { get; }

        /// <summary>
        /// Gets the width of 2D Window.
        /// </summary>
        /// <value>
        /// The width of the window.
        /// </value>
        public double WindowWidth { get; }

        /// <summary>
        /// Gets the thickness of the wall.
        /// </summary>
        /// <value>
        /// The thickness of the wall.
        /// </value>
        public double WallThickness { get; }

        /// <summary>
        /// Gets the ray resolution.
        /// Ray resolution - number of rays in angle.
        /// </summary>
        /// <value>
        /// The ray resolution.
        /// </value>
        /// <exception cref="System.ArgumentException">Ray Resolution should be at least 10.</exception>
        public int RayResolution 
        {
            get
            {
                return this._rayResolution;
            }

            private set
            {
                // At least 10 rays, which also keeps the divisor RayResolution - 1 in
                // CalculateAngleStep above zero.
                if (value < 10)
                {
                    throw new ArgumentException("Ray Resolution should be at least 10");
                }

                this._rayResolution = value;
            }
        }

        /// <summary>
        /// Gets the minimal accepted factor of samples for element to pass.
        /// If the factor will be less than this set instance of the class will consider <see cref="Analyze(AnalyticModel, AnalysisType)"/> result as <see cref="ResultConclusion.Rejected"/>.
        /// </summary>
        /// <value>
        /// The minimal accepted factor of samples for element to pass.
        /// </value>
        [System.ComponentModel.DefaultValue(1.0)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public double MinimalAcceptedFactorOfSamplesForElementToPass
        {
            get
            {
                return this._minimalAcceptedFactorOfSamplesForElementToPass;
            }

            private set
            {
                // Range check on the 0..1 interval; out-of-range values throw.
                if (!value.IsInside(new Interval1D(0, 1)))
                {
                    throw new ArgumentException("Minimal Accepted Factor Of Samples For Element To Pass should be in range between 0.0 and 1.0");
                }

                this._minimalAcceptedFactorOfSamplesForElementToPass = value;
            }
        }

        /// <summary>
        /// Gets the circular segment angle.
        /// </summary>
        /// <value>
        /// The circular segment angle.
        /// </value>
        [JsonIgnore]
        public double CircularSegmentAngle { get; }

        /// <summary>
        /// Gets the angle where there is no hits required to ignore obstructing.
        /// </summary>
        /// <value>
        /// The angle without hits required.
        /// </value>
        [JsonIgnore]
        public double AngleWithoutHitsRequired { get; }

        /// <summary>
        /// Gets the required maximum distance to accept hit.
        /// </summary>
        /// <value>
        /// The required maximum distance to accept hit.
        /// </value>
        [JsonIgnore]
        public double RequiredMaxDistanceToAcceptHit { get; }

        /// <summary>
        /// Gets the angle between (dispersion) cone and XY.
        /// </summary>
        /// <value>
        /// The angle between cone and XY.
        /// </value>
        [JsonIgnore]
        public double AngleBetweenConeAndXy { get; }

        /// <summary>
        /// Gets the angle step.
        /// </summary>
        /// <value>
        /// The angle step.
        /// </value>
        [JsonIgnore]
        public double AngleStep { get; }

        /// <summary>
        /// Gets the required number of rays to pass.
        /// </summary>
        /// <value>
        /// The required number of rays to pass.
        /// </value>
        [JsonIgnore]
        public int RequiredNumberOfRaysToPass { get; }

        /// <summary>
        /// Return JSON string representing this instance.
        /// </summary>
        /// <returns>Object represented in JSON string.</returns>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates an instance of this class from JSON string.
        /// </summary>
        /// <param name="jsonString">The JSON string.</param>
        /// <returns>ObstructingPL23 instance.</returns>
        public static ObstructingPL23 FromJson(string jsonString)
        {
            // Only the constructor parameters are serialized; the JsonIgnore values are rebuilt by
            // the JsonConstructor from IsDowntown, WindowWidth and WallThickness.
            ObstructingPL23 result = JsonConvert.DeserializeObject<ObstructingPL23>(jsonString);
            return result;
        }

        /// <summary>
        /// Returns true if ToleranceEquals.
        /// </summary>
        /// <param name="another">Another instance of the <see cref="ObstructingPL23"/> class.</param>
        /// <returns>True or false depending on numerical tolerance equality.</returns>
        public bool NumericalToleranceEquals(ObstructingPL23 another)
        {
            // Only the serialized inputs are compared; the derived angles follow from them.
            if (this.IsDowntown != another.IsDowntown)
            {
                return false;
            }

            if (!this.WindowWidth.NumericalToleranceEquals(another.WindowWidth))
            {
                return false;
            }

            if (!this.WallThickness.NumericalToleranceEquals(another.WallThickness))
            {
                return false;
            }

            if (this.RayResolution != another.RayResolution)
            {
                return false;
            }

            if (!this.MinimalAcceptedFactorOfSamplesForElementToPass.NumericalToleranceEquals(another.MinimalAcceptedFactorOfSamplesForElementToPass))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Analyzes PL23 Obstructing.
        /// </summary>
        /// <param name="analyticModel">The analytic model.</param>
        /// <param name="analysisType">The type of the analysis.</param>
        /// <returns>Analytic Model Result.</returns>
        public ResultModel Analyze(AnalyticModel analyticModel, AnalysisType analysisType = AnalysisType.Rapid)
        {
            Scene scene = analyticModel.ToScene();

            List<ResultElement> resultElements = new List<ResultElement>();

            foreach (AnalyticElement analyticElement in analyticModel.AnalyticElements)
            {
                // An element with no samples or any null sample is marked Undefined with zero
                // counts instead of being ray-cast.
                if (analyticElement.Samples.Count == 0 || analyticElement.Samples.Contains(null))
                {
                    resultElements.Add(new ResultElement(
                        analyticElement.Mesh,
                        new Result(new SortedDictionary<string, double>
                        {
                            { "Obstructing Samples Count", 0 },
                            { "Obstructing Samples Passed", 0 },
                        }),
                        ResultConclusion.Unknown,
                        analyticElement.Guid,
                        null));
                    continue;
                }

                List<bool> results;
                List<RayResult> rayResults = null;
                switch (analysisType)
                {
                    case AnalysisType.Rapid:
                        results = this.RapidAnalyze(analyticElement.Samples, scene);
                        break;
                    case AnalysisType.WithRayResults:
                        rayResults = new List<RayResult>();
                        // Ray results from all samples are joined into one flat list for the
                        // element.
                        results = this.AnalyzeWithRayResults(analyticElement.Samples, scene, out var resultsPerSample);
                        rayResults.AddRange(resultsPerSample);
                        break;
                    default:
                        throw new ArgumentException("Not recognized AnalysisType");
                }

                // Results has one entry per sample and is non-empty here, since empty sample lists
                // were skipped above.
                double passRatio = (double)results.Count(c => c) / results.Count;
                // With the default factor of 1, every sample must pass for the element to succeed.
                bool obstructingAnalysisPassed = passRatio >= this.MinimalAcceptedFactorOfSamplesForElementToPass;
                resultElements.Add(new ResultElement(
                        analyticElement.Mesh,
                        new Result(new SortedDictionary<string, double>
                        {
                            { "Obstructing Samples Count", analyticElement.Samples.Count },
                            { "Obstructing Samples Passed", results.Count(c => c) },
                        }),
                        obstructingAnalysisPassed ? ResultConclusion.Accepted : ResultConclusion.Rejected,
                        analyticElement.Guid,
                        rayResults));
            }

            ResultModel resultModel = new ResultModel("Obstructing", resultElements, Guid.NewGuid(), analyticModel.Guid);
            return resultModel;
        }

        /// <summary>
        /// Rapids the analyze.
        /// </summary>
        /// <param name="sources">The sources.</param>
        /// <param name="scene">The scene.</param>
        /// <returns>An instance of the <see cref="List{Boolean}"/> class.</returns>
        private List<bool> RapidAnalyze(List<Ray> sources, Scene scene)
        {
            List<bool> output = new List<bool>();
            foreach (var source in sources)
            {
                output.Add(this.CreateRaysForSourceAndCheck(source, scene));
            }

            return output;
        }

        /// <summary>
        /// Analyzes the with ray results.
        /// </summary>
        /// <param name="sources">The sources.</param>
        /// <param name="scene">The scene.</param>
        /// <param name="result">The result.</param>
        /// <returns>An instance of the <see cref="List{Boolean}"/> class.</returns>
        private List<bool> AnalyzeWithRayResults(List<Ray> sources, Scene scene, out List<RayResult> result)
        {
            List<bool> output = new List<bool>();
            result = new List<RayResult>();
            foreach (var source in sources)
            {
                output.Add(this.CreateRayResultsForSourceAndCheck(source, scene, out var rayResults));
                result.AddRange(rayResults);
            }

            return output;
        }

        /// <summary>
        /// Hand analyzes the specified sources.
        /// </summary>
        /// <param name="sources">The sources.</param>
        /// <param name="scene">The scene.</param>
        /// <returns>ObstructingPL23Results instance.</returns>
        /// <exception cref="System.ArgumentException">Cannot start Hand Analysis of ObstructingPL23 if there is 0 input sources</exception>
        public ObstructingPL23Results HandAnalyze(List<Ray> sources, Scene scene)
        {
            // An empty list is refused, so the pass ratio in the results never divides by zero.
            if (sources.Count == 0)
            {
                throw new ArgumentException($"Cannot start Hand Analysis of ObstructingPL23 if there is 0 input sources");
            }

            List<Line> linesThatMeetRequiredMaxDistance = new List<Line>();

            List<Line> linesThatMeetHits = new List<Line>();

            List<Line> linesThatMeetMisses = new List<Line>();

            List<bool> booleanAnswers = new List<bool>();

            List<double> maximumAnglesWithoutHits = new List<double>();

            foreach (var source in sources)
            {
                List<Ray> rays = Ray.CreateConeSegmentOfRays(source, this.CircularSegmentAngle, this.AngleBetweenConeAndXy, 
                    this.RayResolution, false, out List<string> rayNames);
                int globalMaxNumberOfMissesInTheRow = 0;
                int missesInTheRowCount = 0;

                foreach (var ray in rays)
                {
                    // NaN means the ray hit nothing.
                    double distance = scene.GetDistanceToRayMeshIntersection(ray);
                    var rayLine = ray.ToLine(Settings.RayLineLength);
                    if (double.IsNaN(distance))
                    {
                        linesThatMeetMisses.Add(rayLine);
                        missesInTheRowCount++;
                    }
                    else if (distance > this.RequiredMaxDistanceToAcceptHit)
                    {
                        linesThatMeetRequiredMaxDistance.Add(rayLine);
                        missesInTheRowCount++;
                    }
                    else
                    {
                        linesThatMeetHits.Add(rayLine);
                        // A counted hit breaks the run of consecutive misses.
                        missesInTheRowCount = 0;
                    }

                    if (missesInTheRowCount > globalMaxNumberOfMissesInTheRow)
                    {
                        globalMaxNumberOfMissesInTheRow = missesInTheRowCount;
                    }
                }

                // Passes when the longest run of consecutive misses spans at least
                // RequiredNumberOfRaysToPass rays.
                booleanAnswers.Add(globalMaxNumberOfMissesInTheRow >= this.RequiredNumberOfRaysToPass);
                maximumAnglesWithoutHits.Add(this.CalculateMaximumAngleWithoutHits(globalMaxNumberOfMissesInTheRow));
            }

            // The first list fills the ignored-hits parameter of the results, so far hits are
            // shown apart from counted hits.
            return new ObstructingPL23Results(linesThatMeetRequiredMaxDistance, linesThatMeetHits, linesThatMeetMisses, booleanAnswers, 
                sources, maximumAnglesWithoutHits, this.AngleWithoutHitsRequired);
        }

        /// <summary>
        /// Calculates the maximum angle without hits.
        /// </summary>
        /// <param name="maxNumberOfMissesInTheRow">The maximum number of misses in the row.</param>
        /// <returns>An instance of the <see cref="double"/> class.</returns>
        private double CalculateMaximumAngleWithoutHits(int maxNumberOfMissesInTheRow)
        {
            if (maxNumberOfMissesInTheRow < 1)
            {
                return 0;
            }
            
            // N consecutive rays span N - 1 gaps. Example: 5 rays at a 0.1 rad step cover 0.4 rad.
            return (maxNumberOfMissesInTheRow - 1) * this.AngleStep;
        }

        /// <summary>
        /// Creates the rays for source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="scene">The scene.</param>
        /// <returns>An instance of the <see cref="bool"/> class.</returns>
        private bool CreateRaysForSourceAndCheck(Ray source, Scene scene)
        {
            var raysForSource = Ray.CreateConeSegmentOfRays(source, this.CircularSegmentAngle, this.AngleBetweenConeAndXy, this.RayResolution,
                false, out List<string> names);
            return this.DoRaysPass(raysForSource, scene);
        }

        /// <summary>
        /// Creates the ray results for source and performs the check.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="scene">The scene.</param>
        /// <param name="results">The results.</param>
        /// <returns>An instance of the <see cref="bool"/> class.</returns>
        private bool CreateRayResultsForSourceAndCheck(Ray source, Scene scene, out List<RayResult> results)
        {
            var raysForSource = RayResult.CreateConeSegmentOfRayResults(source, this.CircularSegmentAngle, this.AngleBetweenConeAndXy, this.RayResolution);
            var output = this.DoRayResultsPass(raysForSource, scene, out results);
            return output;
        }

        /// <summary>
        /// Does rays pass.
        /// </summary>
        /// <param name="rays">The rays.</param>
        /// <param name="scene">The scene.</param>
        /// <returns>An instance of the <see cref="bool"/> class.</returns>
        private bool DoRaysPass(List<Ray> rays, Scene scene)
        {
            // Same rule as HandAnalyze, without building lines for display.
            return scene.CountMaximumMissesInTheRowWithinDistance(rays, this.RequiredMaxDistanceToAcceptHit) >= this.RequiredNumberOfRaysToPass;
        }

        /// <summary>
        /// Does the ray results pass.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="scene">The scene.</param>
        /// <param name="results">The results.</param>
        /// <returns>An instance of the <see cref="bool"/> class.</returns>
        private bool DoRayResultsPass(List<RayResult> input, Scene scene, out List<RayResult> results)
        {
            var output = scene.CountMaximumMissesInTheRowWithinDistance(input, this.RequiredMaxDistanceToAcceptHit, out results) >= this.RequiredNumberOfRaysToPass;
            return output;
        }

        /// <summary>
        /// Calculates the angle step.
        /// </summary>
        /// <returns>An instance of the <see cref="double"/> class.</returns>
        private double CalculateAngleStep()
        {
            // Rays cover both edges of the sector, so there are RayResolution - 1 gaps. Example:
            // pi/2 with 10 rays gives pi/18.
            return this.CircularSegmentAngle / (this.RayResolution - 1);
        }

        /// <summary>
        /// Calculates the required number of rays to pass.
        /// </summary>
        /// <returns>An instance of the <see cref="int"/> class.</returns>
        private int CalculateRequiredNumberOfRaysToPass()
        {
            // Rays needed so their span, (count - 1) times the step, reaches the required angle.
            // Example: step pi/18 and pi/3 gives ceil(6) + 1 = 7.
            return (int)Math.Ceiling(this.AngleWithoutHitsRequired / this.AngleStep) + 1;
        }
    }
}
