/*
 * Scores one candidate straight rail line across a parcel for a genetic optimizer. Two genes
 * choose a boundary segment and a relative offset. Evaluate builds a local frame on that segment
 * and places a long line at that offset across the boundary's bounding box. It trims the line to
 * the parcel interior, splits it away from boundary intersections and estimates a building outline
 * along each piece. The objective combines the negated outline area with a penalty for how
 * unevenly perpendicular rays from the pieces reach the boundary, and the pieces become
 * SolvedRails.
 */
using NextDesignerElements;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Geometry.Intersection;
using CallaNex.Config.Settings;
using CallaNex.Extensions;
using CallaNex.Optimization.Elements;
using CallaNex.Optimization.Enums;
using CallaNex.Solvers;
using NextDesignerMathematics.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Optimization.Microoptimization
{
    public class FitLineOptimizationChromosome : ChromosomeBase
    {
        #region NotMapped

        private Parcel parcel;
        private bool debugMode = false;

        private List<BuildingRail> rails = new List<BuildingRail>();
        private List<Polyline> railPolylines = new List<Polyline>();
        /// <summary>
        /// Holds the rail pieces produced by the latest Evaluate call.
        /// </summary>
        private List<BuildingRail> solvedRails = new List<BuildingRail>();

        #endregion

        #region Mapped

        private bool DebugMode
        {
            get { return this.debugMode; }
            set { this.debugMode = value; }
        }

        public Parcel Parcel
        {
            get { return this.parcel; }
            private set { this.parcel = value; }
        }

        public NextDesignerAnalysis.Daylight.DaylightCustom DaylightRequirements { get; set; }

        public BuildingSettings BuildingSettings { get; set; }

        private List<BuildingRail> Rails
        {
            get { return this.rails; }
            set { this.rails = value; }
        }

        List<Polyline> RailPolylines
        {
            get { return this.railPolylines; }
            set { this.railPolylines = value; }
        }

        public List<BuildingRail> SolvedRails
        {
            get { return this.solvedRails; }
            set { this.solvedRails = value; }
        }

        #endregion

        /// <summary>
        /// Rays, NearestDistances and ApproximateOutlines are filled by Evaluate only when
        /// DebugMode is on.
        /// </summary>
        public List<Line> Rays { get; set; } = new List<Line>();
        public List<double> NearestDistances { get; set; } = new List<double>();

        public List<Polyline> ApproximateOutlines { get; set; } = new List<Polyline>();

        /// <summary>
        /// Distance limit between ray sample points along each rail piece; it also scales the
        /// uneven-distance penalty in Evaluate.
        /// </summary>
        public double SampleSpacing { get; set; } = 3.00;

        public override bool IsEvaluated { get; set; }
        public override bool IsValidSolution { get; set; }

        public FitLineOptimizationChromosome(Parcel parentParcel, int initializationSeed, NextDesignerAnalysis.Daylight.DaylightCustom daylightRequirements, BuildingSettings buildingSettings, bool debugMode = false) : base(initializationSeed)
        {
            // The chromosome works on its own cloned parcel, daylight requirements and building
            // settings rather than the caller's instances.
            this.Parcel = parentParcel.Clone(false);
            this.DaylightRequirements = daylightRequirements.GetCloned();
            this.BuildingSettings = buildingSettings.CloneBuildingSettings();
            this.DebugMode = debugMode;
        }

        public override ChromosomeBase Clone(bool cloneSolution = true)
        {
            // The base copy is always requested with true; when cloneSolution is false, the result
            // lists are replaced with empty ones further down.
            FitLineOptimizationChromosome clone = (FitLineOptimizationChromosome)base.Clone(true);
            clone.Parcel = this.Parcel.Clone(false);

            clone.Rails = this.Rails.Select(rail => rail.Clone(false)).ToList();

            if (cloneSolution)
            {
                clone.NearestDistances = new List<double>(this.NearestDistances);
                clone.Rays = this.Rays.Select(r => r.Clone()).ToList();
                clone.ApproximateOutlines = this.ApproximateOutlines.Select(a => a.Clone()).ToList();
                clone.SolvedRails = this.SolvedRails.Select(r => r.Clone(false)).ToList();

                return clone;
            }

            clone.NearestDistances = new List<double>();
            clone.Rays = new List<Line>();
            clone.ApproximateOutlines = new List<Polyline>();
            clone.SolvedRails = new List<BuildingRail>();

            return clone;
        }

        public override void Evaluate()
        {
            this.IsEvaluated = true;

            // IsValidSolution stays false until the objective has been written, so an exception
            // partway through leaves the chromosome marked invalid.
            this.IsValidSolution = false;

            double boundarySegmentIndex = GeneByName("Boundary segment index").RealValue;
            double boundingBoxCoordinate = GeneByName("Bounding box coordinate").RealValue;

            // The discrete gene value is truncated to an integer segment index by the cast.
            Line selectedSegment = this.Parcel.Boundary.GetSegment((int)boundarySegmentIndex);

            Vector xDirection = selectedSegment.Vector.GetUnitized();
            // The y axis is the segment direction rotated a quarter turn about Z, so the local
            // frame's y runs across the chosen segment.
            Vector yDirection = xDirection.GetRotated(Vector.CreateZUnit(), Math.PI / 2.0);

            Plane localPlane = new Plane(selectedSegment.StartPoint, xDirection, yDirection);

            // The bounding box is taken in the local frame, so its Y interval spans the parcel's
            // extent measured away from the chosen segment.
            Interval3D transformedBoundsBox = this.Parcel.Boundary.GetTransformedFrom(localPlane).ToInterval3D();

            // The continuous gene maps onto that Y interval; for example, an interval from 0 to 40
            // with coordinate 0.25 would put the test line at y = 10.
            double testLineY = transformedBoundsBox.IntervalY.InterpolateLinearlyForParameter(boundingBoxCoordinate);
            // Extending 100 units past both X ends makes the test line cross the whole boundary
            // before it is trimmed.
            Point testLineStart = new Point(transformedBoundsBox.IntervalX.Start - 100, testLineY);
            Point testLineEnd = new Point(transformedBoundsBox.IntervalX.End + 100, testLineY);

            // The test line is mapped back to world coordinates, trimmed to the parcel inside, and
            // each inside piece becomes a two-point polyline.
            List<Polyline> trimmedRailPolylines = Solvers.Prototypes.TrimToInside(new Line(testLineStart, testLineEnd).GetTransformedTo(localPlane), this.Parcel.Boundary, true).Select(x => new Polyline(new List<Point> { x.StartPoint, x.EndPoint })).ToList();
            trimmedRailPolylines = trimmedRailPolylines.SelectMany(x => Solvers.Prototypes.RemoveIntersectionsWithBoundary(x, this.Parcel.Boundary, 15, out _)).ToList();

            List<Polyline> outlines = trimmedRailPolylines.Select(x => Solvers.Prototypes.CreateDummyBuildingOutline(x, this.BuildingSettings, this.DaylightRequirements, out _, out _)).ToList();

            double roughAreaSum = outlines.Sum(x => x.CalculateArea());

            List<Line> testRays = trimmedRailPolylines.Select(x => new Line(x.Points[0], x.Points[1])).ToList().SelectMany(x => this.CreatePerpendicularTestRays(x, this.SampleSpacing)).ToList();

            List<double> nearestDistances = GetRaysFirstIntersectionWithBoundaryDistance(testRays, this.Parcel.Boundary);

            // The default margin of 100 applies when no ray hits the boundary, which includes the
            // case of no rail pieces at all.
            double errorMargin = 100;
            double errorMarginCoefficient = 0.15;

            if (nearestDistances.Count > 0)
            {
                double average = nearestDistances.Average();

                // The deviation is a sum of absolute differences, not a mean: distances 4, 6 and 8
                // average 6, give deviation 4, and with spacing 3 yield a margin of 4 × 3 × 0.15 =
                // 1.8.
                double deviation = nearestDistances.Select(d => Math.Abs(d - average)).Sum();

                errorMargin = (deviation * this.SampleSpacing) * errorMarginCoefficient;
            }

            this.SolvedRails = trimmedRailPolylines.Select(x => new BuildingRail(x, this.Parcel)).ToList();

            // A larger outline area lowers the value, while uneven distances to the boundary raise
            // it.
            this.Objectives[0].Value = -1 * roughAreaSum + errorMargin;

            this.IsValidSolution = true;

            if (this.DebugMode)
            {
                this.Rays = testRays;
                this.NearestDistances = nearestDistances;
                this.ApproximateOutlines = outlines;
            }
        }

        /// <summary>
        /// Places sample points along the axis no more than spacing apart and shoots two opposite
        /// rays of length 1000 from each; with length 10 and spacing 3, stepCount is 5, so the axis
        /// is divided into 4 steps of 2.5.
        /// </summary>
        private List<Line> CreatePerpendicularTestRays(Line axis, double spacing)
        {
            double rayLength = 1000;

            int stepCount = (int)Math.Ceiling(axis.GetLength() / spacing) + 1;
            List<Point> points = axis.DivideByStepCount(stepCount - 1);

            Vector rayVector = axis.Vector.GetUnitized().GetRotated(Vector.CreateZUnit(), Math.PI / 2.0) * rayLength;
            Vector oppositeRayVector = rayVector.GetReversed();

            List<Line> rays = new List<Line>();

            for (int i = 0; i < points.Count; i++)
            {
                rays.Add(new Line(points[i], rayVector));
                rays.Add(new Line(points[i], oppositeRayVector));
            }

            return rays;
        }

        /// <summary>
        /// Returns each hitting ray's distance to its nearest non-overlap boundary crossing; rays
        /// that miss add nothing, so the result can be shorter than the ray list.
        /// </summary>
        private List<double> GetRaysFirstIntersectionWithBoundaryDistance(List<Line> rays, Polyline boundary)
        {
            List<double> shortestDistances = new List<double>();

            if (rays == null || rays.Count < 1) return shortestDistances;

            // One length scales every ray parameter, which relies on all rays having equal length
            // as CreatePerpendicularTestRays builds them.
            double rayLength = rays[0].GetLength();

            foreach (Line ray in rays)
            {
                if (TryIntersect.PolylineLine(boundary, ray, out List<CurveIntersectionRecord> intersections))
                {
                    // Starting at 1.0 means the full ray length is recorded when every
                    // intersection found is an overlap.
                    double shortestDist = 1.0;

                    foreach (var intersection in intersections)
                    {
                        if (!intersection.IsOverlap && intersection.ParameterB < shortestDist)
                        {
                            shortestDist = intersection.ParameterB;
                        }
                    }

                    shortestDistances.Add(shortestDist);
                }
            }

            return shortestDistances.Select(t => t * rayLength).ToList();
        }

        /// <summary>
        /// The segment gene is discrete over the valid segment indices, and the offset gene is
        /// continuous over 0 to 1; both take values from a generator seeded with
        /// InitializationSeed.
        /// </summary>
        protected override Gene[] CreateGenes()
        {
            int segmentsCount = this.Parcel.Boundary.GetSegmentsCount();
            Gene[] genes = new Gene[2];

            OptimizationUtility rng = new OptimizationUtility(this.InitializationSeed);

            genes[0] = new Gene("Boundary segment index", 0.0, segmentsCount - 1, GeneType.Discrete, rng.NextRandomInteger());
            genes[1] = new Gene("Bounding box coordinate", 0.0, 1.0, GeneType.Continuous, rng.NextRandomInteger());

            return genes;
        }

        protected override Objective[] CreateObjectives()
        {
            List<Objective> objectives = new List<Objective>();

            // Evaluate writes the single score into this objective at index 0.
            objectives.Add(new Objective("-1 * Area", 0));

            return objectives.ToArray();
        }

        /// <summary>
        /// Two-dimensional cross product of q − p and testPt − p: positive left of the direction
        /// p→q, negative right, zero on the line; for p = (0,0), q = (1,0) and testPt = (0,1), it
        /// gives 1.
        /// </summary>
        private static double LineSideOnXY(Point q, Point p, Point testPt)
        {
            return (q.X - p.X) * (testPt.Y - p.Y) - (q.Y - p.Y) * (testPt.X - p.X);
        }
    }
}
