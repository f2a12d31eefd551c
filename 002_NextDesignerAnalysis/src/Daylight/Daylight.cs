using Newtonsoft.Json;
using NextDesignerElements;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Graphics;
using NextDesignerGeometry.Interfaces;
using NextDesignerGeometry.Wrappers;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TimeSpan = NextDesignerElements.TimeSpan;


namespace NextDesignerAnalysis.Daylight
{
    /// <summary>
    /// Decides pass or fail for points by counting unobstructed rays toward sun positions and
    /// comparing that count with the number of steps the required span covers.
    /// </summary>
    public class Daylight : IComparableWithinTolerance, IJsonConvertable
    {
        #region Properties

        public SunPath SunPath { get; }

        private TimeSpan _timeSpanRequiredToPass;

        public TimeSpan TimeSpanRequiredToPass
        {
            get => _timeSpanRequiredToPass;
            private set
            {
                // SunPath must be assigned before this setter runs, because both checks read its
                // time interval and step.
                if(value > SunPath.TimeInterval.GetTimeSpan())
                    throw new ArgumentException("Time Span required to pass should be <= Time Interval available for Daylight analysis");

                // A span shorter than one step would need less than one ray, so the required ray
                // count could never be meaningful.
                if(value < SunPath.Step)
                    throw new ArgumentException("Time Span required to pass should be >= Sun Path's step for Daylight");

                _timeSpanRequiredToPass = value;
            } 
        }

        /// <summary>
        /// Derived in the constructor from TimeSpanRequiredToPass and the sun path step, so it is
        /// not serialized.
        /// </summary>
        [JsonIgnore]
        public long RequiredNumberOfRaysToPass { get; }

        /// <summary>
        /// Only sun positions at or above the horizon; built once in the constructor and reused for
        /// every point.
        /// </summary>
        [JsonIgnore]
        public List<Vector> VectorsToSun { get; }

        /// <summary>
        /// Parallel to VectorsToSun: index i names the time step of vector i.
        /// </summary>
        [JsonIgnore]
        public List<string> VectorIdentifiers { get; }

        #endregion

        #region Constructor

        [JsonConstructor]
        public Daylight(SunPath sunPath, TimeSpan timeSpanRequiredToPass)
        {
            this.SunPath = sunPath;
            this.TimeSpanRequiredToPass = timeSpanRequiredToPass;
            // Must run after TimeSpanRequiredToPass is set, since the count is derived from it.
            this.RequiredNumberOfRaysToPass = CalculateRequiredNumberOfRaysToPass();

            // The vectors and identifiers are filled in the same loop, which keeps their indices
            // aligned.
            this.VectorsToSun = GetVectorsToSun(out var identifiers).ToList();
            this.VectorIdentifiers = identifiers.ToList();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Method returns Daylight's description in string format
        /// </summary>
        /// <returns>Daylight's description in string format</returns>
        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.Append("### Daylight Settings");
            builder.Append("\n\n");

            builder.Append(SunPath.ToString().Replace("###", "####"));
            builder.Append("\n");

            builder.Append("#### Other");
            builder.Append("\n\n");

            builder.Append("- Time Span required to decide if Point is a pass: " +
                TimeSpanRequiredToPass.ToString());
            builder.Append("\n");

            builder.Append("- Required number of Rays without any hit to decide if Point is a pass: " +
                RequiredNumberOfRaysToPass.ToString());

            return builder.ToString();
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Daylight FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<Daylight>(jsonString);
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            var daylight = another as Daylight;
            // A null argument or one of another type gives false instead of throwing.
            return daylight != null && ToleranceEquals(daylight);
        }

        /// <summary>
        /// Method calculates the Results of Daylight analysis of given <paramref name="points"/>. Method analyzes
        /// projected into Yard <paramref name="scene"/> 
        /// It is true if the Point passed the Daylight analysis for every Origin checked. 
        /// Method is fast and simple but does not provide any additional information except for Points passing conclusion.
        /// </summary>
        /// <param name="points">Points to analyze</param>
        /// <param name="scene">Scene to analyze</param>
        /// <returns>Results of Daylight analysis of given <paramref name="points"/> in the same order</returns>
        public List<bool> RapidAnalyze(List<Point> points, Scene scene)
        {
            // An empty list throws rather than returning an empty result.
            if(points.Count == 0)
                throw new ArgumentException("Cannot start Rapid Analysis of Daylight if there is 0 input sources");

            var results = new List<bool>();

            // Results keep the input order, one flag per point.
            foreach(var point in points)
                results.Add(CreateRaysForPointsAndCheck(point, scene));

            return results;
        }

        /// <summary>
        /// Method calculates the Results of Daylight analysis of given <paramref name="points"/>. Method analyzes
        /// projected into Yard <paramref name="scene"/>. It is true if the Point passed the Daylight analysis for every 
        /// Origin checked. Method adds merely additional information about Ray Results for the scene that
        /// can be used for visualization.
        /// </summary>
        /// <param name="points">Points to analyze</param>
        /// <param name="scene">Scene to analyze</param>
        /// <param name="result">Additional information about Ray Results for the Scene</param>
        /// <returns>Results of Daylight analysis of given <paramref name="points"/> in the same order</returns>
        public List<bool> AnalyzeWithRayResults(List<Point> points, Scene scene, out List<RayResult> result)
        {
            if(points.Count == 0)
                throw new ArgumentException("Cannot start Analysis with Ray Results of Daylight if there is 0 input sources");

            var results = new List<bool>();
            result = new List<RayResult>();

            foreach(var point in points)
            {
                // The per-point ray results are appended in point order, so the output list groups
                // rays by point.
                results.Add(CreateRayResultsForPointsAndCheck(point, scene, out var pointRayResults));
                result.AddRange(pointRayResults);
            }

            return results;
        }

        /// <summary>
        /// Method calculates the Results of Daylight analysis of given <paramref name="points"/>. 
        /// Method is slower than rapid analysis but requires less resources and provides information about estimated
        /// time span of Daylight at each point checked. Method contains Results visualization. Method analyzes projected 
        /// into YARD Scene. 
        /// It is true if the Point passed the Daylight analysis for every Origin checked.
        /// </summary>
        /// <param name="points">Points to analyze</param>
        /// <param name="scene">Scene to analyze</param>
        /// <param name="lineLengthForRays">How long should be Rays that don't hit anything</param>
        /// <param name="showRaysInElementScene">Do Rays should be visualized in Element Scene</param>
        /// <param name="sunPath">Custom Sun Path - used to colorize time intervals on Element Scene</param>
        /// <returns>Daylight Results with Lines and Point results</returns>
        public DaylightResults HandAnalyze(List<Point> points, Scene scene, double lineLengthForRays,
            bool showRaysInElementScene, SunPath sunPath)
        {
            if(points.Count == 0)
                throw new ArgumentException("Cannot start Hand Analysis of Daylight if there is 0 input sources");

            var linesHit = new List<Line>();
            var linesMiss = new List<Line>();
            var results = new List<bool>();
            var times = new List<TimeSpan>();

            foreach(var point in points)
            {
                var rays = this.CreateRaysToSun(point);
                var howManyMisses = 0;

                foreach(var ray in rays)
                {
                    if(!scene.DoesRayHit(ray))
                    {
                        howManyMisses++;
                        linesMiss.Add(ray.ToLine(lineLengthForRays));
                    }
                    else
                        linesHit.Add(ray.ToLine(lineLengthForRays));
                }

                // Estimated daylight is one step per unobstructed ray. Example: a 600 000 ms step
                // with 4 misses gives 2 400 000 ms.
                times.Add(new TimeSpan(0, 0, 0, 0, this.SunPath.Step.Milliseconds * howManyMisses));
                // The comparison includes equality, so meeting the required ray count exactly
                // still passes.
                results.Add(howManyMisses >= this.RequiredNumberOfRaysToPass);
            }

            return new DaylightResults(linesHit, linesMiss, results, points, times, this.TimeSpanRequiredToPass,
                showRaysInElementScene, sunPath);
        }

        /// <summary>
        /// Method returns Vectors to sun that are incident with heaven
        /// </summary>
        /// <returns>Vectors to sun that are incident with heaven</returns>
        private List<Vector> GetVectorsToSun(out List<string> identifiers)
        {
            var vectors = new List<Vector>();
            identifiers = new List<string>();

            for(int i = 0; i < SunPath.PositionsInSky.Count; i++)
            {
                var position = SunPath.PositionsInSky[i];
                // A vector with Z equal to 0, on the horizon, is kept; only sun positions below
                // the horizon are dropped.
                if(position.GetDirectionVectorForModel().Z >= 0)
                {
                    vectors.Add(position.GetDirectionVectorForModel());
                    // The invariant culture keeps identifiers identical whatever the machine's
                    // locale is.
                    identifiers.Add(SunPath.DateTimeSteps[i].ToString(CultureInfo.InvariantCulture));
                }
            }

            return vectors;
        }

        /// <summary>
        /// Method calculates how many Rays without hits are necessary to decide that Point is a pass
        /// </summary>
        /// <returns>How many Rays without hits are necessary to decide that Point is a pass</returns>
        private long CalculateRequiredNumberOfRaysToPass()
        {
            // Rounds up so a partial step still needs a whole extra ray. Example: required 90 000
            // ms with a 60 000 ms step gives 1.5, which becomes 2 rays.
            return (long)Math.Ceiling((double)this.TimeSpanRequiredToPass.Milliseconds / (double)this.SunPath.Step.Milliseconds);
        }

        private bool CreateRaysForPointsAndCheck(Point point, Scene scene)
        {
            var rays = this.CreateRaysToSun(point);

            var misses = scene.HowManyRaysMiss(rays);

            // Matches the threshold rule in HandAnalyze: the point fails only when misses fall
            // short of the required count.
            if(misses < this.RequiredNumberOfRaysToPass)
                return false;

            return true;
        }

        private bool CreateRayResultsForPointsAndCheck(Point point, Scene scene, out List<RayResult> result)
        {
            var rays = this.CreateRayResultsToSun(point);

            var misses = scene.HowManyRaysMiss(rays, out result);

            if(misses < this.RequiredNumberOfRaysToPass)
                return false;

            return true;
        }

        /// <summary>
        /// Method creates Rays for Daylight analysis from input sources (Points). The Rays always start from <paramref name="point"/> and have
        /// specific Vectors that are incident to the Sky.
        /// </summary>
        /// <param name="point">Source Point</param>
        /// <returns>Rays to check in Daylight analysis</returns>
        private List<Ray> CreateRaysToSun(Point point)
        {
            var rays = new List<Ray>();

            foreach(var vectorToSun in VectorsToSun)
                rays.Add(new Ray(point, vectorToSun));

            return rays;
        }

        private List<RayResult> CreateRayResultsToSun(Point point)
        {
            var rays = new List<RayResult>();

            for(int i = 0; i < VectorsToSun.Count; i++)
            {
                var vectorToSun = VectorsToSun[i];
                var vectorsIdentifier = VectorIdentifiers[i];
                var ray = new Ray(point, vectorToSun);
                // Rays start as Ready; the scene sets their state when it counts misses.
                rays.Add(new RayResult(ray, NextDesignerGeometry.Enums.RayResultState.Ready, vectorsIdentifier));
            }

            return rays;
        }

        private bool ToleranceEquals(Daylight another)
        {
            // Compares milliseconds only; the sun paths are then compared within tolerance.
            if(another.TimeSpanRequiredToPass.Milliseconds != TimeSpanRequiredToPass.Milliseconds)
                return false;

            if(!another.SunPath.ToleranceEquals(SunPath))
                return false;

            return true;
        }

        #endregion
    }
}
