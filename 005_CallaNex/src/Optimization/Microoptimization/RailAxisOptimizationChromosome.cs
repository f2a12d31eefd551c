/*
 * Evolves, along each parcel rail, where building blocks sit and scores the layout by outline area
 * minus a penalty for crowding. CreateGenes sizes the gene set from the rails and fills
 * RailPolylines and GenesPerRail, which Evaluate reads, so genes must exist before evaluation.
 * Evaluate reads runs of non-negative genes as occupied stretches of each rail and cuts those
 * sub-polylines out. It offsets them by half the building width into closed outlines. It then
 * probes outward from each outline with rays or point samples. Each probe that lands in any
 * outline adds to a penalty, which is set against the summed outline area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallaNex.Optimization.Elements;
using NextDesignerMathematics.Data;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Geometry.Intersection;
using NextDesignerElements;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Optimization.Enums;
using CallaNex.Solvers;

namespace CallaNex.Optimization.Microoptimization
{
    public class RailAxisOptimizationChromosome: ChromosomeBase
    {
        /// <summary>
        /// When set, Evaluate keeps its rays, samples and outlines in the public lists for
        /// inspection; otherwise those lists are left as they were.
        /// </summary>
        private bool DebugMode { get; set; }
        /// <summary>
        /// Distance trimmed from each end of an outline segment before side ray origins are placed,
        /// and added to the axial sample inset.
        /// </summary>
        private double SampleMargin { get; set; } = 0.25;
        private List<BuildingRail> Rails { get; set; } = new List<BuildingRail>();
        private List<Polyline> RailPolylines { get; set; } = new List<Polyline>();
        /// <summary>
        /// Holds one gene count per entry of RailPolylines, at the same index; it is filled by
        /// CreateGenes.
        /// </summary>
        private List<int> GenesPerRail { get; set; } = new List<int>();

        public List<BuildingAxis> SolvedAxes { get; set; } = new List<BuildingAxis>();
        public List<BuildingRail> SolvedRails { get; set; } = new List<BuildingRail>();
        public List<Line> Rays { get; set; } = new List<Line>();
        public List<Point> Samples { get; set; } = new List<Point>();
        public List<Polyline> ApproximateOutlines { get; set; } = new List<Polyline>();

        public bool TestByRays { get; set; } = true;
        public double BuildingWidth { get; set; } = 14.0;
        public double SampleLength { get; set; } = 11.25;
        public double SampleSpacing { get; set; } = 3.0;
        public double ApproximateBuildingLength { get; set; } = 32.0;

        /// <summary>
        /// Keeps its own clones of the parcel rails, so later changes to the caller's rails do not
        /// reach this chromosome.
        /// </summary>
        public RailAxisOptimizationChromosome(List<BuildingRail> parcelRails, int initializationSeed, bool debugMode = false) : base(initializationSeed)
        {
            Rails = parcelRails.Select(rail => rail.Clone(false)).ToList();
            DebugMode = debugMode;
        }

        public override bool IsEvaluated { get; set; }
        public override bool IsValidSolution { get; set; }
        /// <summary>
        /// Replaces the duplicate's Rails with fresh clones. When cloneSolution is false, the
        /// evaluated outputs are reset to empty lists rather than shared.
        /// </summary>
        public override ChromosomeBase Clone(bool cloneSolution = true)
        {
            RailAxisOptimizationChromosome duplicate = (RailAxisOptimizationChromosome)base.Clone(true);
            duplicate.Rails = Rails.Select(rail => rail.Clone(false)).ToList();
            if (cloneSolution)
            {
                duplicate.Samples = new List<Point>(Samples);
                duplicate.Rays = Rays.Select(r => r.Clone()).ToList();
                duplicate.ApproximateOutlines = ApproximateOutlines.Select(a => a.Clone()).ToList();
                duplicate.SolvedAxes = SolvedAxes.Select(a => a.Clone(false)).ToList();
                duplicate.SolvedRails = SolvedRails.Select(r => r.Clone(false)).ToList();
            }
            else
            {
                duplicate.Samples = new List<Point>();
                duplicate.Rays = new List<Line>();
                duplicate.ApproximateOutlines = new List<Polyline>();
                duplicate.SolvedAxes = new List<BuildingAxis>();
                duplicate.SolvedRails = new List<BuildingRail>();
            }
            return duplicate;
        }
        /// <summary>
        /// Starts from an invalid-looking score of 100000 so that an early return for an empty
        /// layout leaves a poor objective value behind.
        /// </summary>
        public override void Evaluate()
        {
            SolvedAxes = new List<BuildingAxis>();
            SolvedRails = new List<BuildingRail>();

            IsEvaluated = true;
            IsValidSolution = true;
            Objectives[0].Value = 100000.0;

            // Approximate the shapes
            List<Polyline> approximateAreas = new List<Polyline>();
            double approximateArea = 0.0;
            int hitCount = 0;
            for (int r = 0; r < RailPolylines.Count; r++)
            {
                Polyline rail = RailPolylines[r];
                Interval1D railRange = rail.ToLengthInterval1D();
                // Places one sample length per gene, evenly along the rail; each gene's value is
                // read as occupancy at that point.
                List<double> parameters = railRange.DivideByStepCount(GenesPerRail[r] - 1);
                List<double> blockParameters = new List<double>();
                for (int i = 0; i < GenesPerRail[r]; i++)
                {
                    double thisValue = GeneByName(r.ToString() + "-" + i.ToString()).RealValue;
                    // A non-negative first gene opens a block at the very start of the rail; a
                    // gene of exactly zero counts as occupied.
                    if (i == 0 && thisValue >= 0)
                    {
                        blockParameters.Add(0.0);
                    }
                    if (i < GenesPerRail[r] - 1)
                    {
                        double nextValue = GeneByName(r.ToString() + "-" + (i + 1).ToString()).RealValue;
                        // A sign change between neighbouring genes marks a block boundary, placed
                        // where the straight line between their values crosses zero.
                        if ((thisValue < 0 && nextValue >= 0) || (thisValue >= 0 && nextValue < 0))
                        {
                            double totalRange = Math.Abs(thisValue) + Math.Abs(nextValue);
                            double paramLength = parameters[i + 1] - parameters[i];
                            // For example, with samples 10 apart, values 0.6 and -0.2 give a total
                            // of 0.8 and a ratio of 0.75, so the boundary lies 7.5 past the first
                            // sample.
                            double ratio = Math.Abs(thisValue) / totalRange;
                            blockParameters.Add(parameters[i] + paramLength * ratio);
                        }
                    }
                    // A non-negative last gene closes the open block at the rail's end. Starts and
                    // ends therefore always alternate, and the list has an even count.
                    if (i == GenesPerRail[r] - 1 && thisValue >= 0)
                    {
                        blockParameters.Add(rail.GetLength());
                    }
                }
                // Consecutive pairs are a block's start and end lengths; a subsegment that throws
                // is skipped.
                for (int i = 0; i < blockParameters.Count; i += 2)
                {
                    double from = rail.GetParameterAtLength(blockParameters[i]);
                    double to = rail.GetParameterAtLength(blockParameters[i + 1]);

                    try
                    {
                        Polyline block = rail.GetSubsegmentBetweenParameters(from, to);
                        approximateAreas.Add(block);
                    }
                    catch { }
                }
            }
            // Blocks from different rails that touch are merged, then simplified with tolerance
            // 1.0.
            approximateAreas = Polyline.JoinPolylines(approximateAreas);
            for (int i = 0; i < approximateAreas.Count; i++)
            {
                approximateAreas[i] = approximateAreas[i].GetSimplified(1.0);
            }
            // Offset the shapes to building outlines
            List<Polyline> complexAreas = new List<Polyline>();
            List<Polyline> simpleAreas = new List<Polyline>();
            foreach (Polyline area in approximateAreas)
            {
                try
                {
                    // A butt offset of half the width on each side turns an axis polyline into a
                    // building footprint. Offsets that fail or stay open are dropped.
                    Polyline offset = area.CreateButtOffset(BuildingWidth / 2);
                    if (offset == null || !offset.IsClosed()) continue;
                    // Counter-clockwise order makes the -90° rotation used for rays below point
                    // outward from the footprint.
                    if (!offset.IsCounterClockwiseFromTop()) offset.Reverse();
                    complexAreas.Add(offset);
                    simpleAreas.Add(area);
                    approximateArea += offset.CalculateArea();
                }
                catch { }
            }
            // simpleAreas and complexAreas are filled together, so index i of each refers to the
            // same building.
            approximateAreas = simpleAreas;
            for (int i = 0; i < approximateAreas.Count; i++)
            {
                // Each axis is credited to the rail nearest its midpoint; Rails must hold at least
                // one rail.
                Point m = approximateAreas[i].GetPointAtNormalizedLength(0.5);
                double bestDist = Rails[0].Shape.GetDistanceTo(m);
                int index = 0;
                for (int j = 1; j < Rails.Count; j++)
                {
                    double dist = Rails[j].Shape.GetDistanceTo(m);
                    if (dist < bestDist)
                    {
                        bestDist = dist;
                        index = j;
                    }
                }
                SolvedAxes.Add(new BuildingAxis(approximateAreas[i], System.Guid.NewGuid(), Rails[index].Guid));
                SolvedRails.Add(new BuildingRail(approximateAreas[i], System.Guid.NewGuid(), Rails[index].ParentGuid));
            }
            if (SolvedAxes.Count < 1)
            {
                IsValidSolution = false;
                return;
            }

            // Number of sample points per ray in the sampling mode.
            int testCount = 3;
            List<Line> allRays = new List<Line>();
            List<Point> samples = new List<Point>();
            List<Point> otherSamples = new List<Point>();
            for (int ca = 0; ca < complexAreas.Count; ca++)
            {
                Polyline area = approximateAreas[ca];
                List<Line> segments = complexAreas[ca].GetSegments();

                // Shape Side Rays
                foreach (Line segment in segments)
                {
                    double length = segment.GetLength();
                    // Segments shorter than half the sample spacing get no side rays.
                    if (length < SampleSpacing / 2) continue;
                    Vector dir = segment.Vector.GetUnitized();
                    Vector rayDirection = dir.GetRotated(Vector.CreateZUnit(), -1.0 * Math.PI / 2.0);
                    // Spreads origins about SampleSpacing apart along the trimmed segment and
                    // nudges them 0.05 outward, so a ray does not start on its own outline.
                    List<Point> points = segment.GetSubLine(new Interval1D(SampleMargin, length - SampleMargin)).DivideByStepCount((int)Math.Ceiling((length - 2 * SampleMargin) / SampleSpacing)).Select(pt => pt + rayDirection * 0.05).ToList();
                    allRays.AddRange(points.Select(pt => new Line(pt, rayDirection * SampleLength)));
                }
                // Shape Joints Rays
                for (int sg = 0; sg < segments.Count; sg++)
                {
                    Line segment = segments[sg];
                    Line nextSegment = sg == segments.Count - 1 ? segments[0] : segments[sg + 1];
                    // The sign of this 2D cross product tells which way the outline turns at the
                    // joint. It sets the direction in which the fan of joint rays is swept.
                    bool isConcave = LineSideOnXY(segment.StartPoint, segment.EndPoint, nextSegment.EndPoint) < 0;
                    Vector dir = segments[sg].Vector.GetUnitized();
                    Vector rayDirection = dir.GetRotated(Vector.CreateZUnit(), -1.0 * Math.PI / 2.0);
                    Vector nextDir = nextSegment.Vector.GetUnitized();
                    Vector nextRayDirection = nextDir.GetRotated(Vector.CreateZUnit(), -1.0 * Math.PI / 2.0);
                    double angle = Vector.CalculateAngle(rayDirection, nextRayDirection);
                    // Ray count follows the arc length swept at the ray tips. A right angle gives
                    // ceil(1.571 × 11.25 / 3) + 1 = 7 directions. Only the 5 inner ones become
                    // rays, because the two end directions coincide with the side rays.
                    int rayCount = (int)Math.Ceiling(angle * SampleLength / SampleSpacing) + 1;
                    if (rayCount >= 3)
                    {
                        Interval1D range = new Interval1D(0.0, angle);
                        List<double> angles = range.DivideByStepCount(rayCount - 1).Select(value => isConcave ? value : -1.0 * value).ToList();
                        for (int i = 1; i < angles.Count - 1; i++)
                        {
                            Vector rayDirection2 = rayDirection.GetRotated(Vector.CreateZUnit(), angles[i]);
                            allRays.Add(new Line(nextSegment.StartPoint + rayDirection2 * 0.05, rayDirection2 * SampleLength));
                        }
                    }
                }
                // Axial samples only apply in the point-sampling mode.
                if (!TestByRays)
                {
                    // Axial Samples
                    foreach (Line segment in area.GetSegments())
                    {
                        double length = segment.GetLength();
                        // Segments no longer than the width plus three margins (14.75 with
                        // defaults) leave no room for samples past the half-width insets at each
                        // end.
                        if (length <= BuildingWidth + 3 * SampleMargin) continue;
                        Vector dir = segment.Vector.GetUnitized();
                        Vector rayDirectionRight = dir.GetRotated(Vector.CreateZUnit(), -1.0 * Math.PI / 2.0);
                        Vector rayDirectionLeft = rayDirectionRight.GetReversed();
                        Line subLine = segment.GetSubLine(new Interval1D(BuildingWidth / 2 + SampleMargin, length - (BuildingWidth / 2 + SampleMargin)));
                        int count = (int)Math.Ceiling((length - 2 * SampleMargin - BuildingWidth) / SampleSpacing);
                        // Samples sit just beyond the building edge on each side of the axis, so
                        // they fall inside an outline only when another building presses close.
                        otherSamples.AddRange(subLine.DivideByStepCount(count).Select(pt => pt + rayDirectionRight * (BuildingWidth / 2 + 0.05)));
                        otherSamples.AddRange(subLine.DivideByStepCount(count).Select(pt => pt + rayDirectionLeft * (BuildingWidth / 2 + 0.05)));
                    }
                }
            }
            if (TestByRays)
            {
                foreach (Line ray in allRays)
                {
                    foreach (Polyline crv in complexAreas)
                    {
                        // Each ray counts at most once, however many outlines it crosses.
                        if (TryIntersect.PolylineLine(crv, ray, out List<CurveIntersectionRecord> _))
                        {
                            hitCount++;
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (Line ray in allRays)
                {
                    for (int t = 0; t < testCount; t++)
                    {
                        // With three tests, samples fall at parameters 0.34, 0.67 and 1.0 along
                        // the ray.
                        Point sample = ray.GetPointAtParameter(0.34 + 0.66 * t / (testCount - 1));
                        samples.Add(sample);
                        foreach (Polyline crv in complexAreas)
                        {
                            if (Prototypes.IsInPolyline(sample, crv))
                            {
                                // Nearer samples weigh more: hits at the three positions add 3, 2
                                // and 1.
                                hitCount += testCount - t;
                                break;
                            }
                        }
                    }
                }
                foreach (Point sample in otherSamples)
                {
                    foreach (Polyline crv in complexAreas)
                    {
                        if (Prototypes.IsInPolyline(sample, crv))
                        {
                            // A side sample hit weighs 4, more than any single ray sample.
                            hitCount += testCount + 1;
                            break;
                        }
                    }
                }
            }
            if (DebugMode)
            {
                Rays = allRays;
                Samples = samples;
                Samples.AddRange(otherSamples);
                this.ApproximateOutlines = complexAreas;
            }
            // Each hit costs 1.1 × spacing × width (46.2 with defaults), so two hits against 500
            // of area give 92.4 − 500 = −407.6. Lower values are better.
            Objectives[0].Value = hitCount * 1.1 * SampleSpacing * BuildingWidth - approximateArea;
        }
        protected override Gene[] CreateGenes()
        {
            OptimizationUtility random = new OptimizationUtility(InitializationSeed);
            RailPolylines = Rails.Select(r => r.Shape.Clone()).ToList();
            // A 70-long rail with a building length of 32 gets ceil(2.1875) + 2 = 5 genes. The two
            // extra genes give even a short rail room for a sign change.
            GenesPerRail = RailPolylines.Select(r => (int)Math.Ceiling(r.GetLength() / ApproximateBuildingLength) + 2).ToList();
            Gene[] gns = new Gene[GenesPerRail.Sum()];
            int count = 0;
            for (int r = 0; r < GenesPerRail.Count; r++)
            {
                for (int i = 0; i < GenesPerRail[r]; i++)
                {
                    // Genes are named "rail-index" to match the lookups in Evaluate and range from
                    // -1 to 1, where the sign alone decides occupancy.
                    gns[count++] = new Gene(r.ToString() + "-" + i.ToString(), -1, 1, GeneType.Continuous, random.NextRandomInteger());
                }
            }
            return gns;
        }
        /// <summary>
        /// A single objective: the negated built area, adjusted by the crowding penalty in
        /// Evaluate.
        /// </summary>
        protected override Objective[] CreateObjectives()
        {
            return new List<Objective>
            {
                new Objective("-1 * Area", 0), // area
            }.ToArray();
        }
        /// <summary>
        /// Returns the z component of the cross product of (q − p) and (testPt − p). Its sign tells
        /// on which side of the line through p and q the test point lies.
        /// </summary>
        private static double LineSideOnXY(Point q, Point p, Point testPt)
        {
            return (q.X - p.X) * (testPt.Y - p.Y) - (q.Y - p.Y) * (testPt.X - p.X);
        }
    }
}
