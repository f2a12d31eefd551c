/*
 * Genetic-algorithm chromosome that places a rectangular building inside a parcel boundary and
 * scores how far its clearance zone reaches outside. Gene 0 picks the boundary edge to align with,
 * plus a 90° turn for non-square buildings. Genes 1 and 2 give the centre as fractions of the
 * boundary's bounding box. Evaluate builds the rectangle, casts outward rays of length
 * MinimumDistanceToBoundary from its edges and around its corners, and stores the penalty in the
 * single objective; zero means the whole clearance zone lies inside. Clones share the boundary
 * geometry and either copy or reset the last solution.
 */
using NextDesignerAnalysis;
using CallaNex.Extensions;
using CallaNex.Optimization.Elements;
using CallaNex.Optimization.Enums;
using CallaNex.Solvers;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Geometry.Intersection;
using NextDesignerMathematics;
using NextDesignerMathematics.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Optimization.Microoptimization
{
    public class BuildingLocationOptimizationChromosome : ChromosomeBase
    {
        public override bool IsEvaluated { get; set; }
        public override bool IsValidSolution { get; set; }

        public List<Line> Rays { get; private set; } = new List<Line>();
        public List<Point> Samples { get; private set; } = new List<Point>();
        public Polyline Building { get; private set; }
        public Polyline Boundary { get; private set; }
        public List<Line> BoundarySegments { get; private set; }

        public double BuildingWidth { get; private set; } = 10;
        public double BuildingDepth { get; private set; } = 10;
        public double MinimumDistanceToBoundary { get; private set; } = 4;
        public double SampleSpacing { get; set; } = 3;
        public double SampleMargin { get; private set; } = 1d / 4;
        public double SampleLength => MinimumDistanceToBoundary;
        public bool TestByRays { get; set; } = true;
        private bool DebugMode { get; set; }
        /// <summary>
        /// Compared with tolerance; a square looks the same when turned 90°, so gene 0 drops its
        /// orientation bit in that case.
        /// </summary>
        private bool BuildingIsSquare => NextDesignerGeometry.Extensions.Extensions.ToleranceEquals(BuildingDepth, BuildingWidth);

        /// <summary>
        /// Axis-aligned XY bounding box of the boundary, the range the centre genes map into; a
        /// centre inside it can still lie outside the polygon, and the ray penalty then reflects
        /// that.
        /// </summary>
        private Interval2D _boundaryAABB;

        public BuildingLocationOptimizationChromosome(Polyline parcelBoundary, double buildingWidth, double buildingDepth, 
            double minimumDistanceToBoundary, int initializationSeed)
            : base(initializationSeed)
        {
            Boundary = parcelBoundary.Clone();
            BoundarySegments = Boundary.GetSegments();
            BuildingWidth = buildingWidth;
            BuildingDepth = buildingDepth;
            MinimumDistanceToBoundary = minimumDistanceToBoundary;
            _boundaryAABB = Boundary.ToInterval3D().ToXY();
        }

        public override ChromosomeBase Clone(bool cloneSolution = true)
        {
            BuildingLocationOptimizationChromosome theClone = (BuildingLocationOptimizationChromosome)base.Clone(true);
            // Boundary, its segments and the bounding box are assigned rather than cloned, so
            // every clone shares them, and they must not be changed in place.
            theClone.Boundary = this.Boundary;
            theClone.BoundarySegments = this.BoundarySegments;
            theClone.BuildingDepth = this.BuildingDepth;
            theClone.BuildingWidth = this.BuildingWidth;
            theClone.MinimumDistanceToBoundary = this.MinimumDistanceToBoundary;
            theClone.SampleSpacing = this.SampleSpacing;
            theClone.DebugMode = this.DebugMode;
            theClone.TestByRays = this.TestByRays;
            theClone._boundaryAABB = this._boundaryAABB;

            // When cloneSolution is false, the rays, samples and building are cleared so the clone
            // holds no stale result.
            if (cloneSolution)
            {
                theClone.Samples = new List<Point>(this.Samples);
                theClone.Rays = this.Rays.Select(r => r.Clone()).ToList();
                theClone.Building = this.Building?.Clone();
            }
            else
            {
                theClone.Samples = new List<Point>();
                theClone.Rays = new List<Line>();
                theClone.Building = null;
            }
            return theClone;
        }

        public override void Evaluate()
        {
            IsEvaluated = true;
            IsValidSolution = true;
            // Placeholder penalty that stays in place if anything below throws before the final
            // assignment.
            Objectives[0].Value = 10000000;

            double left = 0;

            // Gene 0 covers 0..n-1 for a square and 0..2n-1 otherwise, where n is the number of
            // boundary segments. For a non-square building, halving gives the segment and an odd
            // value turns the axis 90°; for example, with 4 segments the value 5 selects segment
            // 2, turned.
            int segmentIndex = (int)Genes[0].RealValue;
            
            if(!BuildingIsSquare)
            {
                segmentIndex /= 2;
            }

            Vector xDir = BoundarySegments[segmentIndex].Vector.GetUnitized();
            if (!BuildingIsSquare && (int)Genes[0].RealValue % 2 == 1)
            {
                xDir = new Vector(-xDir.Y, xDir.X, 0);
            }

            double uPar = Genes[1].RealValue;
            double vPar = Genes[2].RealValue;

            // u and v in [0, 1] map linearly across the bounding box, so 0.5, 0.5 is the centre of
            // the box.
            double centerX = _boundaryAABB.IntervalX.InterpolateLinearlyForParameter(uPar);
            double centerY = _boundaryAABB.IntervalY.InterpolateLinearlyForParameter(vPar);

            Building = CreateRectangle(centerX, centerY, BuildingWidth, BuildingDepth, xDir);

            int sampleCountOnBuildingEdge = 5;

            // Ray start points are shifted this far outward along the ray direction, so each ray
            // covers the band from 0.05 to 0.05 + SampleLength beyond the edge.
            const double rayLengthBonusOnSegmentCorners = 0.05;
            //Collect the lines on the building
            List<Line> lines = new List<Line>();
            List<Point> samples = new List<Point>();
            List<Point> postCorrectedSamples = new List<Point>();
            var buildingSegments = Building.GetSegments();
            foreach (var bSegment in buildingSegments)
            {
                double buildingSegmentLength = bSegment.GetLength();
                // Edges shorter than half the spacing get no edge rays; the corner fans still run
                // for them.
                if (buildingSegmentLength < SampleSpacing / 2) continue;

                var dir = bSegment.Vector.GetUnitized();
                // The rectangle's corners run counter-clockwise, so rotating an edge direction by
                // -π/2 points it outward.
                var rayDirection = dir.GetRotated(Vector.CreateZUnit(), -0.5 * Math.PI);

                var reducedBSegment = bSegment.GetSubLine(new Interval1D(SampleMargin, buildingSegmentLength - SampleMargin));
                // For example, edge 10, margin 0.25 and spacing 3 give ceil(9.5 / 3) = 4 steps
                // along the shortened edge.
                var divideParameters = (int)Math.Ceiling((buildingSegmentLength - 2 * SampleMargin) / SampleSpacing);
                var splittedPoints = reducedBSegment.DivideByStepCount(divideParameters).Select(pt => pt + rayDirection * rayLengthBonusOnSegmentCorners).ToList();
                lines.AddRange(splittedPoints.Select(pt => new Line(pt, rayDirection * SampleLength)));
            }

            for (int i = 0; i < buildingSegments.Count; i++)
            {
                var nextSegment = i == buildingSegments.Count - 1 ? buildingSegments[0] : buildingSegments[i + 1];

                var currentSegmentDirection = buildingSegments[i].Vector.GetUnitized().GetRotated(Vector.CreateZUnit(), -0.5 * Math.PI);
                var nextSegmentDirection = nextSegment.Vector.GetUnitized().GetRotated(Vector.CreateZUnit(), -0.5 * Math.PI);

                double angle = Vector.CalculateAngle(currentSegmentDirection, nextSegmentDirection);
                // The fan's arc length at radius SampleLength is divided by the spacing; a right
                // angle with length 4 and spacing 3 gives ceil(6.28 / 3) + 1 = 4, so the fan is
                // used.
                int newSegmentCount = (int)Math.Ceiling(angle * SampleLength / SampleSpacing) + 1;

                if (newSegmentCount >= 3)
                {
                    Interval1D intervalOnBoundary = new Interval1D(0, angle);
                    var angles = intervalOnBoundary.DivideByStepCount(newSegmentCount - 1).Select(stepAngle => stepAngle).ToList();

                    // The first and last divided angles are skipped, and only the angles between
                    // them add rays.
                    for (int j = 1; j < angles.Count - 1; j++)
                    {
                        var angledDirection = currentSegmentDirection.GetRotated(Vector.CreateZUnit(), angles[j]);
                        // Corner rays start at the shared corner, nudged outward along their own
                        // direction by the same small offset.
                        lines.Add(new Line(nextSegment.StartPoint + angledDirection * rayLengthBonusOnSegmentCorners, angledDirection * SampleLength));
                    }
                }
            }

            if (TestByRays)
            {
                foreach (Line l in lines)
                {
                    foreach (Line trimmedRay in l.TrimToOutside(Boundary, true))
                    {
                        double length = trimmedRay.GetLength();
                        // The sum of squared outside lengths grows faster for deep protrusions, so
                        // the search can tell near misses from placements far outside.
                        left += length * length;
                    }
                }
            }
            else
            {
                foreach (Line l in lines)
                {
                    // Point-test alternative: up to five points per ray at parameters 0.05,
                    // 0.2875, 0.525, 0.7625 and 1.0. The first point outside adds 5 - i and ends
                    // that ray, so escaping at the first sample costs 5 and at the last costs 1.
                    for (int i = 0; i < sampleCountOnBuildingEdge; i++)
                    {
                        Point p = l.GetPointAtParameter(0.05 + 0.95 * i / (sampleCountOnBuildingEdge - 1));
                        samples.Add(p);
                        if (!p.IsInPolyline(Boundary))
                        {
                            left += sampleCountOnBuildingEdge - i;
                            break;
                        }
                    }
                }
            }

            // Rays and samples are stored only in debug mode; otherwise they keep the values set
            // by the constructor or Clone.
            if(DebugMode)
            {
                Rays = lines;
                Samples = samples;
                Samples.AddRange(postCorrectedSamples);
            }

            // This single objective is the one the tuner checks for zero.
            Objectives[0].Value = left;
        }

        protected override Gene[] CreateGenes()
        {
            // Each gene gets its own random integer from one generator seeded with
            // InitializationSeed.
            OptimizationUtility utility = new OptimizationUtility(InitializationSeed);
            Gene[] genes = new Gene[3];
            // The upper bound matches the decoding in Evaluate: one value per segment, or two
            // values (plain and turned) when the building is not square.
            int maxLocalMove = BuildingIsSquare ? BoundarySegments.Count - 1 : BoundarySegments.Count * 2 - 1;
            genes[0] = new Gene("Segment Alignment", 0, maxLocalMove, GeneType.Discrete, utility.NextRandomInteger());
            genes[1] = new Gene("U parameter", 0, 1, GeneType.Continuous, utility.NextRandomInteger());
            genes[2] = new Gene("V parameter", 0, 1, GeneType.Continuous, utility.NextRandomInteger());
            return genes;
        }

        protected override Objective[] CreateObjectives()
        {
            return new List<Objective> {
                new Objective("Samples' length outside boundary", 0)
            }.ToArray();
        }

        /// <summary>
        /// Builds a closed counter-clockwise rectangle with yAxis as xAxis turned 90°; p1 is
        /// repeated to close the ring, and the sizes are applied along xAxis as given.
        /// </summary>
        private Polyline CreateRectangle(double centerX, double centerY, double xSize, double ySize, Vector xAxis)
        {
            Vector yAxis = new Vector(-xAxis.Y, xAxis.X, 0);

            double pX = xSize * 0.5;
            double pY = ySize * 0.5;

            Point centerPoint = new Point(centerX, centerY);
            Point p1 = centerPoint + xAxis * (-pX) + yAxis * (-pY);
            Point p2 = centerPoint + xAxis * (pX) + yAxis * (-pY);
            Point p3 = centerPoint + xAxis * (pX) + yAxis * (pY);
            Point p4 = centerPoint + xAxis * (-pX) + yAxis * (pY);

            return new Polyline(new List<Point>() { p1, p2, p3, p4, p1 });
        }
    }
}
