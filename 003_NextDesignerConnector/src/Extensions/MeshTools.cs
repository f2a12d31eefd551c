/*
 * Builds a north-arrow mesh. A flat outline has its tip at (0,1), base corners at x = ±0.5 and a
 * notch rising to y = 0.2. The outline is closed, then extruded 0.15 upward into a capped solid.
 */
using System.Collections.Generic;
using NextDesignerGeometry.Geometry;
using CallaNex.Buildings.Kernel.Extensions;

namespace NextDesignerConnector.Extensions;

public class MeshTools
{
    public static Mesh GetNorthArrow()
    {
        var pg = new Polyline(new List<Point>()
        {
            new Point(-0.5, 0, 0),
            new Point(0, 0.2, 0),
            new Point(0.5, 0, 0),
            new Point(0, 1, 0)
        });
        pg.Close();
        return pg.ExtrudePolylineAndCap(new Vector(0, 0, 0.15));
    }
}
