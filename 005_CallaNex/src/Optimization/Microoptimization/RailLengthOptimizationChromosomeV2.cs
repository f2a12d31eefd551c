/*
 * Encodes and scores one candidate trim of a parcel's building rails for a gene-based optimizer
 * built on ChromosomeBase. CreateGenes copies each rail shape into RailPolylines and gives it two
 * continuous genes, one per end, whose sign picks extension or shortening. Evaluate applies the
 * genes, joins and simplifies the trimmed rails, builds a closed approximate outline per joined
 * polyline and maps each back to the nearest input rail. The single objective is the negated sum
 * of outline areas plus ray-sampled clearance terms and overlap deductions. BuildingSettings is
 * read while genes are created, so it must be set before then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallaNex.Config;
using CallaNex.Config.Settings;
using CallaNex.Optimization.Elements;
using CallaNex.Optimization.Enums;
using CallaNex.Solvers;
using NextDesignerAnalysis.Daylight;
using NextDesignerElements;
using NextDesignerGeometry.Geometry;

namespace CallaNex.Optimization.Microoptimization
{
    public class RailLengthOptimizationChromosomeV2 : ChromosomeBase
    {
        private bool DebugMode { get; set; }

        public Parcel Parcel { get; private set; }

        public DaylightCustom DaylightRequirements { get; set; }

        public BuildingSettings BuildingSettings { get; set; }

        private double SampleMargin { get; set; } = 0.25;

        /// <summary>
        /// Private copies of the parcel rails; Evaluate uses them only to find the nearest input
        /// rail and its ParentGuid for each solved polyline.
        /// </summary>
        private List<BuildingRail> Rails { get; set; } = new List<BuildingRail>();

        /// <summary>
        /// Filled by CreateGenes with one shape clone per rail; gene pair i * 2 and i * 2 + 1
        /// applies to entry i, so Evaluate needs genes to exist first.
        /// </summary>
        private List<Polyline> RailPolylines { get; set; } = new List<Polyline>();


        /// <summary>
        /// Rebuilt by each Evaluate, one per polyline that produced a closed outline, each with a
        /// fresh Guid.
        /// </summary>
        public List<BuildingRail> SolvedRails { get; set; } = new List<BuildingRail>();

        public List<Line> Rays { get; set; } = new List<Line>();

        public List<Point> Samples { get; set; } = new List<Point>();

        public List<Polyline> ApproximateOutlines { get; set; } = new List<Polyline>();

        /// <summary>
        /// Length of every test ray; it also fixes samples per ray in Evaluate: ceil(11.25 / 2) + 1
        /// = 7.
        /// </summary>
        public double SampleLength { get; set; } = 11.25;

        public double SampleSpacing { get; set; } = 3.0;

        public double ApproximateBuildingLength { get; set; } = 32.0;

        public RailLengthOptimizationChromosomeV2(Parcel parentParcel, List<BuildingRail> parcelRails, int initializationSeed, bool debugMode = false) : base(initializationSeed)
        {
            this.Parcel = parentParcel;
            this.Rails = parcelRails.Select(rail => rail.Clone(false)).ToList();
            this.DebugMode = debugMode;
        }

        public override bool IsEvaluated { get; set; } = false;

        public override bool IsValidSolution { get; set; } = false;

        public override ChromosomeBase Clone(bool cloneSolution = true)
        {
            // The base clone is always taken with its solution; Parcel and Rails are then replaced
            // by clones, and only the result lists depend on cloneSolution.
            var clone = (RailLengthOptimizationChromosomeV2)base.Clone(true);
            clone.Parcel = this.Parcel.Clone(false);
            clone.Rails = this.Rails.Select(rail => rail.Clone(false)).ToList();
            if (cloneSolution)
            {
                // Samples is a new list of the same Point entries, while rays, outlines and solved
                // rails are cloned item by item.
                clone.Samples = new System.Collections.Generic.List<NextDesignerGeometry.Geometry.Point>(this.Samples);
                clone.Rays = this.Rays.Select(r => r.Clone()).ToList();
                clone.ApproximateOutlines = this.ApproximateOutlines.Select(a => a.Clone()).ToList();
                clone.SolvedRails = this.SolvedRails.Select(r => r.Clone(false)).ToList();
            }
            else
            {
                clone.Samples = new System.Collections.Generic.List<NextDesignerGeometry.Geometry.Point>();
                clone.Rays = new System.Collections.Generic.List<NextDesignerGeometry.Geometry.Line>();
                clone.ApproximateOutlines = new System.Collections.Generic.List<NextDesignerGeometry.Geometry.Polyline>();
                clone.SolvedRails = new List<BuildingRail>();
            }
            return clone;
        }

        public override void Evaluate()
        {
            // The objective is seeded with 100000; that value stays if no outline survives and the
            // method returns early.
            SolvedRails = new List<BuildingRail>();
            IsEvaluated = true;
            IsValidSolution = true;
            Objectives[0].Value = 100000;

            var pls = new List<Polyline>();
            double outsideArea = 0.0, insideArea = 0.0;
            for (int i = 0; i < RailPolylines.Count; i++)
            {
                var rpl = RailPolylines[i].Clone();

                // The gene's sign chooses the operation: 4.0 extends that end by 4.0, -4.0
                // shortens it by 4.0; at most one value of each extend/shorten pair is nonzero.
                double startExtend = this.Genes[i * 2].RealValue > 0.0 ? this.Genes[i * 2].RealValue : 0.0;
                double endExtend = this.Genes[i * 2 + 1].RealValue > 0.0 ? this.Genes[i * 2 + 1].RealValue : 0.0;
                double startShorten = this.Genes[i * 2].RealValue < 0.0 ? -1 * this.Genes[i * 2].RealValue : 0.0;
                double endShorten = this.Genes[i * 2 + 1].RealValue < 0.0 ? -1 * this.Genes[i * 2 + 1].RealValue : 0.0;

                // A rail whose trim throws is dropped from this evaluation; later rails still read
                // their own gene pair by index i.
                try
                {
                    rpl = rpl.GetExtended(startExtend, endExtend);
                    rpl = rpl.GetShortened(startShorten, endShorten);
                    pls.Add(rpl);
                }
                catch
                {
                    continue;
                }
            }

            pls = Polyline.JoinPolylines(pls);

            for (int i = 0; i < pls.Count; i++)
                pls[i] = CallaNex.Buildings.Kernel.Extensions.Geometry.GetSimplified(pls[i], 1.0);

            List<Polyline> approximateOutlines = new List<Polyline>();
            List<Line> insideButts = new List<Line>();
            List<Line> outsideButts = new List<Line>();
            List<Polyline> validPolylines = new List<Polyline>();
            // Polylines whose outline throws, is null or is not closed are dropped; the four lists
            // filled here stay index-aligned, which the ray loop relies on when reading butts and
            // outlines by i.
            foreach (var p in pls)
            {
                try
                {
                    var o = Prototypes.CreateDummyBuildingOutline(p, this.BuildingSettings, this.DaylightRequirements, out Line outsideButt, out Line insideButt);
                    if (o == null || !o.IsClosed()) continue;
                    if (!o.IsCounterClockwiseFromTop()) o.Reverse();
                    approximateOutlines.Add(o);
                    insideButts.Add(insideButt);
                    outsideButts.Add(outsideButt);
                    validPolylines.Add(p);
                    outsideArea += o.CalculateArea();
                }
                catch { }
            }
            pls = validPolylines;

            for (int i = 0; i < pls.Count; i++)
            {
                // Each polyline goes to the rail whose shape is closest to the point at half its
                // normalized length; ties keep the lower rail index.
                var pt = pls[i].GetPointAtNormalizedLength(0.5);
                double minDistance = Rails[0].Shape.GetDistanceTo(pt);
                int minIndex = 0;
                for (int j = 1; j < Rails.Count; j++)
                {
                    var d = Rails[j].Shape.GetDistanceTo(pt);
                    if (d < minDistance)
                    {
                        minDistance = d;
                        minIndex = j;
                    }
                }
                SolvedRails.Add(new BuildingRail(pls[i], Guid.NewGuid(), Rails[minIndex].ParentGuid));
            }

            if (SolvedRails.Count < 1)
            {
                IsValidSolution = false;
                return;
            }

            // With defaults, numPtsButt = ceil(11.25 / 2) + 1 = 7 and nsSpacing = 3 * 11.25 / 7 ≈
            // 4.82, the weight each sample point carries.
            int numPtsButt = (int)Math.Ceiling(this.SampleLength / 2.0) + 1;
            var bnd = this.Parcel.Boundary;
            double nsSpacing = this.SampleSpacing * this.SampleLength / numPtsButt;

            var pts = new List<Point>();
            var rays = new List<Line>();

            for (int i = 0; i < pls.Count; i++)
            {
                var outsRays = new List<Line>();
                var insRays = new List<Line>();
                var cornerRays = new List<Line>();

                // Both butts append to the same three lists; insRays fills the outsideRays slot
                // and outsRays the insideRays slot, so insRays[j] and outsRays[j] start beside the
                // same butt point and run in opposite directions.
                CreateTestRaysOnButt(outsideButts[i], SampleSpacing, 5, SampleLength, ref insRays, ref outsRays, ref cornerRays);
                CreateTestRaysOnButt(insideButts[i], SampleSpacing, 5, SampleLength, ref insRays, ref outsRays, ref cornerRays);

                insideArea += approximateOutlines[i].CalculateArea();

                for (int j = 0; j < insRays.Count; j++)
                {
                    bool isValidLine = true;
                    int multiplier = 1;
                    double spacing = 0.0;
                    var insTestPts = insRays[j].DivideByStepCount(numPtsButt - 1);

                    pts.AddRange(insTestPts);
                    var outsTestPts = outsRays[j].DivideByStepCount(numPtsButt - 1);
                    pts.AddRange(outsTestPts);

                    // The ray is walked from its far end back toward the butt; each sample outside
                    // the parcel boundary adds nsSpacing until the first sample inside it stops
                    // the walk, keeping what was already added.
                    for (int k = insTestPts.Count - 1; k >= 0; k--)
                    {
                        bool isInBounds = Prototypes.IsInPolyline(insTestPts[k], bnd);
                        if (!isInBounds)
                        {
                            spacing += nsSpacing;
                        }
                        else
                        {
                            isValidLine = false;
                            break;
                        }
                    }

                    // Only when the whole ray lies outside the parcel is the paired ray checked;
                    // any outside sample there sets the multiplier to -10, turning all accumulated
                    // clearance into a deduction. Example: 7 plus 2 outside samples give 9 * 4.82
                    // * -10 ≈ -434.
                    if (isValidLine)
                    {
                        for (int k = 0; k < outsTestPts.Count; k++)
                        {
                            bool isInBounds = Prototypes.IsInPolyline(outsTestPts[k], bnd);
                            if (!isInBounds)
                            {
                                multiplier = -10;
                                spacing += nsSpacing;
                            }
                        }
                    }

                    insideArea += spacing * multiplier;
                    spacing = 0.0;
                    // Each sample of insTestPts inside any outline, its own included, costs 5 *
                    // nsSpacing; each sample of outsTestPts inside another outline costs 100 *
                    // nsSpacing.
                    for (int k = 0; k < approximateOutlines.Count; k++)
                    {
                        var onOutlinePointsCount = Prototypes.IsInPolyline(insTestPts.ToArray(), approximateOutlines[k]).Count(x => x);
                        spacing -= onOutlinePointsCount * nsSpacing * 5.0;
                        if (k != i)
                        {
                            onOutlinePointsCount = Prototypes.IsInPolyline(outsTestPts.ToArray(), approximateOutlines[k]).Count(x => x);
                            spacing -= onOutlinePointsCount * nsSpacing * 100.0;
                        }
                    }
                    insideArea += spacing;
                }
                // Corner ray samples inside any outline, including the one they start from, cost 5
                // * nsSpacing each.
                for (int j = 0; j < cornerRays.Count; j++)
                {
                    var outsTestPts = cornerRays[j].DivideByStepCount(numPtsButt - 1);
                    pts.AddRange(outsTestPts);
                    double spacing = 0.0;
                    for (int k = 0; k < approximateOutlines.Count; k++)
                    {
                        var onOutlinePointsCount = Prototypes.IsInPolyline(outsTestPts.ToArray(), approximateOutlines[k]).Count(x => x);
                        spacing -= onOutlinePointsCount * nsSpacing * 5.0;
                    }
                    insideArea += spacing;
                }
            }

            if (DebugMode)
            {
                this.Rays = rays;
                this.Samples = pts;
                this.ApproximateOutlines = approximateOutlines;
            }

            // Negating the score matches the objective name created in CreateObjectives.
            Objectives[0].Value = -1 * insideArea;
        }

        /// <summary>
        /// Builds test rays around one butt: a fan at its end, opposite perpendicular pairs along
        /// it and a fan at its start. Positions number ceil(length / raySpacing) + 1; a 12-long
        /// butt with spacing 3 gives 5 positions, (12 - 0.1) / 4 = 2.975 apart, inset 0.05 from
        /// each end.
        /// </summary>
        private void CreateTestRaysOnButt(Line butt, double raySpacing, int cornerRayCount, double rayLength, ref List<Line> outsideRays, ref List<Line> insideRays, ref List<Line> outsideRadialCornerRays)
        {
            var numPtsButt = (int)Math.Ceiling(butt.GetLength() / raySpacing) + 1;
            var margin = 0.05;

            var ltl = butt.Vector.GetUnitized();
            // ltlPerp is ltl turned a quarter turn clockwise in XY: (x, y) becomes (y, -x).
            var ltlPerp = new Vector(ltl.Y, -1.0 * ltl.X, 0.0);
            var faceAnchor = butt.EndPoint + ltlPerp * margin + ltl * margin;
            var halfPI = Math.PI / 2.0;
            // With five rays the step is 18 degrees, so this fan rotates ltl by 0, -18, -36, -54
            // and -72 degrees; no ray reaches 90.
            var cornerAngleStep = halfPI / cornerRayCount;
            for (int i = 0; i < cornerRayCount; i++)
            {
                var angle = -1.0 * i * cornerAngleStep;
                var dir = ltl.GetRotated(Vector.CreateZUnit(), angle);
                outsideRadialCornerRays.Add(new Line(faceAnchor, dir * rayLength));
            }

            // Reversing ltl and stepping back 2 * margin puts the first position 0.05 inside the
            // butt's end point, still 0.05 to the ltlPerp side.
            ltl = ltl.GetReversed();
            faceAnchor += ltl * 2 * margin;
            var spacing = (butt.GetLength() - 2.0 * margin) / (numPtsButt - 1);
            for (int i = 0; i < numPtsButt; i++)
            {
                var pt = faceAnchor + ltl * spacing * i;
                outsideRays.Add(new Line(pt, ltlPerp * rayLength));
                // The paired ray starts 2 * margin back across the butt, 0.05 on its other side,
                // and runs along -ltlPerp.
                insideRays.Add(new Line(pt + ltlPerp * -2 * margin, ltlPerp * -1 * rayLength));
            }

            // This anchor has no sideways offset, and the start fan rotates the reversed ltl by 0
            // to +72 degrees.
            faceAnchor = butt.StartPoint - ltl * margin;
            for (int i = 0; i < cornerRayCount; i++)
            {
                var angle = i * cornerAngleStep;
                var dir = ltl.GetRotated(Vector.CreateZUnit(), angle);
                outsideRadialCornerRays.Add(new Line(faceAnchor, dir * rayLength));
            }
        }

        protected override Gene[] CreateGenes()
        {
            // midWidth averages the EW and NS building depths; boundsClearance is 1.5 times that.
            var midWidth = ((double)(ParameterContinuousVariable)BuildingSettings.BuildingDepthEW + (double)(ParameterContinuousVariable)BuildingSettings.BuildingDepthNS) / 2.0;
            var boundsClearance = midWidth * 1.5;
            var oU = new OptimizationUtility(InitializationSeed);
            this.RailPolylines = Rails.Select(r => r.Shape.Clone()).ToList();

            var genes = new Gene[RailPolylines.Count * 2];

            int geneCounter = 0;
            for (int i = 0; i < RailPolylines.Count; i++)
            {
                var l = RailPolylines[i].GetLength();
                // Each end may shorten by up to half of ls and extend by up to 1.5 * midWidth.
                // Example: depths 12 and 14 give midWidth 13 and clearance 19.5; a 50-long rail
                // gets ls = min(39, 30.5) = 30.5, so both genes span -15.25 to 19.5.
                var ls = Math.Min(3 * midWidth, l - boundsClearance);
                // Genes come in START then END pairs per rail, matching Evaluate's i * 2 and i * 2
                // + 1 reads; each gets its own seed from the shared OptimizationUtility.
                genes[geneCounter++] = new Gene(i.ToString() + "-" + "START", -0.5 * ls, 1.5 * midWidth, GeneType.Continuous, oU.NextRandomInteger());
                genes[geneCounter++] = new Gene(i.ToString() + "-" + "END", -0.5 * ls, 1.5 * midWidth, GeneType.Continuous, oU.NextRandomInteger());
            }

            return genes;
        }

        protected override Objective[] CreateObjectives()
        {
            var objectives = new List<Objective>
            {
                new Objective("-1 * Area", 0.0)
            };
            return objectives.ToArray();
        }

        /// <summary>
        /// Returns the z component of (q - p) x (testPt - p): positive when testPt lies left of the
        /// direction p to q, negative when right, zero when collinear.
        /// </summary>
        private static double LineSideOnXY(Point q, Point p, Point testPt)
        {
            return (q.X - p.X) * (testPt.Y - p.Y) - (q.Y - p.Y) * (testPt.X - p.X);
        }
    }
}
