// Stands in for IxMilia.Dxf.Entities: the DXF entities NextDesigner reads and writes (line, polyline, lightweight polyline, spline).
using System.Collections.Generic;
using System.Linq;

namespace IxMilia.Dxf.Entities
{
    public enum DxfEntityType { Line, Polyline, LwPolyline, Spline }

    public abstract class DxfEntity
    {
        public abstract DxfEntityType EntityType { get; }
        public string Layer { get; set; } = "0";
    }

    public class DxfLine : DxfEntity
    {
        public override DxfEntityType EntityType => DxfEntityType.Line;
        public DxfPoint P1 { get; set; }
        public DxfPoint P2 { get; set; }
    }

    public class DxfVertex
    {
        public DxfPoint Location { get; set; }
    }

    public class DxfPolyline : DxfEntity
    {
        public override DxfEntityType EntityType => DxfEntityType.Polyline;
        public IList<DxfVertex> Vertices { get; } = new List<DxfVertex>();
        public bool IsClosed { get; set; }
        public bool Is3DPolygonMesh { get; set; }
        public bool IsPolyfaceMesh { get; set; }
    }

    public class DxfLwPolylineVertex
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class DxfLwPolyline : DxfEntity
    {
        public DxfLwPolyline(IEnumerable<DxfLwPolylineVertex> vertices) { Vertices = vertices.ToList(); }
        public override DxfEntityType EntityType => DxfEntityType.LwPolyline;
        public IList<DxfLwPolylineVertex> Vertices { get; }
        public bool IsClosed { get; set; }
    }

    public class DxfControlPoint
    {
        public DxfControlPoint(DxfPoint point, double weight) { Point = point; Weight = weight; }
        public DxfPoint Point { get; set; }
        public double Weight { get; set; }
    }

    /// <summary>
    /// This stub keeps no knot values, unlike IxMilia's DxfSpline, which has a KnotValues list;
    /// Load drops group 40 and Save writes clamped uniform knots instead.
    /// </summary>
    public class DxfSpline : DxfEntity
    {
        public override DxfEntityType EntityType => DxfEntityType.Spline;
        public IList<DxfControlPoint> ControlPoints { get; } = new List<DxfControlPoint>();
        public int DegreeOfCurve { get; set; } = 3;
        public bool IsClosed { get; set; }
    }
}
