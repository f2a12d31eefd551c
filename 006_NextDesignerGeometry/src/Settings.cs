using System.Collections.Generic;
using System.Linq;

namespace NextDesignerGeometry
{
    /// <summary>
    /// Shared numeric settings read by the geometry code; the constants are compile-time and the
    /// rendering values are mutable statics that affect every later call in the process.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Tolerance is used in comparements to equal zero in geometric CAD calculations.
        /// In meter scale it means 1/100 of millimeter
        /// </summary>
        public const double Tolerance = 1e-4;

        /// <summary>
        /// Angle tolernace is used for comparisons to equal zero - in radians.
        /// This means that tolerance equals 0.1 degree
        /// </summary>
        public const double AngleTolerance = 0.0017453292519943296;

        /// <summary>
        /// Miter limit in mitered offset corners for polylines
        /// This is a maximum distance for multiplier that can be used in PolylineOffsetMethod.MITER
        /// </summary>
        public const double MiterLimit = 2.00375e+7;

        /// <summary>
        /// Radius for cylinder for mesh when rendering line
        /// </summary>
        public static double LineRenderRadius = 0.1;

        /// <summary>
        /// Number of faces for cylinder when rendering line
        /// </summary>
        public static int LineRenderDiscretization = 5;

        /// <summary>
        /// Radius for spheres when rendering points (to mark start/end of bigger geometries)
        /// </summary>
        public static double PointRenderRadius = 0.2;

        /// <summary>
        /// Stack discretization for spheres when rendering points (to mark start/end of bigger geometries)
        /// </summary>
        public static int PointRenderStackDiscretization = 4;

        /// <summary>
        /// Slide discretization for spheres when rendering points (to mark start/end of bigger geometries)
        /// </summary>
        public static int PointRenderSliceDiscretization = 8;

        /// <summary>
        /// Tolerance for polyline offset - when using PolylineOffsetMethod.RAW
        /// we need to use PolylineOffsetHierarchy value to determine if we offset polyline into 
        /// empty space od we cannot do that and we create hierarchy from polylines (e.g. create holes in polylines - interior spaces)
        /// </summary>
        public const double PolylineOffsetHierarchy = 0.1;
    }
}
