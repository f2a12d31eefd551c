/*
 * Computes the sun's path seen by an observer: it splits a time interval into steps and works out
 * a sky position for each step, correcting for true north. The constructor checks the inputs and
 * then fills the two derived lists, DateTimeSteps and PositionsInSky, which stay index-aligned.
 * Every output reads from those lists: a Markdown-style report, a polyline, and a scene element
 * carrying merged property dictionaries. JSON stores only the inputs and rebuilds the lists
 * through the constructor, and tolerance equality looks only at those inputs.
 */
using NextDesignerElements.Settings;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using NextDesignerMathematics.Converters;
using NextDesignerImportExport;
using Newtonsoft.Json;
using Point = NextDesignerGeometry.Geometry.Point;

namespace NextDesignerElements
{
    public class SunPath : IElementSceneConvertable, IComparableWithinTolerance, IJsonConvertable, IClone<SunPath>
    {
        #region PROPERTIES

        public LocationOnEarth ObserverLocationOnEarth { get; }

        private TimeInterval _timeInterval;
        public TimeInterval TimeInterval
        {
            get
            {
                return _timeInterval;
            }
            private set
            {
                // Both bounds are inclusive: an interval from 2001 to 2099 passes, while one
                // starting in 2000 or ending in 2100 throws.
                if (value.Start.Year < 2001 || value.End.Year > 2099)
                {
                    throw new ArgumentException("Time Interval should be in between years 2001 and 2099");
                }

                _timeInterval = value;
            }
        }

        private TimeSpan _step;
        public TimeSpan Step
        {
            get
            {
                return _step;
            }
            private set
            {
                if (value.Milliseconds <= 0)
                {
                    throw new ArgumentException("Step should be > 0 for Sun Path");
                }

                // The step may equal the whole interval span but not exceed it. This check reads
                // TimeInterval, which is why the constructor must set the interval before the
                // step.
                if (value > TimeInterval.GetTimeSpan())
                {
                    throw new ArgumentException("Step should be larger than Time Interval for Sun Path");
                }

                _step = value;
            }
        }

        public TrueNorth TrueNorth { get; }
        #endregion

        #region DERIVED_PROPERTIES

        /// <summary>
        /// Excluded from JSON because the constructor recomputes it from the interval and step.
        /// </summary>
        [JsonIgnore]
        public List<DateTime> DateTimeSteps { get; }

        [JsonIgnore]
        public List<PositionInSky> PositionsInSky { get; }
        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Order matters here. TimeInterval has to be set before Step, because the Step setter
        /// reads it. DateTimeSteps has to be filled before PositionsInSky, because
        /// GetPositionsInSky iterates it. The interval is cloned so outside changes cannot affect
        /// this path.
        /// </summary>
        [JsonConstructor]
        public SunPath(LocationOnEarth observerLocationOnEarth, TimeInterval timeInterval, TimeSpan step, TrueNorth trueNorth)
        {
            ObserverLocationOnEarth = observerLocationOnEarth;
            TimeInterval = timeInterval.Clone();
            Step = step;

            TrueNorth = trueNorth;

            DateTimeSteps = TimeInterval.DivideByTimeSpan(Step);
            PositionsInSky = GetPositionsInSky();
        }
        #endregion

        #region METHODS

        public SunPath Clone()
        {
            // Rebuilds through the constructor with cloned inputs, so the copy recomputes its own
            // steps and positions.
            return new SunPath(ObserverLocationOnEarth.Clone(), TimeInterval.Clone(), Step.Clone(), TrueNorth.Clone());
        }

        public override string ToString()
        {
            var settingsReport = CreateSettingsReport();
            var resultsReport = CreateResultsReport();

            // The settings block and the results block are separated by a blank line.
            return settingsReport?.ToString() + "\n\n" + resultsReport?.ToString();
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static SunPath FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<SunPath>(jsonString);
        }

        /// <summary>
        /// Merges the observer, true-north and time-interval property dictionaries with
        /// TextTools.Merge and attaches them to one yellow element whose geometry is the path drawn
        /// at radius 100.0.
        /// </summary>
        public ElementScene ToElementScene()
        {
            var observerLocationDictionary = ObserverLocationOnEarth.ToProperties();
            var trueNorthDictionary = TrueNorth.ToProperties();
            var timeIntervalDictionary = TimeInterval.ToProperties();

            var properties = TextTools.Merge(new List<Dictionary<string, string>> {observerLocationDictionary, 
                                                                                   trueNorthDictionary, 
                                                                                   timeIntervalDictionary});

            var listOfElements = new List<Element>
            {
                new Element(ToPolyline(100.0), Color.Yellow, properties)
            };

            return new ElementScene(listOfElements);
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            // Anything other than a SunPath, including null, fails the pattern match and gives
            // false.
            if (another is SunPath anotherSunPath)
            {
                return ToleranceEquals(anotherSunPath);
            }

            return false;
        }

        /// <summary>
        /// Yields one point per sky position, in time order, each placed by
        /// GetLocationPointForModel at the given radius.
        /// </summary>
        public Polyline ToPolyline(double radius)
        {
            var points = new List<Point>();

            foreach (var positionInSky in PositionsInSky)
            {
                var point = positionInSky.GetLocationPointForModel(radius);

                points.Add(point);
            }

            return new Polyline(points);
        }
        #endregion

        #region HELPERS

        /// <summary>
        /// Produces exactly one PositionInSky per entry of DateTimeSteps, in the same order, which
        /// keeps index i aligned across both lists.
        /// </summary>
        private List<PositionInSky> GetPositionsInSky()
        {
            var list = new List<PositionInSky>();

            foreach (var dateTimeStep in DateTimeSteps)
            {
                list.Add(PositionInSky.GetForSun(ObserverLocationOnEarth, dateTimeStep, TrueNorth));
            }

            return list;
        }

        private StringBuilder CreateSettingsReport()
        {
            var sb = new StringBuilder();
            sb.Append("### Sun Path Settings");
            sb.Append("\n\n");
            sb.Append("- Observer location on Earth: " + ObserverLocationOnEarth?.ToString());
            sb.Append("\n");
            sb.Append("- Time interval: " + TimeInterval?.ToString());
            sb.Append("\n");
            sb.Append("- Step: " + Step.ToString());
            sb.Append("\n");
            sb.Append("- True North Angle: " + TrueNorth?.ToString());

            return sb;
        }

        /// <summary>
        /// Builds a Markdown table with one row per step. Row i pairs DateTimeSteps[i] with
        /// PositionsInSky[i] and formats its angles through ToDegrees and ToStringReport.
        /// </summary>
        private StringBuilder CreateResultsReport()
        {
            var sb = new StringBuilder();
            sb.Append("### Sun Path Results");
            sb.Append("\n\n");
            sb.Append("- Number of steps: " + PositionsInSky.Count.ToString());
            sb.Append("\n");
            sb.Append("- Result table:");
            sb.Append("\n\n");
            sb.Append("| Step Id | Date Time | True Altitude [deg] | True Azimuth [deg] | Model Altitude [deg] | Model Azimuth [deg] |");
            sb.Append("\n");
            sb.Append("| ------- | --------- | ------------------- | ------------------ | -------------------- | ------------------- |");
            sb.Append("\n");


            for (var i = 0; i < PositionsInSky.Count; i++)
            {
                sb.Append("| " + i.ToString() + 
                          " | " + DateTimeSteps[i].ToString() + 
                          " | " + PositionsInSky[i].TrueAltitude.ToDegrees().ToStringReport() +
                          " | " + PositionsInSky[i].TrueAzimuth.ToDegrees().ToStringReport() + 
                          " | " + PositionsInSky[i].ModelAltitude.ToDegrees().ToStringReport() + 
                          " | " + PositionsInSky[i].ModelAzimuth.ToDegrees().ToStringReport() + " |");
                sb.Append("\n");
            }


            return sb;
        }

        /// <summary>
        /// Compares only the constructor inputs. The derived lists are not compared, since both are
        /// computed from these inputs.
        /// </summary>
        private bool ToleranceEquals(SunPath another)
        {
            if (!ObserverLocationOnEarth.NumericalToleranceEquals(another.ObserverLocationOnEarth))
            {
                return false;
            }

            if (!TimeInterval.ToleranceEquals(another.TimeInterval))
            {
                return false;
            }

            if (Step.Milliseconds != another.Step.Milliseconds)
            {
                return false;
            }

            if (!TrueNorth.NumericalToleranceEquals(another.TrueNorth))
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
