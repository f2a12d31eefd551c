/*
 * Converts the geometry library's meshes, points, vectors, lines and polylines into WPF Media3D
 * and Helix Toolkit objects for display. The point overload does the coordinate copy that the
 * other overloads build on. The list overloads wrap one child visual per item under an empty
 * parent LinesVisual3D.
 */
using HelixToolkit.Wpf;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerWPF.HelixToolkitExtentions;
using System.Collections.Generic;
using HelixPoint3DCollection = System.Windows.Media.Media3D.Point3DCollection;
using MND = System.Windows.Media.Media3D;
using HelixPoint3D = System.Windows.Media.Media3D.Point3D;

namespace NextDesignerWPF.Converters
{
    public static class NextdesignerGeometryHelixExtension
    {
        /// <summary>
        /// Builds the WPF mesh with texture coordinates and normals switched off, then computes
        /// normals from the finished triangles with MeshGeometryHelper.CalculateNormals, so shading
        /// comes only from that last step.
        /// </summary>
        public static MND.MeshGeometry3D ToWPF(this Mesh mesh)
        {
            var hHelper = new NextDesignerHelixMeshBuilder(false, false, false)
            {
                TextureCoordinates = null,
                Normals = null
            };
            hHelper.AddNextdesignerMesh(mesh, false);
            var result = hHelper.ToMesh(false);
            MeshGeometryHelper.CalculateNormals(result);

            return result;
        }

        public static HelixPoint3DCollection ToWPF(this List<Point> points)
        {
            var result = new HelixPoint3DCollection();
            foreach (var point in points)
            {
                result.Add(point.ToWPF());
            }

            return result;
        }
        public static HelixPoint3D ToWPF(this Point point)
        {
            return new HelixPoint3D(point.X, point.Y, point.Z);
        }

        public static MND.Vector3D ToWPF(this Vector vector)
        {
            return new MND.Vector3D(vector.X, vector.Y, vector.Z);
        }

        public static LinesVisual3D ToWPF(this Polyline polyline)
        {
            var pipe = new LinesVisual3D();
            var segmentPoints = new HelixPoint3DCollection();
            // LinesVisual3D draws each consecutive pair of points as one segment, so inner
            // vertices are added twice: points A, B, C become A, B, B, C, giving two segments. A
            // polyline with fewer than two points yields an empty collection.
            for (int i = 0; i + 1 < polyline.Points.Count; i++)
            {
                segmentPoints.Add(polyline.Points[i].ToWPF());
                segmentPoints.Add(polyline.Points[i + 1].ToWPF());
            }
            pipe.Points = segmentPoints;
            pipe.Color = System.Windows.Media.Colors.Black;
            pipe.Thickness = 3;
            return pipe;
        }
        public static LinesVisual3D ToWPF(this Line line)
        {
            var pipe = new LinesVisual3D();

            var points = new List<Point>();
            points.Add(line.StartPoint);
            points.Add(line.EndPoint);

            pipe.Points = points.ToWPF();
            pipe.Color = System.Windows.Media.Colors.Black;
            // Single lines are drawn at thickness 1, thinner than the 3 used for polylines.
            pipe.Thickness = 1;
            return pipe;
        }

        public static LinesVisual3D ToWPF(this List<Line> lines)
        {
            // The parent adds no points of its own; each line becomes a separate child visual.
            var result = new LinesVisual3D();
            foreach (var line in lines)
            {
                result.Children.Add(line.ToWPF());
            }
            return result;
        }

        public static LinesVisual3D ToWPF(this List<Polyline> polylines)
        {
            var result = new LinesVisual3D();
            foreach (var polyline in polylines)
            {
                result.Children.Add(polyline.ToWPF());
            }
            return result;
        }


        
        
    }
}
