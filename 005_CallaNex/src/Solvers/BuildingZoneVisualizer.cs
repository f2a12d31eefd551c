/*
 * Builds schematic polylines for previewing a building zone: two cross sections side by side, one
 * with the north–south depth and pitch and one with the east–west ones, and a sample parcel
 * division of a rectangle. The cross-section path reads height properties and checks height
 * limits, returning null if either fails, before the drawing helper outputs outer outlines
 * followed by per-floor interior regions. The division path runs a grid split and then a further
 * split per grid cell through ParcelSolver and returns only the boundaries.
 */
using NextDesignerElements;
using NextDesignerElements.Enums;
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerMathematics.Converters;
using CallaNex.Config.Parameters;

namespace CallaNex.Solvers
{
    /// <summary>
    /// Class with some visualization functions used in Input of BuildingZone
    /// </summary>
    public static class BuildingZoneVisualizer
    {
        /// <summary>
        /// Draw cross section scheme of a BuildingZone. Consider rotated BuildingZone barriers and building roofs
        /// </summary>
        /// <param name="buildingZone">Building Zone</param>
        /// <param name="schemeOrigin">Position of building cross scheme</param>
        /// <returns>Collection of Polyline</returns>
        public static List<Polyline> CreateCrossSectionScheme(BuildingZone buildingZone, Point schemeOrigin)
        {
            var result = new List<Polyline>();

            // If the height properties cannot be read, null is returned rather than an empty list.
            var valid = BuildingPropertiesCalculator.TryReadBuildingHeightPropertiesFromBuildingZone(buildingZone, out int groundFloors, out int residentialFloors, out double firstFloorHeight, out double regularFloorHeight, out double lastFloorHeight, out double buildingDepthEW, out double buildingDepthNS);

            if (!valid)
                return null;

            // The limits check overwrites residentialFloors, so the floor count drawn is the one
            // it outputs; on failure null is returned and the message is not used.
            var limitsOk = BuildingPropertiesCalculator.VerifyBuildingZoneHeightLimits(buildingZone, out residentialFloors, out string limitsFailMessage);

            if (!limitsOk)
                return null;

            var floorCount = residentialFloors;
            var roofType = buildingZone.RoofType;
            var roofPitchNS = 0.0;
            var roofPitchEW = 0.0;

            // Flat roofs keep both pitches at zero, which sends the drawing helper into its flat
            // branch.
            if (roofType != RoofType.Flat)
            {
                (double pitchNS, double pitchEW) = BuildingPropertiesCalculator.CalculatePitchesPerBuildingOrientation(buildingZone);
                roofPitchNS = pitchNS;
                roofPitchEW = pitchEW;
            }

            var crossSectionNSPolylines = DrawCrossSection(schemeOrigin, buildingDepthNS, firstFloorHeight, regularFloorHeight, lastFloorHeight, floorCount, roofPitchNS, buildingZone.BuildingAtticHeight);
            // The EW section starts 1.5 times the NS depth to the right, leaving a gap of half
            // that depth; e.g. NS depth 12 puts the second origin 18 along X.
            var crossSectionEWPolylines = DrawCrossSection(schemeOrigin + new Vector(buildingDepthNS * 1.5, 0, 0), buildingDepthEW, firstFloorHeight, regularFloorHeight, lastFloorHeight, floorCount, roofPitchEW, buildingZone.BuildingAtticHeight);

            result.AddRange(crossSectionNSPolylines);
            result.AddRange(crossSectionEWPolylines);

            return result;
        }

        public static List<Polyline> CreateParcelDivisionScheme(BuildingZone buildingZone, Point schemeOrigin, double zoneXSize, double zoneYSize)
        {
            // The rectangle spans zoneXSize by zoneYSize from schemeOrigin in X and Y.
            var insideOfBound = new Polyline(new List<Point> { new Point(schemeOrigin.X, schemeOrigin.Y),
                        new Point(schemeOrigin.X + zoneXSize, schemeOrigin.Y),
                        new Point(schemeOrigin.X + zoneXSize, schemeOrigin.Y + zoneYSize),
                        new Point(schemeOrigin.X, schemeOrigin.Y + zoneYSize)});
            insideOfBound.Close();
            var zoneBoundaru = new Parcel(insideOfBound, Guid.NewGuid(), Guid.Empty);

            var angle = buildingZone.BuildingOrientationAngle;
            var angleDeviation = new ParcelDivisionAngleDeviation().ValueDefault;
            var widthMinMax = 70d;
            var depthMinMax = 40d;
            var testParcels = new List<Parcel>();

            // The rectangle is split into grid cells at the zone's orientation angle with 70 and
            // 40 as the size pair, then each cell is split again using the default angle deviation
            // and maximum parcel area.
            var gridParcels = ParcelSolver.SolveByGrid(zoneBoundaru, angle, (widthMinMax, depthMinMax), 0.5, 0.5);

            foreach(var parc in gridParcels)
            {
                testParcels.AddRange(ParcelSolver.SolveBySplit(parc, angle, 2, 5, angleDeviation, new ParcelAreaMaximum().ValueDefault));
            }
            return testParcels.Select(x => x.Boundary).ToList();
        }

		#region Private_Methods

		/// <param name="width">Residential floor area section width</param>
		/// <param name="groundFloorHeight">First Floor height</param>
		/// <param name="regularFloorHeight">Regular Floor height</param>
		/// <param name="topFloorHeight">Last Floor height</param>
		/// <param name="floorCount">Floor count of the building</param>
		/// <param name="roofPitchDegrees">Pitch of roof in degrees</param>
		/// <param name="atticHeight">Height of attic in the building</param>
		/// <param name="wallThickness">Thickness of the walls</param>
		private static List<Polyline> DrawCrossSection(Point origin, double width, double groundFloorHeight, double regularFloorHeight, double topFloorHeight, int floorCount, double roofPitchDegrees, double atticHeight, double wallThickness = 0.4)
        {
            // Draws in XY with X across the building and Y upward: the outline with a
            // wallThickness-deep base below origin.Y, then the interior regions left after cutting
            // out each intermediate floor slab.
            var resultPolylines = new List<Polyline>();

            // Total height: one floor uses the ground height, two add the top floor, more add
            // regular floors between; e.g. 4 floors at 4, 3 and 3.5 give 4 + 3.5 + 2·3 = 13.5.
            double floor0Height = 0;

            if (floorCount == 1)
            {
                floor0Height = groundFloorHeight;
            }
            else if (floorCount == 2)
            {
                floor0Height = groundFloorHeight + topFloorHeight;
            }
            else
            {
                floor0Height = groundFloorHeight + topFloorHeight + (floorCount - 2) * regularFloorHeight;
            }

            var areaPolylinesNet = new List<Polyline>();

            #region RoofType == RoofType.Flat
            // The branch depends on pitch, not roof type: any pitch under 5 degrees is drawn flat
            // with parapets.
            if (roofPitchDegrees < 5)
            {
                var polylinesOuter = new Polyline(new List<Point>() { new Point(origin.X, origin.Y - wallThickness),
                                                                      new Point(origin.X + width, origin.Y - wallThickness),
                                                                      new Point(origin.X + width, origin.Y + floor0Height),
                                                                      new Point(origin.X, origin.Y + floor0Height)});
                polylinesOuter.Close();

                // This inner offset is the net interior that floor slabs are later cut out of.
                var polylinesInner = polylinesOuter.CreateInternalOffsetForClosed(wallThickness);

                // The attic parapet walls are placed on top of the building, relative to origin.Y.
                var polylineWalls_1 = new Polyline(new List<Point>() { new Point(origin.X, origin.Y + floor0Height - 0.5 * wallThickness),
                                                                       new Point(origin.X + wallThickness, origin.Y + floor0Height - 0.5 * wallThickness),
                                                                       new Point(origin.X + wallThickness, origin.Y + floor0Height + atticHeight),
                                                                       new Point(origin.X, origin.Y + floor0Height + atticHeight)});
                polylineWalls_1.Close();
                var polylineWalls_2 = polylineWalls_1.Clone();
                polylineWalls_2.Move(new Vector(width - wallThickness, 0, 0));


                // Each parapet starts half a wall thickness below the roof line so it overlaps the
                // outline; only union[0] is kept as the outline.
                var union = Polyline.CalculateRegionsUnion(new List<Polyline>() { polylinesOuter, polylineWalls_1, polylineWalls_2 });

                var singleGround = union[0];

                resultPolylines.Add(singleGround);
                areaPolylinesNet.Add(polylinesInner);
            }
            #endregion

            #region RoofType != RoofType.Flat
            else
            {
                // Ridge height is half the width times tan of the pitch converted from degrees;
                // e.g. width 12 at 30° gives about 3.46, with the ridge at mid-width.
                double roofHeight = 0.5 * width * Math.Tan(roofPitchDegrees.ToRadians());

                var polylineBuildingOuter = new Polyline(new List<Point>() { new Point(origin.X, origin.Y - wallThickness),
                                                                             new Point(origin.X + width, origin.Y - wallThickness),
                                                                             new Point(origin.X + width, origin.Y + floor0Height),
                                                                             new Point(origin.X + 0.5 * width, origin.Y + floor0Height + roofHeight),
                                                                             new Point(origin.X, origin.Y + floor0Height)});
                polylineBuildingOuter.Close();

                var polylineBuildingInner = polylineBuildingOuter.CreateInternalOffsetForClosed(wallThickness);

                resultPolylines.Add(polylineBuildingOuter);
                areaPolylinesNet.Add(polylineBuildingInner);
            }
            #endregion



            // A slab tops every floor but the last, the first after the ground height and each
            // later one a regular height higher; topFloorHeight only enters through the total
            // height.
            var floorPolylineNet = origin.Y;

            for (int i = 0; i < floorCount - 1; i++)
            {
                if (i == 0)
                {
                    floorPolylineNet = floorPolylineNet + groundFloorHeight;
                }
                else
                {
                    floorPolylineNet = floorPolylineNet + regularFloorHeight;
                }

                // The slab spans from half a wall inside each outer face, past the inner outline a
                // full wall inside, so the difference cuts the interior completely.
                var floorBase = new Polyline(new List<Point>() { new Point(origin.X + 0.5 * wallThickness, floorPolylineNet - wallThickness),
                                                                 new Point(origin.X + width - 0.5 * wallThickness, floorPolylineNet - wallThickness),
                                                                 new Point(origin.X + width - 0.5 * wallThickness, floorPolylineNet),
                                                                 new Point(origin.X + 0.5 * wallThickness, floorPolylineNet)});
                floorBase.Close();

                // Subtract floor slab
                var nextFloorAndUpperFloors = new List<Polyline>();

                foreach(var item in areaPolylinesNet)
                {
                    // Subtracting each slab from every current region splits the interior into one
                    // region per floor.
                    nextFloorAndUpperFloors.AddRange(Polyline.CalculateRegionsDifference(item, floorBase));
                }

                areaPolylinesNet = nextFloorAndUpperFloors;
            }

		// Outlines come first in the result, then the interior floor regions.
		resultPolylines.AddRange(areaPolylinesNet);
		return resultPolylines;

		#endregion
	}
    }
}
