/*
 * Searches for a spot for a square building inside a parcel boundary by plain trial. The boundary
 * is shrunk inward, and for each segment of the largest shrunk polygon a square is centred at that
 * segment's midpoint and aligned with it. Rays of length MinimumDistanceToBoundary are cast
 * outward from the square's edges and fanned around its corners. The squared lengths of all ray
 * pieces that fall outside the original boundary are summed. The first candidate whose sum is zero
 * is returned, or null if no candidate fits.
 */
using NextDesignerAnalysis;
using NextDesignerElements;
using CallaNex.Extensions;
using CallaNex.Optimization.Elements;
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
    public class BuildingLocationOptimizationBruteSolver
    {
        public List<Line> Rays { get; private set; } = new List<Line>();
        public Polyline Building { get; private set; }
        public Polyline Boundary { get; private set; }

        public double BuildingSize { get; private set; } = 10;
        public double MinimumDistanceToBoundary { get; private set; } = 4;
        public double SampleSpacing { get; set; } = 3;
        public double SampleMargin { get; private set; } = 1d / 4;
        public double SampleLength => MinimumDistanceToBoundary;
        public bool TestByRays { get; set; } = true;

        public BuildingLocationOptimizationBruteSolver(NextDesignerElements.Parcel parentParcel, double buildingSize, double minimumDistanceFromBoundary)
        {
            Boundary = parentParcel.Boundary.Clone();
            BuildingSize = buildingSize;
            MinimumDistanceToBoundary = minimumDistanceFromBoundary;
        }

        public Polyline SolveLocation()
        {
            double left = 0;
            double trim = 0.05;
            // Inward offset by clearance plus half the building size plus trim, so a centre on
            // this curve sits far enough in for the square and its clearance rays; for example,
            // size 10 and clearance 4 give an offset of 4 + 5 + 0.05 = 9.05.
            var buildingBoundaries = Boundary.OffsetWithClipper(-1 * (MinimumDistanceToBoundary + BuildingSize * 0.5 + trim));
            // Null comes back when the offset produces nothing, for example when the parcel is too
            // narrow for the building plus its clearance.
            if(buildingBoundaries == null || buildingBoundaries.Count < 1)
            {
                return null;
            }

            // If the offset splits into several pieces, only the largest-area one is tried;
            // candidates are visited in segment order and the first fit wins.
            foreach(Line boundaryLine in buildingBoundaries.OrderByDescending(b => b.CalculateArea()).First().GetSegments())
            {
                // The penalty belongs to one candidate, so it starts again at zero for each
                // segment.
                left = 0;
                var xDir = boundaryLine.Vector.GetUnitized();
                var midP = boundaryLine.GetMiddlePoint();

                // Building is overwritten for each candidate, so it holds the last tried square
                // even when null is returned.
                Building = CreateRectangle(midP.X, midP.Y, BuildingSize, BuildingSize, xDir);
                var rayLines = new List<Line>();

                var buildingSegments = Building.GetSegments();
                foreach (var bSegment in buildingSegments)
                {
                    double buildingSegmentLength = bSegment.GetLength();
                    // Edges shorter than half the spacing get no edge rays; the corner fans below
                    // still run for them.
                    if (buildingSegmentLength < SampleSpacing / 2) continue;

                    var dir = bSegment.Vector.GetUnitized();
                    // The rectangle's corners run counter-clockwise, so rotating an edge direction
                    // by -π/2 points it outward.
                    var rayDirection = dir.GetRotated(Vector.CreateZUnit(), -0.5 * Math.PI);

                    var reducedBSegment = bSegment.GetSubLine(new Interval1D(SampleMargin, buildingSegmentLength - SampleMargin));
                    // Step count along the edge after removing SampleMargin at both ends; for
                    // example, edge 10, margin 0.25 and spacing 3 give ceil(9.5 / 3) = 4 steps.
                    var divideParameters = (int)Math.Ceiling((buildingSegmentLength - 2 * SampleMargin) / SampleSpacing);
                    var splittedPoints = reducedBSegment.DivideByStepCount(divideParameters).ToList();
                    rayLines.AddRange(splittedPoints.Select(pt => new Line(pt, rayDirection * SampleLength)));
                }

                for (int i = 0; i < buildingSegments.Count; i++)
                {
                    var nextSegment = i == buildingSegments.Count - 1 ? buildingSegments[0] : buildingSegments[i + 1];

                    var currentSegmentDirection = buildingSegments[i].Vector.GetUnitized().GetRotated(Vector.CreateZUnit(), -0.5 * Math.PI);
                    var nextSegmentDirection = nextSegment.Vector.GetUnitized().GetRotated(Vector.CreateZUnit(), -0.5 * Math.PI);

                    double angle = Vector.CalculateAngle(currentSegmentDirection, nextSegmentDirection);
                    // The arc length of the corner fan at radius SampleLength is divided by the
                    // spacing; a right angle with length 4 and spacing 3 gives ceil(6.28 / 3) + 1
                    // = 4.
                    int newSegmentCount = (int)Math.Ceiling(angle * SampleLength / SampleSpacing) + 1;

                    if (newSegmentCount >= 3)
                    {
                        Interval1D intervalOnBoundary = new Interval1D(0, angle);
                        var angles = intervalOnBoundary.DivideByStepCount(newSegmentCount - 1).Select(stepAngle => stepAngle).ToList();

                        // The first and last divided angles are skipped; only the angles between
                        // them add rays, and all of these start at the shared corner point.
                        for (int j = 1; j < angles.Count - 1; j++)
                        {
                            var angledDirection = currentSegmentDirection.GetRotated(Vector.CreateZUnit(), angles[j]);
                            rayLines.Add(new Line(nextSegment.StartPoint, angledDirection * SampleLength));
                        }
                    }
                }

                foreach (Line l in rayLines)
                {
                    foreach (Line trimmedRay in l.TrimToOutside(Boundary, true))
                    {
                        double length = trimmedRay.GetLength();
                        // Squaring makes one long protrusion cost more than several short ones,
                        // though here only a total of zero is accepted.
                        left += length * length;
                    }
                }

                // Exact zero means that no ray piece lies outside the boundary.
                if (left == 0)
                {
                    return Building;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a closed rectangle centred on the given point; yAxis is xAxis turned 90°
        /// counter-clockwise, and p1 is repeated to close the ring. The sizes are applied along
        /// xAxis directly, so xAxis should be unit length.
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
