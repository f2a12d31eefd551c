/*
 * Builds three fixed BuildingMass samples from hard-coded data. Each is a closed footprint
 * Polyline whose last point repeats the first, plus the four-value list {5, 3.5, 3.5, 4} and a
 * pair of Guids. Each call constructs new objects and no state is shared, so the methods can be
 * called in any order.
 */
using NextDesignerElements;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;

namespace NextDesignerConnector.DataModels.DummyData
{
    public class DummyBuildingMass
    {
        /// <summary>
        /// Footprint is a 10 by 10 square at the origin, built with the two-argument Point
        /// constructor. Tracing (0,0), (0,10), (10,10), (10,0) and back gives a signed shoelace
        /// area of -100, so the ring runs clockwise in a Y-up plane.
        /// </summary>
        public static BuildingMass CreateBox()
        {
            var polyline = new Polyline(new List<Point>()
            {
                new Point(0,0),
                new Point(0,10),
                new Point(10,10),
                new Point(10,0),
                new Point(0,0),
            });                       

            // The list sums to 16. CreateWith1Level passes this same list and the same two Guids,
            // so the two masses carry identical ids.
            return new BuildingMass(polyline, new List<double>() { 5, 3.5, 3.5, 4 }, Guid.Parse("661a65de-345d-4dda-8880-0a0f23b248c2"), Guid.Parse("43d3aebd-d498-4925-bdce-1522425d50bb"));
        }

        /// <summary>
        /// Irregular six-vertex footprint with explicit zero Z. The seventh point repeats the first
        /// to close the ring.
        /// </summary>
        public static BuildingMass CreateWith1Level()
        {
            var polyline = new Polyline(new List<Point>()
            {
                new Point(21.145114999999997, 9.606542, 0),
                new Point(19.224744,6.615517 ,0),
                new Point(14.239478999999998 ,10.434337 ,0 ),
                new Point(7.801639999999999, 0.650365 ,0),
                new Point(6.270232000000001, 5.870615 ,0),
                new Point(13.117859, 15.427266, 0),
                new Point(21.145114999999997, 9.606542, 0),
            });

            return new BuildingMass(polyline, new List<double>() { 5, 3.5, 3.5, 4 }, Guid.Parse("661a65de-345d-4dda-8880-0a0f23b248c2"), Guid.Parse("43d3aebd-d498-4925-bdce-1522425d50bb"));
        } 
        
        public static BuildingMass CreateWith5Levels()
        {
            // Four-vertex footprint closed by repeating (-9.923557, 6.171807). The spaced "-
            // 7.654038" and "- 9.923557" are still unary minus, so both values are negative.
            var polyline = new Polyline(new List<Point>()

                {

                    new Point(
                        -9.923557,
                        6.171807,
                        0
                        ),

                    new Point(
                        6.545465,
                        - 7.654038,
                        0
                        ),

                    new Point(
                        1.055791,
                        -10.195554,
                        0
                        ),
                    new Point(
                        -18.463049,
                        6.57845,
                        0
                        ),

                    new Point(
                        - 9.923557,
                        6.171807,
                        0),
                });

                // Reuses the four-value list from the other samples but has its own Guid pair.
                return new BuildingMass(polyline, new List<double>() { 5, 3.5, 3.5, 4 }, Guid.Parse("0bec2278-11cf-471f-a4ce-033a49e4eff5"), Guid.Parse("8f77a4c2-f5aa-4f55-bc0f-0639353e1c6d"));
        }
    }
}
