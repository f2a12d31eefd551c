/*
 * Holds the outcome of one Daylight hand analysis: per-point pass flags, estimated daylight time
 * spans, and the rays as lines split into hits and misses. Points, PointResults and
 * TimeSpansOfDaylightForEachPoint are parallel lists indexed by point, and ToString and
 * ToElementScene both read them by that shared index. The pass ratio is fixed at construction. The
 * element scene combines coloured points, optional ray lines and the SunPath's own visualisation.
 */
using NextDesignerElements;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Converters;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Point = NextDesignerGeometry.Geometry.Point;
using TimeSpan = NextDesignerElements.TimeSpan;

namespace NextDesignerAnalysis.Daylight
{
    public class DaylightResults : IElementSceneConvertable
    {
        #region Properties

        public SunPath SunPath { get; }

        public List<Line> LinesThatRepresentHits { get; }

        public List<Line> LinesThatRepresentMiss { get; }

        /// <summary>
        /// PointResults[i] is the pass flag for Points[i], whose estimated daylight is
        /// TimeSpansOfDaylightForEachPoint[i].
        /// </summary>
        public List<bool> PointResults { get; }

        public List<Point> Points { get; }

        public List<TimeSpan> TimeSpansOfDaylightForEachPoint { get; }

        public TimeSpan RequiredTimeSpanToPass { get; }

        /// <summary>
        /// Fraction of points that passed, from 0 to 1; for example, 3 passing points out of 4
        /// gives 0.75.
        /// </summary>
        public double PointsPassRatio { get; }

        public bool ShowRays { get; }

        #endregion

        #region Constructor

        public DaylightResults(List<Line> linesThatRepresentHits, List<Line> linesThatRepresentMiss,
            List<bool> pointResults, List<Point> points, List<TimeSpan> timeSpansOfDaylightForEachPoint,
            TimeSpan requiredTimeSpanToPass, bool showRays, SunPath sunPath)
        {
            LinesThatRepresentHits = linesThatRepresentHits;
            LinesThatRepresentMiss = linesThatRepresentMiss;
            PointResults = pointResults;
            Points = points;
            TimeSpansOfDaylightForEachPoint = timeSpansOfDaylightForEachPoint;
            RequiredTimeSpanToPass = requiredTimeSpanToPass;

            // Computed after PointResults is assigned because CalculatePointsPassRatio reads it;
            // later changes to that list are not reflected in the stored ratio.
            PointsPassRatio = CalculatePointsPassRatio();
            ShowRays = showRays;
            SunPath = sunPath;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Method returns Daylight Result's description in string format
        /// </summary>
        /// <returns>Daylight Result's description in string format</returns>
        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.Append("### Daylight Results");
            builder.Append("\n\n");

            builder.Append("- Number of Points checked: " + PointResults.Count.ToString());
            builder.Append("\n");

            builder.Append("- Result table:");
            builder.Append("\n\n");

            builder.Append("| Point Id | Time Span Of Daylight [deg] | Time Span Required To Pass [deg] | Result |");
            builder.Append("\n");

            builder.Append("| -------- | --------------------------- | -------------------------------- | ------ |");
            builder.Append("\n");

            // Rows follow the count of TimeSpansOfDaylightForEachPoint and use the loop index as
            // the point id, the same id that ToElementScene attaches to each point.
            for (int i = 0; i < TimeSpansOfDaylightForEachPoint.Count; i++)
            {
                builder.Append("| " +
                    i.ToString() + " | " +
                    TimeSpansOfDaylightForEachPoint[i].ToString() + " | " +
                    RequiredTimeSpanToPass.ToString() + " | " +
                    PointResults[i].ToString() + " |");
                builder.Append("\n");
            }

            builder.Append("\n");
            // Shown both as a fraction and as a percentage, so a ratio of 0.75 is reported
            // alongside 75.
            builder.Append("- Point Pass Ratio: " +
                PointsPassRatio.ToStringReport() + " = " +
                (PointsPassRatio * 100).ToStringReport() + "%");

            return builder.ToString();
        }

        /// <summary>
        /// Method outputs Daylight Result Visualization to ElementScene containing Points and Lines for Analysis Results visualization.
        /// </summary>
        /// <returns>ElementScene with Points and Lines (optionally) and with Sun Path's Visualization</returns>
        public ElementScene ToElementScene()
        {
            var elements = new List<Element>();

            for (int i = 0; i < PointResults.Count; i++)
            {
                // Passing points are green and failing ones red; the ray lines below use the same
                // scheme, red for hits and green for misses.
                var color = PointResults[i] ? Color.Green : Color.Red;

                elements.Add(new Element(Points[i], color, new Dictionary<string, string>
                {
                    {"Point Id", i.ToString()},
                    {"Daylight Time", TimeSpansOfDaylightForEachPoint[i].ToString()},
                    {"Required Daylight Time", RequiredTimeSpanToPass.ToString()},
                    {"Result", PointResults[i].ToString()},
                }));
            }

            // Ray lines are added only when ShowRays is set; the SunPath scene is merged in either
            // case.
            if (ShowRays)
            {
                foreach (var line in LinesThatRepresentHits)
                {
                    elements.Add(new Element(line, Color.Red));
                }

                foreach (var line in LinesThatRepresentMiss)
                {
                    elements.Add(new Element(line, Color.Green));
                }
            }

            var elementSceneResults = new ElementScene(elements);
            var elementSceneSunPath = SunPath.ToElementScene();

            var elementScene = ElementScene.Merge(new List<ElementScene> { elementSceneResults, elementSceneSunPath });

            return elementScene;
        }

        private double CalculatePointsPassRatio()
        {
            // An empty PointResults gives 0.0 / 0, which is NaN rather than an exception.
            return (double)PointResults.Count(c => c) / PointResults.Count;
        }

        #endregion
    }
}
