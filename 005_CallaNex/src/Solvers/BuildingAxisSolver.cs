/*
 * Turns building rails into building axes: sub-polylines along a rail, each meant to hold one
 * building. GetLinear is the core. It picks a building count and length that fit the rail with
 * minimum gaps, spreads the leftover length over the gaps and free ends, shifts each building by a
 * seeded random jitter, and cuts the rail into one sub-polyline per building. The corner-aware
 * methods split a rail at sharp bends and measure the angle where neighbouring pieces meet. At
 * joined ends they keep a corner stub sized from the bay depth and fill the rest through GetLinear
 * with half-length end buildings. GetFull returns the rail as one axis; the remaining overloads
 * read settings or derive rails from a parcel before calling these.
 */
using NextDesignerElements;
using CallaNex.Config.Settings;
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Solvers
{
    /// <summary>
    /// Stateless: every method works only on its arguments and locals, so the methods can be called
    /// in any order.
    /// </summary>
    public static class BuildingAxisSolver
    {
        /// <summary>
        /// A single axis covering the whole rail shape, carrying the rail's BuildingPosition; no
        /// length limits or gaps are applied.
        /// </summary>
        public static List<BuildingAxis> GetFull(BuildingRail buildingRail)
        {
            return new List<BuildingAxis>() { new BuildingAxis(buildingRail.Shape, buildingRail.BuildingPosition, buildingRail) };
        }

        /// <summary>
        /// Maps the settings onto GetLinear's minimum length, maximum length, gap width and jitter
        /// distance, with neither end using a half-length building.
        /// </summary>
        public static List<BuildingAxis> GetLinear(BuildingRail buildingRail, RailSettings railSettings, BuildingSettings buildingSettings)
        {
            return GetLinear(buildingRail, buildingSettings.BuildingLengthMinimum, buildingSettings.BuildingLengthMaximum, buildingSettings.BuildingGapWidth, buildingSettings.BuildingPlacementVariance, false, false);
        }

        /// <summary>
        /// Returns one axis per building in rail order, or an empty list when the rail is too
        /// short. The half-length flags make the first and/or last building count as half a
        /// building in every length sum, so an end building can be completed by a neighbouring
        /// corner stub.
        /// </summary>
        public static List<BuildingAxis> GetLinear(BuildingRail buildingRail, double minBuildingLength, double maxBuildingLength, double minGapWidth, double jitterDistance, bool startWithHalfLength = false, bool endWithHalfLength = false)
        {
            var polyline = new Polyline(buildingRail.Shape.Points);
            var axe = new List<Polyline>();

            var railLength = polyline.GetLength();
            // With a half-length end the rail needs only 0.5 × minBuildingLength; without one it
            // needs the full minimum. Example: with min 20 and startWithHalfLength, a 15-long rail
            // passes and a 9-long rail returns empty.
            if ((startWithHalfLength || endWithHalfLength) && railLength < 0.5 * minBuildingLength)
            {
                return new List<BuildingAxis>();
            }
            else if (!(startWithHalfLength || endWithHalfLength) && railLength < minBuildingLength)
            {
                return new List<BuildingAxis>();
            }

            var pointsCount = (int)Math.Ceiling(railLength / maxBuildingLength);
            var buildingLength = maxBuildingLength;
            var gapWidth = minGapWidth;
            // Number of half-length ends, 0 to 2. It is clamped later to the building count.
            var endingWithHalf = 0;
            if (startWithHalfLength)
            {
                endingWithHalf++;
            }

            if (endWithHalfLength)
            {
                endingWithHalf++;
            }

            // Greedy upper bound: lays minimum-length buildings, each followed by a minimum gap,
            // with the first endingWithHalf of them halved. A building is counted only if it ends
            // within the rail. Example: length 100, min 20, gap 5 gives ends at 20, 45, 70 and 95,
            // so BuildingCountMax is 4.
            var Sum = 0.0;
            var BuildingCountMax = 0;
            while (Sum < railLength)
            {
                if (BuildingCountMax < endingWithHalf)
                {
                    Sum += minBuildingLength / 2;
                }
                else
                {
                    Sum += minBuildingLength;
                }

                if (Sum <= railLength)
                {
                    BuildingCountMax++;
                }

                Sum += minGapWidth;
            }

            // Same walk with maximum-length buildings. The half test reads BuildingCountMax, so
            // halves are used here only when that count stayed below endingWithHalf. Example:
            // length 100, max 60, gap 5 fits one building (ends 60, then 125), so BuildingCountMin
            // is 1.
            Sum = 0.0;
            var BuildingCountMin = 0;
            while (Sum < railLength)
            {
                if (BuildingCountMax < endingWithHalf)
                {
                    Sum += maxBuildingLength / 2;
                }
                else
                {
                    Sum += maxBuildingLength;
                }

                if (Sum <= railLength)
                {
                    BuildingCountMin++;
                }


                Sum += minGapWidth;
            }




            // Starts from the smaller count, with at least one building even when no
            // maximum-length building fit.
            pointsCount = Math.Max(1, BuildingCountMin);
            endingWithHalf = Math.Min(endingWithHalf, pointsCount);
            var intervalCount = pointsCount - 1;
            // Length that fills the rail once the minimum gaps are taken out, capped at
            // maxBuildingLength; the divisor counts half-length ends as 0.5. Example: length 100,
            // 3 buildings, gap 5, no halves: (100 − 10) / 3 = 30.
            buildingLength = Math.Min(maxBuildingLength, ((railLength - (pointsCount - 1) * gapWidth) / (pointsCount - 0.5 * endingWithHalf)));
            if (intervalCount > 0)
            {
                // With more than one building, the gaps absorb whatever the capped length left
                // over, so buildings plus gaps span the whole rail.
                gapWidth = ((railLength - ((pointsCount - 0.5 * endingWithHalf) * buildingLength)) / intervalCount);
            }

            // Free length: the sum of the gaps when there are gaps, otherwise the space beside the
            // lone building.
            var testMinLineDuration = intervalCount > 0 ? gapWidth * intervalCount : railLength - (buildingLength * (pointsCount - 0.5 * endingWithHalf));
            // Adds buildings while the free length could hold one more minimum gap than there are
            // gaps now, or while a lone building halved at both ends leaves less than one minimum
            // gap. Example: length 100, min 20, max 60, gap 5 starts with one 60-long building and
            // 40 free. A second building gives min(60, 95 / 2) = 47.5 and 5 free, which ends the
            // loop.
            while (testMinLineDuration > minGapWidth * (intervalCount + 1) || (testMinLineDuration < minGapWidth && pointsCount == 1 && startWithHalfLength && endWithHalfLength))
            {
                // The count never grows past BuildingCountMax, the count at which minimum-length
                // buildings were still seen to fit.
                if (BuildingCountMax <= pointsCount)
                {
                    break;
                }


                pointsCount++;
                intervalCount++;

                // Recomputed from the flags because the earlier clamp to a single building may
                // have dropped a half end that the larger count can now hold.
                endingWithHalf = 0;
                if (startWithHalfLength)
                {
                    endingWithHalf++;
                }

                if (endWithHalfLength)
                {
                    endingWithHalf++;
                }

                endingWithHalf = Math.Min(endingWithHalf, pointsCount);
                // Gaps go back to the minimum and the length is re-derived. From here the free
                // length measured is everything left after the buildings, gaps included.
                gapWidth = minGapWidth;
                buildingLength = Math.Min(maxBuildingLength, ((railLength - intervalCount * gapWidth) / (pointsCount - 0.5 * endingWithHalf)));
                testMinLineDuration = railLength - buildingLength * (pointsCount - 0.5 * endingWithHalf);
            }

            // Whatever the buildings and gaps do not cover becomes tailSpan, clamped at zero. In
            // the 47.5 example: 100 − 95 − 5 = 0.
            var lineDuration = (pointsCount - 0.5 * endingWithHalf) * buildingLength;
            testMinLineDuration = gapWidth * intervalCount;
            var tailSpan = railLength - lineDuration - testMinLineDuration;
            if (tailSpan < 0)
            {
                tailSpan = 0;
            }


            // Slots that share the tail: every gap, plus each end that is not a half-length
            // building, since half ends sit flush on the rail ends. Example: 2 buildings with no
            // halves give 1 + 2 = 3 slots.
            var listHalf = intervalCount;
            if (!startWithHalfLength)
            {
                listHalf += 1;
            }

            if (!endWithHalfLength)
            {
                listHalf += 1;
            }


            // Zero when nothing is left over. The listHalf check covers a lone building halved at
            // both ends, which has no slots.
            var tailPerHalfBuilding = 0.0;
            if (tailSpan > 0 && listHalf > 0)
            {
                tailPerHalfBuilding = tailSpan / listHalf;
            }
            // Running sum of the jitters chosen so far.
            var jitter = 0.0;
            (double minBuilding, double maxBuilding, double buildingAddedSpacing, double jitter)[] CloseJitter = new (double minBuilding, double maxBuilding, double buildingAddedSpacing, double jitter)[pointsCount];
            // Seeded from the rail length, so the same length repeats the same jitters. Example:
            // length 100.004 gives seed ceil(10000.4) = 10001.
            var random = new Random((int)Math.Ceiling(polyline.GetLength() * 100));

            for (int i = 0; i < pointsCount; i++)
            {
                double factor = 1;
                // With one building and both flags set, the factor is still 0.5, not 0.25.
                if ((startWithHalfLength && i == 0) || (endWithHalfLength && i == pointsCount - 1))
                {
                    factor = 0.5;
                }

                CloseJitter[i].minBuilding = (minBuildingLength) * factor;
                CloseJitter[i].maxBuilding = (maxBuildingLength) * factor;
                CloseJitter[i].buildingAddedSpacing = (buildingLength) * factor;
            }

            // Picks each building's length change in order, keeping the running total within what
            // later buildings can still undo.
            for (int i = 0; i < pointsCount; i++)
            {
                double newJitterMax = 0.0;
                double newJitterMin = 0.0;
                // newJitterMax sums how far the later buildings can shrink, and newJitterMin how
                // far they can grow, each per building limited to ±jitterDistance.
                for (int j = i + 1; j < pointsCount; j++)
                {
                    newJitterMax += Math.Max(CloseJitter[j].minBuilding - CloseJitter[j].buildingAddedSpacing, -jitterDistance);
                    newJitterMin += Math.Min(CloseJitter[j].maxBuilding - CloseJitter[j].buildingAddedSpacing, +jitterDistance);
                }
                var thisIterationMinJitter = Math.Max(CloseJitter[i].minBuilding - CloseJitter[i].buildingAddedSpacing, -jitterDistance);
                var thisIterationMaxJitter = Math.Min(CloseJitter[i].maxBuilding - CloseJitter[i].buildingAddedSpacing, +jitterDistance);

                // Bounds this building so that the cumulative jitter plus what later buildings can
                // absorb can still return to zero. For the last building both sums are 0, so its
                // range closes on −jitter, cancelling the total when its own limits allow.
                var minJitter = Math.Max(thisIterationMinJitter, -jitter - newJitterMin);
                var maxJitter = Math.Min(thisIterationMaxJitter, -jitter - newJitterMax);


                // rNum lands in [0, 0.25) or [0.75, 1): the lower quarter is kept and the rest is
                // shifted up by 0.5. The jitter therefore sits near one end of its range, and the
                // middle half is never picked.
                var centerJitterVar = 1.0 / 2.0;
                var rNum = random.NextDouble() * centerJitterVar;
                if (rNum >= centerJitterVar / 2)
                {
                    rNum = rNum + (1 - centerJitterVar);
                }

                double newJitter = (maxJitter - minJitter) * rNum + minJitter;
                int sign = Math.Sign(newJitter);
                // Final clamp to ±jitterDistance. Example: a range of −3 to 3 with rNum 0.8 gives
                // −3 + 6 × 0.8 = 1.8.
                if (Math.Abs(newJitter) > jitterDistance)
                {
                    newJitter = jitterDistance * sign;
                }

                jitter += newJitter;
                CloseJitter[i].jitter = newJitter;
            }

            // A half-length start sits on the rail start; otherwise the first building is pushed
            // in by one tail share. Each gap also takes a share, so with no half ends one share is
            // left after the last building.
            var startingStep = startWithHalfLength ? 0 : tailPerHalfBuilding;
            gapWidth = gapWidth + tailPerHalfBuilding;
            var currentStep = startingStep + CloseJitter[0].buildingAddedSpacing + CloseJitter[0].jitter;
            // Parameters are stored in start/end pairs, one pair per building.
            List<double> parametersList = new List<double> { polyline.GetParameterAtLength(startingStep), polyline.GetParameterAtLength(currentStep) };
            for (int i = 1; i < pointsCount; i++)
            {
                currentStep = currentStep + gapWidth;
                parametersList.Add(polyline.GetParameterAtLength(currentStep));


                // Later buildings use the shared buildingLength, minus a half for a half-length
                // last building, matching the nominal values in CloseJitter.
                currentStep = currentStep + buildingLength;
                if (endWithHalfLength && i == pointsCount - 1)
                {
                    currentStep -= 0.5 * buildingLength;
                }

                currentStep += CloseJitter[i].jitter;
                // Jitter can push the end past the rail, so it is clamped to the rail length
                // before conversion.
                if (currentStep > railLength)
                {
                    currentStep = railLength;
                }

                parametersList.Add(polyline.GetParameterAtLength(currentStep));
            }



            // Each pair becomes one sub-polyline. The list always has an even count because every
            // building adds exactly two parameters.
            for (int i = 0; i < parametersList.Count; i += 2)
            {
                axe.Add(polyline.GetSubsegmentBetweenParameters(parametersList[i], parametersList[i + 1]));
            }


            return axe.Select(x => new BuildingAxis(x, buildingRail)).ToList();
        }

        /// <summary>
        /// Settings overload: same as GetLinear with no half-length ends.
        /// </summary>
        public static List<BuildingAxis> GetOpenCornersPerimeter(BuildingRail rail, BuildingSettings settings)
        {
            return GetOpenCornersPerimeter(rail, settings.BuildingLengthMinimum, settings.BuildingLengthMaximum, settings.BuildingGapWidth, settings.BuildingPlacementVariance);
        }

        /// <summary>
        /// Wraps a single GetLinear call with no half-length ends in a new list.
        /// </summary>
        public static List<BuildingAxis> GetOpenCornersPerimeter(BuildingRail rail, double minBuildingLength, double maxBuildingLength, double minGapLength, double jitterDistance)
        {
            List<BuildingAxis> result = new List<BuildingAxis>();
            result.AddRange(GetLinear(rail, minBuildingLength, maxBuildingLength, minGapLength, jitterDistance));
            return result;
        }

        /// <summary>
        /// Routes the settings to the rail-based GetClosedCornersPerimeter, using BuildingDepthNS
        /// as bay depth and RailPerimeterCornerAngleLimit as the corner angle.
        /// </summary>
        public static List<BuildingAxis> GetSmartSplitRail(BuildingRail rail, RailSettings railSettings, BuildingSettings buildingSettings)
        {
            return GetClosedCornersPerimeter(rail, buildingSettings.BuildingDepthNS, buildingSettings.BuildingLengthMinimum, buildingSettings.BuildingLengthMaximum, buildingSettings.BuildingGapWidth, buildingSettings.BuildingPlacementVariance, railSettings.RailPerimeterCornerAngleLimit);
        }

        /// <summary>
        /// Splits the rail at sharp bends and handles each piece by whether its ends meet a
        /// neighbour. Free pieces are filled with plain GetLinear; joined ends keep a corner stub
        /// with half-length buildings next to it. A cleaning pass first removes or trims pieces too
        /// short for this.
        /// </summary>
        public static List<BuildingAxis> GetClosedCornersPerimeter(BuildingRail rail, double bayDepth, double minBuildingLength, double maxBuildingLength, double minGapLength, double jitterDistance, double cornerAngleMin = Math.PI / 3.0)
        {

            // Forces min ≥ 1 and max more than a unit above it. When max ≤ min + 1, min takes the
            // old max and max becomes the old min + 1. Examples: min 10, max 8 becomes min 8, max
            // 11; min 10, max 10.5 becomes min 10.5, max 11.
            if (minBuildingLength < 1)
            {
                minBuildingLength = 1;
            }

            if (maxBuildingLength <= minBuildingLength + 1)
            {
                var tmp = minBuildingLength;
                minBuildingLength = maxBuildingLength;
                maxBuildingLength = tmp + 1;
            }

            minGapLength = Math.Abs(minGapLength);

            // The threshold passed is π − cornerAngleMin; with the default π/3 that is 2π/3.
            var splitRail = rail.Shape.SplitByAngleBetweenSegments(Math.PI - cornerAngleMin).ToList();

            // Each cleaning call changes at most one piece, so it repeats until a pass makes no
            // change. The corner angles below are computed only after this, because removals and
            // trims change which pieces touch.
            bool needCleaning = false;
            do
            {
                needCleaning = TryRemoveAnyShortSegmentBeforeSolvingClosedCornersPerimeter(splitRail, out splitRail, bayDepth, minBuildingLength, maxBuildingLength, minGapLength, jitterDistance, cornerAngleMin);
            } while (needCleaning);

            // Angle1 and Angle2 hold the corner angle at the start and end of each piece, or −1
            // when that end does not coincide with the neighbouring piece's end.
            var cornersAngleCalc = new (double Angle1, double Angle2)[splitRail.Count];

            for (int i = 0; i < splitRail.Count; i++)
            {

                var prevRailIndex = i - 1;
                var nextRailIndex = i + 1;

                // Neighbours wrap around, so the first and last pieces are compared with each
                // other; a single piece is its own neighbour.
                if (prevRailIndex < 0)
                {
                    prevRailIndex = splitRail.Count - 1;
                }

                if (nextRailIndex == splitRail.Count)
                {
                    nextRailIndex = 0;
                }

                // Ends are matched with ToleranceEquals, not exact equality.
                var curveSameTopo1 = splitRail[i].Points[0].ToleranceEquals(splitRail[prevRailIndex].Points.Last());
                var curveSameTopo2 = splitRail[i].Points.Last().ToleranceEquals(splitRail[nextRailIndex].Points[0]);


                var segments = splitRail[i].GetSegments();
                var line1 = splitRail[prevRailIndex].GetSegments().Last();
                var line2 = splitRail[nextRailIndex].GetSegments().First();


                var angle1 = curveSameTopo1 ? Line.CalculateAngle(line1, segments.First()) : -1;
                var angle2 = curveSameTopo2 ? Line.CalculateAngle(segments.Last(), line2) : -1;
                cornersAngleCalc[i] = (angle1, angle2);
            }


            var polyReturn = new List<Polyline>();
            for (int i = 0; i < splitRail.Count; i++)
            {
                var curveLength = splitRail[i].GetLength();
                // True when that end is free (angle −1), not when a corner is present.
                var haveToLeftCorner = cornersAngleCalc[i].Angle1 < 0;
                var haveToRightCorner = cornersAngleCalc[i].Angle2 < 0;

                // Stub kept at a joined start: half the bay depth over tan((π − angle) / 2).
                // Example: bay depth 12 and an angle of π/2 give tan(π/4) = 1, so the stub is 6.
                // The value is also computed for a free end, where it goes unused.
                var leftCornerSpacing = 0.5 * bayDepth / (Math.Tan(0.5 * (Math.PI - cornersAngleCalc[i].Angle1)));
                // Both ends free: the piece is filled like an open rail, or dropped when it is
                // under the minimum length.
                if (haveToLeftCorner && haveToRightCorner)
                {
                    if ((curveLength < minBuildingLength))
                    {
                        continue;
                    }

                    polyReturn.AddRange(GetLinear(new BuildingRail(splitRail[i], rail.Guid, rail.ParentGuid), minBuildingLength, maxBuildingLength, minGapLength, jitterDistance).Select(axis => axis.Shape).ToList());
                }
                else if (!haveToLeftCorner && !haveToRightCorner)
                {
                    var rightCornerSpacing = 0.5 * bayDepth / (Math.Tan(0.5 * (Math.PI - cornersAngleCalc[i].Angle2)));
                    double minLengthNeeded = leftCornerSpacing + rightCornerSpacing;

                    // The room left after both stubs decides the case. Under half a building plus
                    // a gap, the whole piece stays one axis. Under a full building plus a gap, it
                    // is cut short at one end. Otherwise the stubs and a half-ended row are laid.
                    // Example: length 40, stubs 6 and 6, min 20, gap 5 leave 28 ≥ 25, so the full
                    // split runs.
                    if (curveLength - minLengthNeeded < 0.5 * minBuildingLength + minGapLength)
                    {
                        polyReturn.Add(splitRail[i]);
                    }
                    else if (curveLength - minLengthNeeded < minBuildingLength + minGapLength)
                    {
                        // When the left stub is no larger, the start is kept and the piece runs
                        // from 0 to length − (right stub + gap); otherwise the start is cut off by
                        // the left stub plus a gap.
                        if (leftCornerSpacing <= rightCornerSpacing)
                        {
                            var keepRatio = rightCornerSpacing + minGapLength;
                            var param = splitRail[i].GetParameterAtLength(curveLength - keepRatio);
                            polyReturn.Add(splitRail[i].GetSubsegmentBetweenParameters(0.0, param));
                        }
                        else
                        {
                            var keepRatio = leftCornerSpacing + minGapLength;
                            var param = splitRail[i].GetParameterAtLength(keepRatio);
                            // Parameters run from 0 at the first vertex to Points.Count − 1 at the
                            // last, which is used here as the end parameter.
                            var lastParam = splitRail[i].Points.Count - 1;
                            polyReturn.Add(splitRail[i].GetSubsegmentBetweenParameters(param, lastParam));
                        }
                    }
                    else
                    {
                        // The stubs end exactly where the middle part begins and ends, and the
                        // half-length flags put the first and last axes flush with those points,
                        // so the pieces meet end to end before Polyline.JoinPolylines.
                        var param0 = splitRail[i].GetParameterAtLength(leftCornerSpacing);
                        var param1 = splitRail[i].GetParameterAtLength(curveLength - rightCornerSpacing);
                        var lastParam = splitRail[i].Points.Count - 1;
                        polyReturn.Add(splitRail[i].GetSubsegmentBetweenParameters(0.0, param0));
                        polyReturn.Add(splitRail[i].GetSubsegmentBetweenParameters(param1, lastParam));


                        var centerPolyline = splitRail[i].GetSubsegmentBetweenParameters(param0, param1);
                        polyReturn.AddRange(GetLinear(new BuildingRail(centerPolyline, rail.Guid, rail.ParentGuid), minBuildingLength, maxBuildingLength, minGapLength, jitterDistance, true, true).Select(axis => axis.Shape).ToList());

                    }
                }
                else if (!haveToLeftCorner)
                {
                    // Only the start is joined: a stub up to the left spacing, then a row starting
                    // with a half building. The stub is kept only if the row has at least one
                    // axis.
                    var param1 = splitRail[i].GetParameterAtLength(leftCornerSpacing);
                    var lastParam = splitRail[i].Points.Count - 1;
                    var linearAxis = GetLinear(new BuildingRail(splitRail[i].GetSubsegmentBetweenParameters(param1, lastParam), rail.Guid, rail.ParentGuid), minBuildingLength, maxBuildingLength, minGapLength, jitterDistance, true, false).Select(axis => axis.Shape).ToList();
                    if (linearAxis.Count > 0)
                    {
                        polyReturn.Add(splitRail[i].GetSubsegmentBetweenParameters(0.0, param1));
                        polyReturn.AddRange(linearAxis);
                    }
                }
                else if (!haveToRightCorner)
                {
                    // Only the end is joined: mirrors the case above, with the stub at the end and
                    // a half building last.
                    var rightCornerSpacing = 0.5 * bayDepth / (Math.Tan(0.5 * (Math.PI - cornersAngleCalc[i].Angle2)));
                    var param0 = splitRail[i].GetParameterAtLength(curveLength - rightCornerSpacing);
                    var lastParam = splitRail[i].Points.Count - 1;

                    var linearAxis = GetLinear(new BuildingRail(splitRail[i].GetSubsegmentBetweenParameters(0.0, param0), rail.Guid, rail.ParentGuid), minBuildingLength, maxBuildingLength, minGapLength, jitterDistance, false, true).Select(axis => axis.Shape).ToList();
                    if (linearAxis.Count > 0)
                    {
                        polyReturn.Add(splitRail[i].GetSubsegmentBetweenParameters(param0, lastParam));
                        polyReturn.AddRange(linearAxis);
                    }


                }

            }

            // Pieces are passed through Polyline.JoinPolylines before wrapping, and each axis is
            // built with the original rail rather than the split piece.
            return Polyline.JoinPolylines(polyReturn).Select(x => new BuildingAxis(x, rail)).ToList();
        }


        /// <summary>
        /// Runs one cleaning step on the split pieces and reports whether it changed anything. It
        /// edits and returns the same list object it was given, so the caller's list changes too.
        /// The first piece that fails its test is removed or trimmed, and the scan stops there.
        /// </summary>
        private static bool TryRemoveAnyShortSegmentBeforeSolvingClosedCornersPerimeter(List<Polyline> splitRail, out List<Polyline> cleaningResult, double bayDepth, double minBuildingLength, double maxBuildingLength, double minGapLength, double jitterDistance, double cornerAngleMin)
        {
            var polyReturn = splitRail;
            // An empty list needs no cleaning and would fail the indexing below.
            if (polyReturn.Count == 0)
            {
                cleaningResult = polyReturn;
                return false;
            }

            var cornersAngleCalc = new (double Angle1, double Angle2)[polyReturn.Count];

            for (int i = 0; i < polyReturn.Count; i++)
            {

                var prevRailIndex = i - 1;
                var nextRailIndex = i + 1;

                if (prevRailIndex < 0)
                {
                    prevRailIndex = polyReturn.Count - 1;
                }

                if (nextRailIndex == polyReturn.Count)
                {
                    nextRailIndex = 0;
                }

                var curveSameTopo1 = polyReturn[i].Points[0].ToleranceEquals(polyReturn[prevRailIndex].Points.Last());
                var curveSameTopo2 = polyReturn[i].Points.Last().ToleranceEquals(polyReturn[nextRailIndex].Points[0]);


                var segments = polyReturn[i].GetSegments();
                var line1 = polyReturn[prevRailIndex].GetSegments().Last();
                var line2 = polyReturn[nextRailIndex].GetSegments().First();


                var angle1 = curveSameTopo1 ? Line.CalculateAngle(line1, segments.First()) : -1;
                var angle2 = curveSameTopo2 ? Line.CalculateAngle(segments.Last(), line2) : -1;
                cornersAngleCalc[i] = (angle1, angle2);
            }


            int[] sortedArrayIndex = Enumerable.Range(0, splitRail.Count).ToArray();
            // Array.Sort with a keys array orders the indices by piece length, ascending.
            Array.Sort(splitRail.Select(r => r.GetLength()).ToArray(), sortedArrayIndex);

            List<int> indexToBeTest = new List<int> { 0, splitRail.Count - 1 };//try first
            // Indices 0 and last appear twice in this order; a repeated index just repeats the
            // same test.
            indexToBeTest.AddRange(sortedArrayIndex);//then try shorter to solve
            sortedArrayIndex = indexToBeTest.ToArray();
            bool needCleaning = false;
            foreach (var i in sortedArrayIndex)
            {
                var curveLength = polyReturn[i].GetLength();
                var haveToLeftCorner = cornersAngleCalc[i].Angle1 < 0;
                var haveToRightCorner = cornersAngleCalc[i].Angle2 < 0;

                var leftCornerSpacing = 0.5 * bayDepth / (Math.Tan(0.5 * (Math.PI - cornersAngleCalc[i].Angle1)));
                // Both ends free: removed only when it cannot hold one minimum-length building.
                if (haveToLeftCorner && haveToRightCorner)
                {
                    if ((curveLength < minBuildingLength))
                    {
                        //not enought long to held a single rail and need to remove the rail
                        polyReturn.RemoveAt(i);
                        needCleaning = true;
                        break;
                    }

                    continue;
                }
                else if (!haveToLeftCorner && !haveToRightCorner)
                {
                    var rightCornerSpacing = 0.5 * bayDepth / (Math.Tan(0.5 * (Math.PI - cornersAngleCalc[i].Angle2)));
                    double minLengthNeeded = leftCornerSpacing + rightCornerSpacing;

                    // Same thresholds as the solving loop, except that a piece too short for a
                    // stubbed row is removed instead of kept whole.
                    if (curveLength - minLengthNeeded < 0.5 * minBuildingLength + minGapLength)
                    {
                        polyReturn.RemoveAt(i);
                        needCleaning = true;
                        break;
                    }
                    else if (curveLength - minLengthNeeded < minBuildingLength + minGapLength)
                    {
                        // After a trim the cut end no longer touches its neighbour, so the next
                        // pass sees it as free and the piece falls into a one-ended case.
                        if (leftCornerSpacing <= rightCornerSpacing)
                        {
                            var keepRatio = rightCornerSpacing + minGapLength;
                            var param = polyReturn[i].GetParameterAtLength(curveLength - keepRatio);
                            polyReturn[i] = polyReturn[i].GetSubsegmentBetweenParameters(0.0, param);
                            needCleaning = true;
                            break;
                        }
                        else
                        {
                            var keepRatio = leftCornerSpacing + minGapLength;
                            var param = polyReturn[i].GetParameterAtLength(keepRatio);
                            var lastParam = polyReturn[i].Points.Count - 1;
                            polyReturn[i] = polyReturn[i].GetSubsegmentBetweenParameters(param, lastParam);
                            needCleaning = true;
                            break;
                        }
                    }
                    continue;
                }
                else if (!haveToLeftCorner)
                {
                    var param1 = polyReturn[i].GetParameterAtLength(leftCornerSpacing);
                    var lastParam = polyReturn[i].Points.Count - 1;
                    // A trial GetLinear run with a new Guid and Guid.Empty as ids, since only the
                    // count of axes is used; if it places nothing, the piece is removed.
                    var accu = GetLinear(new BuildingRail(polyReturn[i].GetSubsegmentBetweenParameters(param1, lastParam), Guid.NewGuid(), Guid.Empty), minBuildingLength, maxBuildingLength, minGapLength, jitterDistance, true, false).Select(rail => rail.Shape).ToList();
                    if (accu.Count == 0)
                    {
                        polyReturn.RemoveAt(i);
                        needCleaning = true;
                        break;
                    }
                }
                else if (!haveToRightCorner)
                {
                    var rightCornerSpacing = 0.5 * bayDepth / (Math.Tan(0.5 * (Math.PI - cornersAngleCalc[i].Angle2)));
                    var param0 = polyReturn[i].GetParameterAtLength(curveLength - rightCornerSpacing);
                    var lastParam = polyReturn[i].Points.Count - 1;

                    var linearAxis = GetLinear(new BuildingRail(polyReturn[i].GetSubsegmentBetweenParameters(0.0, param0), Guid.NewGuid(), Guid.Empty), minBuildingLength, maxBuildingLength, minGapLength, jitterDistance, false, true).Select(rail => rail.Shape).ToList();
                    if (linearAxis.Count == 0)
                    {
                        polyReturn.RemoveAt(i);
                        needCleaning = true;
                        break;
                    }

                }

            }
            cleaningResult = polyReturn;
            return needCleaning;
        }


        /// <summary>
        /// Parcel overload: derives rails with BuildingRailSolver.SolveByLinearSegments and fills
        /// each with GetLinear, with no half-length ends and no corner handling.
        /// </summary>
        public static List<BuildingAxis> GetOpenCornersPerimeter(Parcel parcel, double bayDepth, double minBuildingLength, double maxBuildingLength, double minGapLength, double jitterDistance, double linearAxisAngleTreshold = 2.6179938779914944)
        {
            List<BuildingRail> rails = BuildingRailSolver.SolveByLinearSegments(parcel, bayDepth, minGapLength, linearAxisAngleTreshold);


            List<BuildingAxis> result = new List<BuildingAxis>();

            foreach (BuildingRail rail in rails)
            {
                result.AddRange(GetLinear(rail, minBuildingLength, maxBuildingLength, minGapLength, jitterDistance));
            }

            return result;
        }

        /// <summary>
        /// Parcel overload of the corner solver. Rails come from SolveByLinearSegments with
        /// cornerAngleMax (default π/3 × 2.25 = 3π/4). There is no cleaning pass, and the one-ended
        /// cases keep their stub even when GetLinear returns nothing.
        /// </summary>
        public static List<BuildingAxis> GetClosedCornersPerimeter(Parcel parcel, double bayDepth, double minBuildingLength, double maxBuildingLength, double minGapLength, double jitterDistance, double cornerAngleMin = Math.PI / 3.0, double cornerAngleMax = Math.PI / 3.0 * 2.25)
        {

            if (minBuildingLength < 1)
            {
                minBuildingLength = 1;
            }

            if (maxBuildingLength <= minBuildingLength + 1)
            {
                var tmp = minBuildingLength;
                minBuildingLength = maxBuildingLength;
                maxBuildingLength = tmp + 1;
            }

            minGapLength = Math.Abs(minGapLength);

            var initRailLinear = BuildingRailSolver.SolveByLinearSegments(parcel, bayDepth, minGapLength, cornerAngleMax);

            if (initRailLinear.Count == 1)//to solve end to end corner with closed perimeter
            {
                // Copies the points and overwrites the last with the first, closing the shape
                // without adding a vertex: A, B, C, D becomes A, B, C, A.
                List<Point> pointsCloned = new List<Point>();
                foreach (var point in initRailLinear[0].Shape.Points)
                {
                    pointsCloned.Add(point);
                }

                pointsCloned[pointsCloned.Count - 1] = pointsCloned[0];

                Polyline tempAlteredShape = new Polyline(pointsCloned);
                var segmentAltered = tempAlteredShape.GetSegments();
                // The closed shape replaces the rail only when the angle between its last and
                // first segments is at most cornerAngleMax.
                if (Line.CalculateAngle(segmentAltered.Last(), segmentAltered.First()) <= cornerAngleMax)
                {
                    initRailLinear[0] = new BuildingRail(tempAlteredShape, initRailLinear[0].Guid, initRailLinear[0].ParentGuid);
                }
            }

            // Pieces from all rails share one list, so the wrap-around neighbour test also
            // compares the last piece of one rail with the first piece of the next.
            var splitRail = initRailLinear.SelectMany(rail => rail.Shape.SplitByAngleBetweenSegments(Math.PI - cornerAngleMin)).ToList();



            var cornersAngleCalc = new (double Angle1, double Angle2)[splitRail.Count];

            for (int i = 0; i < splitRail.Count; i++)
            {

                var prevRailIndex = i - 1;
                var nextRailIndex = i + 1;

                if (prevRailIndex < 0)
                {
                    prevRailIndex = splitRail.Count - 1;
                }

                if (nextRailIndex == splitRail.Count)
                {
                    nextRailIndex = 0;
                }

                var curveSameTopo1 = splitRail[i].Points[0].ToleranceEquals(splitRail[prevRailIndex].Points.Last());
                var curveSameTopo2 = splitRail[i].Points.Last().ToleranceEquals(splitRail[nextRailIndex].Points[0]);


                var segments = splitRail[i].GetSegments();
                var line1 = splitRail[prevRailIndex].GetSegments().Last();
                var line2 = splitRail[nextRailIndex].GetSegments().First();


                var angle1 = curveSameTopo1 ? Line.CalculateAngle(line1, segments.First()) : -1;
                var angle2 = curveSameTopo2 ? Line.CalculateAngle(segments.Last(), line2) : -1;
                cornersAngleCalc[i] = (angle1, angle2);
            }


            var polyReturn = new List<Polyline>();
            for (int i = 0; i < splitRail.Count; i++)
            {
                var curveLength = splitRail[i].GetLength();
                var haveToLeftCorner = cornersAngleCalc[i].Angle1 < 0;
                var haveToRightCorner = cornersAngleCalc[i].Angle2 < 0;

                var leftCornerSpacing = 0.5 * bayDepth / (Math.Tan(0.5 * (Math.PI - cornersAngleCalc[i].Angle1)));
                if (haveToLeftCorner && haveToRightCorner)
                {
                    if ((curveLength < minBuildingLength))
                    {
                        continue;
                    }

                    polyReturn.AddRange(GetLinear(new BuildingRail(splitRail[i], parcel), minBuildingLength, maxBuildingLength, minGapLength, jitterDistance).Select(rail => rail.Shape).ToList());
                }
                else if (!haveToLeftCorner && !haveToRightCorner)
                {
                    var rightCornerSpacing = 0.5 * bayDepth / (Math.Tan(0.5 * (Math.PI - cornersAngleCalc[i].Angle2)));
                    double minLengthNeeded = leftCornerSpacing + rightCornerSpacing;

                    if (curveLength - minLengthNeeded < 0.5 * minBuildingLength + minGapLength)
                    {
                        polyReturn.Add(splitRail[i]);
                    }
                    else if (curveLength - minLengthNeeded < minBuildingLength + minGapLength)
                    {
                        if (leftCornerSpacing <= rightCornerSpacing)
                        {
                            var keepRatio = rightCornerSpacing + minGapLength;
                            var param = splitRail[i].GetParameterAtLength(curveLength - keepRatio);
                            polyReturn.Add(splitRail[i].GetSubsegmentBetweenParameters(0.0, param));
                        }
                        else
                        {
                            var keepRatio = leftCornerSpacing + minGapLength;
                            var param = splitRail[i].GetParameterAtLength(keepRatio);
                            var lastParam = splitRail[i].Points.Count - 1;
                            polyReturn.Add(splitRail[i].GetSubsegmentBetweenParameters(param, lastParam));
                        }
                    }
                    else
                    {
                        var param0 = splitRail[i].GetParameterAtLength(leftCornerSpacing);
                        var param1 = splitRail[i].GetParameterAtLength(curveLength - rightCornerSpacing);
                        var lastParam = splitRail[i].Points.Count - 1;
                        polyReturn.Add(splitRail[i].GetSubsegmentBetweenParameters(0.0, param0));
                        polyReturn.Add(splitRail[i].GetSubsegmentBetweenParameters(param1, lastParam));


                        var centerPolyline = splitRail[i].GetSubsegmentBetweenParameters(param0, param1);
                        polyReturn.AddRange(GetLinear(new BuildingRail(centerPolyline, parcel), minBuildingLength, maxBuildingLength, minGapLength, jitterDistance, true, true).Select(rail => rail.Shape).ToList());

                    }
                }
                else if (!haveToLeftCorner)
                {
                    var param1 = splitRail[i].GetParameterAtLength(leftCornerSpacing);
                    var lastParam = splitRail[i].Points.Count - 1;
                    // Unlike the rail-based overload, the stub is added before, and regardless of,
                    // the GetLinear result.
                    polyReturn.Add(splitRail[i].GetSubsegmentBetweenParameters(0.0, param1));
                    var linearAxis = GetLinear(new BuildingRail(splitRail[i].GetSubsegmentBetweenParameters(param1, lastParam), parcel), minBuildingLength, maxBuildingLength, minGapLength, jitterDistance, true, false).Select(rail => rail.Shape).ToList();
                    polyReturn.AddRange(linearAxis);
                }
                else if (!haveToRightCorner)
                {
                    var rightCornerSpacing = 0.5 * bayDepth / (Math.Tan(0.5 * (Math.PI - cornersAngleCalc[i].Angle2)));
                    var param0 = splitRail[i].GetParameterAtLength(curveLength - rightCornerSpacing);
                    var lastParam = splitRail[i].Points.Count - 1;

                    polyReturn.Add(splitRail[i].GetSubsegmentBetweenParameters(param0, lastParam));
                    var linearAxis = GetLinear(new BuildingRail(splitRail[i].GetSubsegmentBetweenParameters(0.0, param0), parcel), minBuildingLength, maxBuildingLength, minGapLength, jitterDistance, false, true).Select(rail => rail.Shape).ToList();
                    polyReturn.AddRange(linearAxis);


                }

            }

            // Axes here are built with the parcel rather than a rail.
            return Polyline.JoinPolylines(polyReturn).Select(x => new BuildingAxis(x, parcel)).ToList();
        }
    }
}
