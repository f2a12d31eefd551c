/*
 * Divides a parcel boundary into smaller parcels in two ways: by cutting it with a rotated
 * rectangular grid, and by repeatedly bisecting pieces until each one is at most a maximum area.
 * SolveByGridAndBySplit chains the two by splitting every grid cell. The ParcelSettings overloads
 * cast the settings, negate the division angle and forward to the numeric overloads. A split casts
 * candidate rays across the boundary, measures the piece each ray would cut off, and keeps the ray
 * whose piece is closest to half the area. Every new parcel gets a fresh Guid and keeps the
 * input's ParentGuid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerElements;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Data;
using NextDesignerGeometry.Interfaces;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry.Intersection;
using CallaNex.Config;
using CallaNex.Config.Settings;

namespace CallaNex.Solvers
{
    public static class ParcelSolver
    {
        /// <summary>
        /// Grid cells use no shift and no centring; each cell larger than maxArea is then bisected
        /// using the same rotation.
        /// </summary>
        public static List<Parcel> SolveByGridAndBySplit(Parcel inputParcel,
            double rotationAngle,
            (double cellWidth, double cellLength) cellSize,
            double divisionSpacing,
            int directionVarianceSampleCount,
            double divisionDirectionVarianceAngle,
            double maxArea)
        {
            var cells = SolveByGrid(inputParcel, rotationAngle, cellSize);
            var result = new List<Parcel>();
            foreach (var cell in cells)
            {
                result.AddRange(SolveBySplit(cell,
                    rotationAngle,
                    divisionSpacing,
                    directionVarianceSampleCount,
                    divisionDirectionVarianceAngle,
                    maxArea));
            }
            return result;
        }
       

        
        /// <summary>
        /// Settings values are cast explicitly and the angle is negated, so the grid turns opposite
        /// to the sign of ParcelDivisionAngle.
        /// </summary>
        public static List<Parcel> SolveByGrid(Parcel inputParcel, ParcelSettings parcelSettings)
        {
            return SolveByGrid(inputParcel,
                rotationAngle: -1 * (double)parcelSettings.ParcelDivisionAngle,
                cellSize: ((double)parcelSettings.ParcelWidth, (double)parcelSettings.ParcelLength),
                normalizedShiftX: (double)parcelSettings.ParcelGridShiftX,
                normalizedShiftY: (double)parcelSettings.ParcelGridShiftY,
                centerMiddleParcel: (bool)parcelSettings.ParcelGridCenterMiddleCell);
        }
        /// <summary>
        /// Convenience form with no grid shift and no centring; the tuple parameter named
        /// cellLength carries both cell dimensions.
        /// </summary>
        public static List<Parcel> SolveByGrid(Parcel inputParcel, 
            double rotationAngle, 
            (double cellWidth, double cellLength) cellLength)
        {
            return SolveByGrid(inputParcel,
                rotationAngle,
                cellLength,
                normalizedShiftX: 0,
                normalizedShiftY: 0);
        }
        public static List<Parcel> SolveByGrid(Parcel inputParcel,
            double rotationAngle,
            (double cellWidth, double cellLength) cellSize,
            double normalizedShiftX,
            double normalizedShiftY,
            bool centerMiddleParcel = false)
        {
            // Reduces each shift to its fractional part, so 1.3 becomes 0.3 and -0.25 becomes
            // 0.75.
            normalizedShiftX = normalizedShiftX >= 0 ? normalizedShiftX % 1 : (normalizedShiftX % 1) + 1;
            normalizedShiftY = normalizedShiftY >= 0 ? normalizedShiftY % 1 : (normalizedShiftY % 1) + 1;

            var pos0 = new Point(0, 0, 0);
            // The main axis is world X rotated by rotationAngle about Z, and the cross axis is
            // turned a further 90 degrees. The boundary is boxed in this plane, so the box
            // intervals are measured along these two axes.
            var directionMainUnit = Vector.CreateXUnit().GetRotated(Vector.CreateZUnit(), rotationAngle);

            var directionCross = directionMainUnit.GetRotated(Vector.CreateZUnit(), Math.PI / 2);
            var alignPlane = new Plane(pos0, directionMainUnit, directionCross);
            var alignBox = new Box(alignPlane, inputParcel.Boundary);
            var alignBoxIntervalX = alignBox.Bounds.IntervalX;
            var alignBoxIntervalY = alignBox.Bounds.IntervalY;


            // Each interval is widened with GetWithOffset by one cell dimension, which leaves room
            // for the shift of up to one cell that is applied later.
            alignBoxIntervalX = alignBoxIntervalX.GetWithOffset(cellSize.cellWidth);
            alignBoxIntervalY = alignBoxIntervalY.GetWithOffset(cellSize.cellLength);

            if (centerMiddleParcel)
            {
                // When the cell count ceil(length / width) is even, the interval is offset by half
                // of scale. For example, length 40 and width 10 give 4 cells, so scale = 4.5 * 10
                // - 40 = 5 and the offset is 2.5.
                if ((int)Math.Ceiling(alignBoxIntervalX.GetLength() / cellSize.cellWidth) % 2 == 0)
                {
                    var scale = (Math.Ceiling(alignBoxIntervalX.GetLength() / cellSize.cellWidth) + 0.5) * cellSize.cellWidth - alignBoxIntervalX.GetLength();
                    alignBoxIntervalX = alignBoxIntervalX.GetWithOffset(scale / 2);
                }

                if ((int)Math.Ceiling(alignBoxIntervalY.GetLength() / cellSize.cellLength) % 2 == 0)
                {
                    var scale = (Math.Ceiling(alignBoxIntervalY.GetLength() / cellSize.cellLength) + 0.5) * cellSize.cellLength - alignBoxIntervalY.GetLength();
                    alignBoxIntervalY = alignBoxIntervalY.GetWithOffset(scale / 2);
                }
            }
            var growBox = new Box(alignPlane, alignBoxIntervalX, alignBoxIntervalY, alignBox.Bounds.IntervalZ);

            GridMap2D divisionGrid;
            // A box too small for two rows or two columns makes ToDumbGridMap2D throw. Only those
            // two messages are caught, and they return the input parcel unchanged in a one-item
            // list; any other ArgumentException propagates.
            try
            {
                divisionGrid = growBox.Bounds.ToXY().ToDumbGridMap2D(cellSize.cellWidth, cellSize.cellLength);
            }
            catch (ArgumentException e) when (e.Message == "Grid2D should have at least 2 rows" || e.Message == "Grid2D should have at least 2 columns")
            {
                return new List<Parcel>{inputParcel};
            }
            var divisionPolylines = divisionGrid.ToPolylinesFromCells();

            // The shift is a fraction of a cell in local coordinates. Each cell corner is shifted
            // and then mapped with GetTransformedTo(alignPlane), and the moved cells are trimmed
            // by the boundary, so each trimmed piece becomes one parcel.
            Vector shiftVector = new Vector(cellSize.cellWidth * normalizedShiftX,
              cellSize.cellLength * normalizedShiftY, 0);
            return Polyline.GetTrimmed(divisionPolylines
                .Select(gridPolyline => new Polyline(
                    gridPolyline.Points.Select(point => (point + shiftVector).GetTransformedTo(alignPlane)).ToList()))
                .ToList(), inputParcel.Boundary)
                .Select(polyline => new Parcel(polyline, Guid.NewGuid(), inputParcel.ParentGuid))
                .ToList();
        }
        
        /// <summary>
        /// Reads the split options from settings with explicit casts and the same angle negation as
        /// the grid overload.
        /// </summary>
        public static List<Parcel> SolveBySplit(Parcel inputParcel, ParcelSettings parcelSettings)
        {
            return SolveBySplit(inputParcel,
                rotationAngle: -1 * (double)parcelSettings.ParcelDivisionAngle,
                divisionSpacing: (double)parcelSettings.ParcelDivisionSampleSpacing,
                directionVarianceSampleCount: (int)parcelSettings.ParcelDivisionSampleCount,
                divisionDirectionVarianceAngle: (double)parcelSettings.ParcelDivisionAngleDeviation,
                maxArea: (double)parcelSettings.ParcelAreaMaximum);
        }

        public static List<Parcel> SolveBySplit(Parcel inputParcel,
            double rotationAngle,
            double divisionSpacing,
            int directionVarianceSampleCount,
            double divisionDirectionVarianceAngle,
            double maxArea)
        {
            // Inputs are checked before any work. Spacing and maxArea must exceed the 0.0001
            // tolerance, at least one direction sample is needed, and the variance angle, in
            // radians, must lie between 0 and 15 degrees (about 0.2618) plus the tolerance.
            if (divisionSpacing <= 0.0001)
            {
                throw new ArgumentException("Division spacing should be > tolerance for Parcel solver");
            }
            if (directionVarianceSampleCount < 1)
            {
                throw new ArgumentException("Direction variance sample count for Parcel solver should be >= 1");
            }
            if (divisionDirectionVarianceAngle < 0 || divisionDirectionVarianceAngle > 15 * Math.PI/180 + 0.0001)
            {
                throw new ArgumentException("Division direction variance angle for Parcel solver should be between 0.0 and 15.0 degrees");
            }

            if(maxArea <= 0.0001)
            {
                throw new ArgumentException("Maximum area for Parcel solver should be > tolerance");
            }


            // Each pass splits every pending parcel whose XY area exceeds maxArea and moves the
            // rest to the result; the split pieces become the next pass's pending list. The loop
            // ends once a pass splits nothing, or after 17 passes (iterations 0 to 16).
            var finalParcels = new List<Parcel>();
            var pendingParcels = new List<Parcel> { inputParcel };
            bool spliited;

            var iterations = 0;
            var maxIterations = 16;
            do
            {
                spliited = false;
                var spliitedParcels = new List<Parcel>();
                foreach(var parcel in pendingParcels)
                {
                    if(parcel.GetAreaOnXY() > maxArea)
                    {
                        spliited = true;
                        spliitedParcels.AddRange(TrySplitForEqualAreas(parcel, rotationAngle, divisionSpacing, directionVarianceSampleCount, divisionDirectionVarianceAngle));
                    }
                    else
                    {
                        finalParcels.Add(parcel);
                    }
                }

                // On the last allowed pass, pieces that were just split are accepted as they are,
                // so output parcels can still exceed maxArea. A parcel that TrySplitForEqualAreas
                // returns unsplit is retried on each pass until then.
                if (iterations == maxIterations)
                    finalParcels.AddRange(spliitedParcels);

                pendingParcels = spliitedParcels;
                iterations++;
            } while (spliited && iterations < maxIterations + 1);
            return finalParcels;
        }

        private static List<Parcel> TrySplitForEqualAreas(Parcel inputParcel,
            double rotationAngle,
            double divisionSpacing,
            int directionVarianceSampleCount,
            double divisionDirectionVarianceAngle)
        {
            // yUnitVec is xUnitVec turned 90 degrees counter-clockwise. The box plane takes
            // yUnitVec as its first axis, so IntervalX spans the parcel along yUnitVec and
            // IntervalY spans it along xUnitVec.
            Vector xUnitVec = Vector.CreateXUnit().GetRotated(Vector.CreateZUnit(), rotationAngle);
            Vector yUnitVec = new Vector(-1 * xUnitVec.Y, xUnitVec.X, 0);
            Box boundingBox = new Box(new Plane(new Point(0, 0, 0), yUnitVec, xUnitVec), inputParcel.Boundary.Points);
            var divisionDirection = xUnitVec;
            
            // When the parcel is longer along xUnitVec, cut rays run along yUnitVec, so the cut
            // goes across the longer extent.
            if(boundingBox.Bounds.IntervalY.GetLength() > boundingBox.Bounds.IntervalX.GetLength())
            {
                divisionDirection = yUnitVec;
            }

            var lines = GetPotentialDivisionLines(inputParcel.Boundary,
                divisionDirection,
                divisionSpacing,
                directionVarianceSampleCount,
                divisionDirectionVarianceAngle);

            int bestIndex = -1;
            var bestDifference = double.PositiveInfinity;
            var areaIterator = 0;
            foreach (var line in lines)
            {
                // The end and start points of each candidate line are located as parameters on the
                // boundary; the closed subsegment between those parameters is the piece the line
                // would cut off.
                double X = inputParcel.Boundary.GetParameterAtClosestPoint(line.EndPoint);
                double Y = inputParcel.Boundary.GetParameterAtClosestPoint(line.StartPoint);
                //workaround to prevent two vertices on the same/almost same place
                X = Math.Round(X * Math.Pow(10, 4))/ Math.Pow(10, 4);
                Y = Math.Round(Y * Math.Pow(10, 4))/ Math.Pow(10, 4);
                
                Polyline subParcel;
                try
                {
                    subParcel = inputParcel.Boundary
                    .GetSubsegmentBetweenParameters(X, Y);
                    subParcel.Close();
                }
                catch (Exception)
                {
                    // areaIterator advances on every path, failures included, so it always equals
                    // the candidate's index in lines.
                    areaIterator++;
                    continue;
                }

                double area;
                try
                {
                    area = subParcel.CalculateArea();
                }
                catch (Exception)
                {
                    areaIterator++;
                    continue;
                }

                // With a parcel area of 100 and a piece of 47, the difference is |50 - 47| = 3.
                // The smallest difference wins, and a tie keeps the earlier line.
                var testedArea = Math.Abs(inputParcel.GetAreaOnXY() / 2 - area);

                if (testedArea < bestDifference)
                {
                    bestDifference = testedArea;
                    bestIndex = areaIterator;
                }
                areaIterator++;
            }

            // No candidate produced a measurable piece, so the parcel comes back whole, and
            // SolveBySplit tries it again on its next pass.
            if(bestIndex == -1)
            {
                return new List<Parcel> { inputParcel };
            }

            var bestLine = lines[bestIndex];
            // The parameters are recomputed and rounded the same way as in the search, so the
            // measured piece is reproduced. Taking the boundary from X to Y and then from Y to X
            // gives the two sides of the cut.
            double bestX = inputParcel.Boundary.GetParameterAtClosestPoint(bestLine.EndPoint);
            double bestY = inputParcel.Boundary.GetParameterAtClosestPoint(bestLine.StartPoint);
            bestX = Math.Round(bestX * Math.Pow(10, 4)) / Math.Pow(10, 4);
            bestY = Math.Round(bestY * Math.Pow(10, 4)) / Math.Pow(10, 4);

            var divisionResult = new List<Parcel>();
            var subParcel1 = inputParcel.Boundary.GetSubsegmentBetweenParameters(bestX, bestY);
            subParcel1.Close();
            divisionResult.Add(new Parcel(subParcel1, Guid.NewGuid(), inputParcel.ParentGuid));
            var subParcel2 = inputParcel.Boundary.GetSubsegmentBetweenParameters(bestY, bestX);
            subParcel2.Close();
            divisionResult.Add(new Parcel(subParcel2, Guid.NewGuid(), inputParcel.ParentGuid));

            return divisionResult;
        }

        private static List<Line> GetPotentialDivisionLines(
            Polyline polygon,
            Vector divisionDirection,
            double divisionSpacing,
            int directionVarianceSampleCount,
            double divisionDirectionVarianceAngle)
        {
            List<Line> segments = new List<Line>();
            var allSegments = polygon.GetSegments();
            divisionDirection = divisionDirection.GetUnitized();
            
            var crossAngle = Math.PI / 2;

            // Keeps only boundary segments whose direction, turned 90 degrees counter-clockwise,
            // has a dot product above 0.01 with the division direction. Segments nearly parallel
            // to that direction, or whose turned direction points against it, cast no rays.
            allSegments.ForEach(segment =>
            {
                var segmentUnitVector = segment.Vector.GetUnitized();
                var divisionCrossUnitVector = segmentUnitVector.GetRotated(new Vector(0, 0, 1), crossAngle);


                if (Vector.CalculateDotProduct(divisionCrossUnitVector, divisionDirection) > 0.01)
                {
                    segments.Add(segment);
                }
            });


            List<Ray> rays = new List<Ray>();
            // Each kept segment is divided into twice ceil(length / spacing) steps, and only
            // odd-indexed points are kept as ray origins. For example, length 10 and spacing 4
            // give 3 * 2 = 6 steps, of which indices 1, 3 and 5 survive.
            var dividePoints = segments.SelectMany(segment => segment
                .DivideByStepCount((int)(Math.Ceiling(segment.GetLength() / divisionSpacing) * 2))
                .Where((point, index) => index % 2 == 1)).ToList();

            // The fan covers twice the variance angle in count - 1 steps. With a single sample,
            // this divides by zero, so the check below casts one straight ray instead.
            var varianceStepCount = directionVarianceSampleCount - 1;
            var varinaceStep = (divisionDirectionVarianceAngle * 2) / varianceStepCount;

            foreach (var dividePoint in dividePoints)
            {
                var tempDivisionDirection = divisionDirection;

                // The fan starts at +angle and turns back one step at a time, giving count rays in
                // all: five samples at 10 degrees produce +10, +5, 0, -5 and -10. A zero angle
                // also falls back to the single straight ray.
                if (varianceStepCount > 0 && varinaceStep > double.Epsilon)
                {
                    tempDivisionDirection = tempDivisionDirection.GetRotated(new Vector(0, 0, 1), divisionDirectionVarianceAngle);
                    rays.Add(new Ray(dividePoint, tempDivisionDirection));
                    for (var i = 0; i < varianceStepCount; i++)
                    {
                        tempDivisionDirection = tempDivisionDirection.GetRotated(new Vector(0, 0, 1), -varinaceStep);
                        rays.Add(new Ray(dividePoint, tempDivisionDirection));
                    }
                }
                else
                {
                    rays.Add(new Ray(dividePoint, tempDivisionDirection));
                }
            }

            List<Line> lines = new List<Line>();

            // Each ray is cut at its closest hit on any boundary segment and becomes a line from
            // its origin to that hit. Rays with no hit are dropped, and point is overwritten on
            // every successful call.
            Point point = default;
            foreach(var ray in rays)
            { 
                if(TryIntersect.RayLinesClosest(ray, allSegments, ref point))
                {
                    lines.Add(new Line(ray.Origin, point));
                }
            }
            return lines;
        }
    }
}
