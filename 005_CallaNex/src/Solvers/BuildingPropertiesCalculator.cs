using NextDesignerAnalysis.Daylight;
using NextDesignerElements;
using NextDesignerElements.Enums;
using CallaNex.Config.Settings;
using CallaNex.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Solvers
{
    public static class BuildingPropertiesCalculator
    {
        public static bool VerifyBuildingZoneHeightLimits(BuildingZone buildingZone, out int actualMaxFloorCount, out string explanation)
        {
            explanation = "";

            #region BUILDING HEIGHT INFO: DEFAULTS

            int buildingMinFloorCount = 3; //3 for residential, 50 for office high rise
            int buildingMaxFloorCount = 5;
            double buildingGroundFloorHeight = 2.8;
            double buildingRegularFloorHeight = 2.8;
            double buildingTopFloorHeight = 2.8;

            #endregion BUILDING HEIGHT INFO: DEFAULTS

            // Overwrites the defaults above even when it returns false, because its out parameters
            // then carry its own 2.8 m heights and the zone's level start.
            TryReadBuildingHeightPropertiesFromBuildingZone(buildingZone, out buildingMinFloorCount, out buildingMaxFloorCount,
                out buildingGroundFloorHeight, out buildingRegularFloorHeight, out buildingTopFloorHeight, out double wideBuildingWidth, out double narrowBuildingWidth);

            double buildingRoofHeight = 0;

            if (buildingZone.RoofType == RoofType.Flat)
            {
                buildingRoofHeight = buildingZone.BuildingAtticHeight;
            }
            else
            {
                var (pitchLowerDeg, pitchUpperDeg) = CalculatePitchesPerBuildingOrientation(buildingZone);
                // Under 5° the roof is treated as flat and the attic height is used instead of a
                // ridge height.
                if (Math.Max(pitchUpperDeg, pitchLowerDeg) < 5.0)
                {
                    buildingRoofHeight = buildingZone.BuildingAtticHeight;
                }
                else
                {
                    // Ridge height of a symmetric gable is tan(pitch)·depth/2. Example: 30° over a
                    // depth of 12 gives about 3.46. The higher of the two orientations is used.
                    var roofLevelUpperRHR = Math.Tan(pitchUpperDeg.ToRadians()) * 0.5 * (buildingZone.BuildingDepthNS.GetAverage());
                    buildingRoofHeight = Math.Max(Math.Tan(pitchLowerDeg.ToRadians()) * 0.5 * (buildingZone.BuildingDepthEW.GetAverage()), roofLevelUpperRHR);
                }
            }

            actualMaxFloorCount = CalculateMaximumFloorCount(buildingRoofHeight, buildingGroundFloorHeight, buildingRegularFloorHeight, buildingTopFloorHeight,
                buildingZone.MaxRelativeBuildingHeight, buildingZone.MaxEavesHeight, buildingMaxFloorCount);

            // A non-positive minimum always fails, even when floors would fit.
            if (buildingMinFloorCount <= 0 || actualMaxFloorCount <= 0)
            {
                explanation = "Not able to achieve minimum floor count with the given limits.";
                return false;
            }
            if (actualMaxFloorCount >= buildingMinFloorCount)
            {
                return true;
            }
            explanation = "Not able to achieve minimum floor count with the given limits.";
            return false;
        }

        /// <summary>
        /// Counts how many levels fit under the height limits. The first level is the ground floor, the second is the top floor, and all further levels are regular levels.
        /// </summary>
        /// <param name="roofHeight">Height of the roof on top of the levels [m].</param>
        /// <param name="groundFloorHeight">Height of the ground level [m].</param>
        /// <param name="regularFloorHeight">Height of a regular level [m].</param>
        /// <param name="topFloorHeight">Height of the top level [m].</param>
        /// <param name="maxRelativeHeight">Maximum total building height including the roof [m]; NaN for no limit.</param>
        /// <param name="maxEavesHeight">Maximum height of the levels without the roof [m]; NaN for no limit.</param>
        /// <param name="floorCountLimit">The maximum number of levels to consider.</param>
        /// <returns>The number of levels that fit within the limits.</returns>
        public static int CalculateMaximumFloorCount(double roofHeight, double groundFloorHeight, double regularFloorHeight, double topFloorHeight, double maxRelativeHeight, double maxEavesHeight, int floorCountLimit)
        {
            int floorCount = 0;
            double buildingHeight = roofHeight;
            // Levels stack as ground, then top, then regular floors, so adding a floor inserts a
            // regular level below the top. Example: roof 1, heights 3/3/3, limit 10: three floors
            // give 10 and a fourth would exceed it, so the result is 3.
            for (int level = 0; level < floorCountLimit; level++)
            {
                if (level == 0) { buildingHeight += groundFloorHeight; }
                else if (level == 1) { buildingHeight += topFloorHeight; }
                else { buildingHeight += regularFloorHeight; }

                bool exceedsRelativeHeight = !double.IsNaN(maxRelativeHeight) && buildingHeight > maxRelativeHeight;
                // The eaves check leaves out the roof, which is only counted in the relative
                // height.
                bool exceedsEavesHeight = !double.IsNaN(maxEavesHeight) && buildingHeight - roofHeight > maxEavesHeight;
                // The loop stops at the first floor that breaks a limit; floor heights are all
                // added, so later floors cannot fit either. NaN disables a limit, and a
                // floorCountLimit of 0 or less returns 0.
                if (exceedsRelativeHeight || exceedsEavesHeight) { break; }

                floorCount++;
            }
            return floorCount;
        }

        /// <summary>
        /// Attempts to identify the building level heights per type. The algorithm assumes the first given height is the ground floor, the second is the regular/standard level, and the third is the top floor (a single given height is used for all of them).
        /// </summary>
        /// <param name="buildingZone">The selected building zone to seek build information within.</param>
        /// <param name="minFloorCount">The minimum number of levels the building may have (lowered to <paramref name="maxFloorCount"/> if that is smaller).</param>
        /// <param name="maxFloorCount">The maximum number of levels the building may have.</param>
        /// <param name="groundFloorHeight">Height of the ground level of the building [m].</param>
        /// <param name="regularFloorHeight">Height of the regular (a.k.a. standard, a.k.a. typical) level of the building [m].</param>
        /// <param name="topFloorHeight">The height of the top level of the building [m].</param>
        /// <param name="wideBuildingWidth">The average North-South building depth.</param>
        /// <param name="narrowBuildingWidth">The average East-West building depth.</param>
        /// <returns>True if the new values have been identified and written to <paramref name="minFloorCount"/>, <paramref name="maxFloorCount"/>, <paramref name="groundFloorHeight"/>, <paramref name="regularFloorHeight"/>, and <paramref name="topFloorHeight"/>; false otherwise.</returns>
        public static bool TryReadBuildingHeightPropertiesFromBuildingZone (BuildingZone buildingZone, out int minFloorCount, out int maxFloorCount, out double groundFloorHeight, out double regularFloorHeight, out double topFloorHeight, out double wideBuildingWidth, out double narrowBuildingWidth)
        {
            // Assign defaults
            
            minFloorCount = buildingZone.BuildingNumberOfLevels.Start;
            // The maximum starts equal to the minimum, so on a false return both equal the zone's
            // level start.
            maxFloorCount = minFloorCount;
            double currSegmentHeight = 2.8;
            double wallSegmentHeight = 2.8;
            double roofSegmentHeight = 2.8;
            narrowBuildingWidth = 13;  
            wideBuildingWidth = 16;
            groundFloorHeight = regularFloorHeight = topFloorHeight = 2.8;

            // Verify/extract actual values
            if (buildingZone.BuildingLevelHeights == null) { return false; }
            if (buildingZone.BuildingLevelHeights.Count == 0) { return false; }
            
            // With one or two heights only the first is used; a second value alone is ignored.
            if (buildingZone.BuildingLevelHeights.Count < 3)
            {
                currSegmentHeight = buildingZone.BuildingLevelHeights[0];
                wallSegmentHeight = buildingZone.BuildingLevelHeights[0];
                roofSegmentHeight = buildingZone.BuildingLevelHeights[0];
            }
            else
            {
                currSegmentHeight = buildingZone.BuildingLevelHeights[0];
                wallSegmentHeight = buildingZone.BuildingLevelHeights[1];
                roofSegmentHeight = buildingZone.BuildingLevelHeights[2];
            }
            groundFloorHeight = currSegmentHeight;
            regularFloorHeight = wallSegmentHeight;
            topFloorHeight = roofSegmentHeight;

            #region Building Max Floors
            // The count is ground plus top plus as many regular floors as fit under the limit
            // after the attic, hence +2. Example: limit 15, attic 1, heights 3/3/3: floor(8/3)+2 =
            // 4. The result is capped by the zone's level end.
            maxFloorCount = !double.IsNaN(buildingZone.MaxRelativeBuildingHeight)
                ? Math.Min(buildingZone.BuildingNumberOfLevels.End, (int)Math.Floor((buildingZone.MaxRelativeBuildingHeight - buildingZone.BuildingAtticHeight - currSegmentHeight - roofSegmentHeight) / wallSegmentHeight) + 2)
                : buildingZone.BuildingNumberOfLevels.End;
            // Keeps min ≤ max, so height limits can lower the minimum floor count.
            if (maxFloorCount < minFloorCount) { minFloorCount = maxFloorCount; }
            #endregion
            #region Roof Pitch
            wideBuildingWidth = buildingZone.BuildingDepthNS.GetAverage();
            narrowBuildingWidth = buildingZone.BuildingDepthEW.GetAverage();
            #endregion

            return true;
        }

        /// <summary>
        /// Calculates the lower and upper pitch value for <paramref name="buildingZone"/>'s pitch range, given <paramref name="buildingZone"/>'s orientation.
        /// </summary>
        /// <param name="buildingZone">The selected building zone to seek build information within.</param>
        /// <returns>The lower and upper pitch for <paramref name="buildingZone"/>'s pitch range, <b>in this order</b>, also given <paramref name="buildingZone"/>'s orientation.</returns>
        public static (double, double) CalculatePitchesPerBuildingOrientation (BuildingZone buildingZone)
        {
            return CalculatePitchesPerBuildingOrientation(buildingZone.BuildingDepthEW.GetAverage(), buildingZone.BuildingDepthNS.GetAverage(), buildingZone.RoofPitch.Start, buildingZone.RoofPitch.End);
        }

        /// <summary>
        /// Calculates the lower and upper pitch value for the given pitch range, given the building's orientation.
        /// </summary>
        /// <param name="buildingDepthEW">Building input depth from East to West.</param>
        /// <param name="buildingDepthNS">Building input depth from North to South.</param>
        /// <param name="minPitchDegrees">Minimum pitch, in degrees (between 0.0f and 90.0f).</param>
        /// <param name="maxPitchDegrees">Maximum pitch, in degrees (between 0.0f and 90.0f).</param>
        /// <returns>The lower and upper pitch for the pitch range, <b>in this order</b>, also given the building's orientation.</returns>
        public static (double, double) CalculatePitchesPerBuildingOrientation(double buildingDepthEW, double buildingDepthNS, double minPitchDegrees, double maxPitchDegrees)
        {
            //Degrees to radians
            double minPitch = minPitchDegrees / 180.0 * Math.PI;
            double maxPitch = maxPitchDegrees / 180.0 * Math.PI;

            // Naming is inverted: "Max" derives from the minimum pitch. Each value is a ridge
            // height, tan(pitch)·depth/2.
            double roofHeightMaxNSwall = Math.Tan(minPitch) * 0.5 * buildingDepthNS;
            double roofHeightMinNSwall = Math.Tan(maxPitch) * 0.5 * buildingDepthNS;
            double roofHeightMaxEWwall = Math.Tan(minPitch) * 0.5 * buildingDepthEW;
            double roofHeightMinEWwall = Math.Tan(maxPitch) * 0.5 * buildingDepthEW;

            //Start range of possible pitches
            var rangeOfAcceptableNSRoofPitches = new Interval1D(roofHeightMaxNSwall, roofHeightMinNSwall);
            var rangeOfAcceptableEWRoofPitches = new Interval1D(roofHeightMaxEWwall, roofHeightMinEWwall);
            double normPitchDegreesUpper = minPitch;
            double minRoofHeightSurface = Math.Min(roofHeightMinNSwall, roofHeightMinEWwall);
            // Both start as the same value and are always overwritten by one of the branches
            // below.
            double maxRoofHeightSurface = Math.Min(roofHeightMinNSwall, roofHeightMinEWwall);

            // When the ridge-height ranges overlap, one height is shared by both walls. It is the
            // larger start, meaning the higher of the two minimum-pitch heights.
            if (Interval1D.DoOverlap(rangeOfAcceptableEWRoofPitches, rangeOfAcceptableNSRoofPitches))
            {
                minRoofHeightSurface = Math.Max(rangeOfAcceptableEWRoofPitches.Start, rangeOfAcceptableNSRoofPitches.Start);
                maxRoofHeightSurface = minRoofHeightSurface;
            }
            else
            {
                // With no overlap, heights are picked by which depth is larger; only the ternary,
                // not geometry, ties NS and EW here.
                minRoofHeightSurface = buildingDepthNS > buildingDepthEW ? roofHeightMinEWwall : roofHeightMaxEWwall;
                maxRoofHeightSurface = buildingDepthNS > buildingDepthEW ? roofHeightMaxNSwall : roofHeightMinNSwall;
            }

            // Converts the chosen heights back to pitches over each depth, so equal heights give
            // different pitches when the depths differ. A depth of 0 gives a division by zero.
            double pitchDegreesLower = (Math.Atan(2 * minRoofHeightSurface / buildingDepthEW)).ToDegrees();
            normPitchDegreesUpper = (Math.Atan(2 * maxRoofHeightSurface / buildingDepthNS)).ToDegrees();

            return (pitchDegreesLower, normPitchDegreesUpper);
        }

        /// <summary>
        /// Calculates the ensemble of optimal pitches for the input buildings, wall segment by wall-segment, in accordance with the parameters therein available.
        /// </summary>
        /// <param name="outline">The subject building footprint outline.</param>
        /// <param name="axis">The subject building axis.</param>
        /// <param name="otherOutlines">The outlines of adjacent building footprints.</param>
        /// <param name="daylightRequirements">The subject daylight requirements.</param>
        /// <param name="buildingSettings">The subject buildings' settings.</param>
        /// <param name="forHipRoof">Is the optimization sought the results of a hip roof?</param>
        /// <returns></returns>
        public static List<double> CalculatePitchesPerSlope(Polyline outline, Polyline axis, List<Polyline> otherOutlines, DaylightCustom daylightRequirements, BuildingSettings buildingSettings, bool forHipRoof)
        {
            //-2. Initiate result value
            List<double> pitches = new double[outline.GetSegmentsCount()].ToList();

            //-1. Calculate / extract defaults
            var (pitchDegreesLower, normPitchDegreesUpper) = CalculatePitchesPerBuildingOrientation((double)buildingSettings.BuildingDepthEW, (double)buildingSettings.BuildingDepthNS, (double)buildingSettings.BuildingRoofPitchMinimumDeg, (double)buildingSettings.BuildingRoofPitchMaximumDeg);

            //0. Enumerate all footprint segments (used for further computation).
            var outlineSegments = outline.GetSegments();
            for (int currSegmentIdx = 0; currSegmentIdx < outlineSegments.Count; currSegmentIdx++)
            {
                Line currSegment = outlineSegments[currSegmentIdx];

                //1. Compute current wall segment as a "roof surface goes this way" line (exception: if the current segment is gable roof surface, or a hip roof surface being considered right above another footprint).
                if (forHipRoof)
                {
                    // 90° marks a vertical wall with no slope, used against neighbouring
                    // footprints so nothing overhangs them.
                    if (IsAdjacentWallSegment(currSegmentIdx, outlineSegments, otherOutlines))
                    {
                        pitches[currSegmentIdx] = 90.0d;
                        continue;
                    }
                    else if (IsGableWallSegment(currSegmentIdx, outlineSegments, axis) || IsTinyStaircaseSegment(currSegmentIdx, outlineSegments))
                    {
                        // A quarter turn about the vertical through the midpoint, so the daylight
                        // test uses the direction across this segment instead of along it.
                        currSegment = currSegment.GetRotated(new Ray(currSegment.GetMiddlePoint(), Vector.CreateZUnit()), Math.PI / 2.0);
                    }
                }
                else
                {
                    // Outside hip mode, gables and staircase bays are also made vertical, and
                    // adjacency is checked after the gable test.
                    if (IsGableWallSegment(currSegmentIdx, outlineSegments, axis) || IsAdjacentWallSegment(currSegmentIdx, outlineSegments, otherOutlines) || IsStaircaseSegment(currSegmentIdx, outlineSegments))
                    {
                        pitches[currSegmentIdx] = 90.0d;
                        continue;
                    }
                    else if (IsTinyStaircaseSegment(currSegmentIdx, outlineSegments))
                    {
                        currSegment = currSegment.GetRotated(new Ray(currSegment.GetMiddlePoint(), Vector.CreateZUnit()), Math.PI / 2.0);
                    }
                }
                //2. Request wall daylight direction ranges
                //3. Walls within the daylight directions get the upper pitch, all others the lower pitch.
                if (daylightRequirements.DoesContain(currSegment, out var outputArcs))
                {
                    pitches[currSegmentIdx] = normPitchDegreesUpper;
                }
                else
                {
                    pitches[currSegmentIdx] = pitchDegreesLower;
                }
            }
            
            return pitches.ToList();
        }


        #region Extensions
        private static bool IsStaircaseSegment(int segment, List<Line> outlineSegments)
        {
            //Length association
            var (lenCurr, lenPrev, lenNext) = (outlineSegments[segment].GetLength(), outlineSegments[Mod(segment - 1, outlineSegments.Count)].GetLength(), outlineSegments[Mod(segment + 1, outlineSegments.Count)].GetLength());
            // A long segment between two short ones: length 3–7 flanked by 0.3–1.2 on both sides.
            // Thresholds are in model units.
            if (lenCurr >= 3.0 && lenCurr <= 7.0)
            {
                if (lenPrev >= 0.3 && lenPrev <= 1.2)
                {
                    if (lenNext >= 0.3 && lenNext <= 1.2)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool IsTinyStaircaseSegment(int segment, List<Line> outlineSegments)
        {
            //Length association
            var (lenCurr, lenPrev, lenNext) = (outlineSegments[segment].GetLength(), outlineSegments[Mod(segment - 1, outlineSegments.Count)].GetLength(), outlineSegments[Mod(segment + 1, outlineSegments.Count)].GetLength());
            // Only the segment's own length is tested; the neighbour lengths are computed but not
            // used.
            if (lenCurr >= 0.3 && lenCurr <= 1.2)
            {
                return true;
            }
            return false;
        }

        private static bool IsGableWallSegment(int segment, List<Line> outlineSegments, Polyline axis)
        {
            double tolerance = 0.1;

            Line currLine = outlineSegments[segment];
            // A segment whose midpoint lies within 0.1 of the axis counts as a gable end.
            if (axis.GetDistanceTo(currLine.GetMiddlePoint()) < tolerance) { return true; }

            return false;
        }

        private static bool IsAdjacentWallSegment(int segment, List<Line> outlineSegments, List<Polyline> otherOutlines)
        {
            double tolerance = 0.1;

            Line currLine = outlineSegments[segment];
            Point midPt = currLine.GetMiddlePoint();
            if (otherOutlines.Any(outline => outline.GetDistanceTo(midPt) < tolerance)) { return true; }

            return false;
        }

        private static int Mod(int index, int count)
        {
            // C# % keeps the sign of the dividend, so -1 % 5 is -1; adding count gives 4 and wraps
            // the previous index.
            int ret = index % count;
            if (ret < 0) { return ret + count; }
            return ret;
        }
        #endregion
    }
}
