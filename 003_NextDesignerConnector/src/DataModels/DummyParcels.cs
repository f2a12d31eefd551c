/*
 * Supplies one fixed sample parcel from hard-coded data: CreateComplex wraps the outline built by
 * GetComplex, together with two constant Guid values, into a new Parcel. Nothing is cached, so
 * each call builds a fresh parcel and polyline.
 */
using System;
using System.Collections.Generic;
using NextDesignerElements;
using NextDesignerGeometry.Geometry;

namespace NextDesignerConnector.DataModels
{
    public static class DummyParcels
    {
        /// <summary>
        /// Creates a complex parcel.
        /// </summary>
        public static Parcel CreateComplex()
        {
            // The Guid strings are parsed on every call, so parcels from repeated calls share the
            // same two Guid values.
            return new Parcel(GetComplex(), Guid.Parse( "2e140720-2cc3-43e0-bf1d-579bba9df0c0"),Guid.Parse( "fbe684e8-560c-4855-978b-eea534e58955"));
        }

        /// <summary>
        /// Complex parcel outline.
        /// </summary>
        private static Polyline GetComplex()
        {
            // Sixteen points, all with z = 0 and the last repeating the first, so the outline is a
            // closed ring of fifteen vertices in the XY plane.
            return new Polyline(new List<Point>
            {
                new Point(-19.31615, -7.940527, 0),
                new Point(-12.974497, 7.762613, 0),
                new Point(-6.129539, 1.118977, 0),
                new Point(-3.61301, 8.869886, 0),
                new Point(3.433271, 6.152035, 0),
                new Point(-1.801109, 2.22625, 0),
                new Point(10.781535, 2.024927, 0),
                new Point(9.170956, -5.122015, 0),
                new Point(3.533932, -6.229287, 0),
                new Point(1.218725, -1.498213, 0),
                new Point(-2.405076, -5.62532, 0),
                new Point(5.647816, -14.382841, 0),
                new Point(-8.646068, -10.960362, 0),
                new Point(-19.31615, -18.71127, 0),
                new Point(-25.758464, -15.18813, 0),
                new Point(-19.31615, -7.940527, 0)
            });
        }
    }
}
