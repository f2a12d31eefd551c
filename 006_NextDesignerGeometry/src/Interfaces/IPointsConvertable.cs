/*
 * Contract for types that can produce their geometry as a list of points.
 */
using NextDesignerGeometry.Geometry;
using System.Collections.Generic;

namespace NextDesignerGeometry.Interfaces
{
    public interface IPointsConvertable
    {
        List<Point> ToPoints();
    }
}
