// Stands in for HelixToolkit.Wpf's Visual3DHelper, Viewport3DHelper, MeshGeometryHelper and MaterialHelper, built on WPF's Media3D.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class Visual3DHelper
    {
        /// <summary>
        /// Union of the visuals' content and descendant boxes, each in its parent's space; lights add
        /// nothing, so only geometry counts.
        /// </summary>
        public static Rect3D FindBounds(IEnumerable<Visual3D> visuals)
        {
            var bounds = Rect3D.Empty;
            foreach (var visual in visuals)
            {
                var box = VisualTreeHelper.GetDescendantBounds(visual);
                if (!box.IsEmpty && visual.Transform != null)
                {
                    box = visual.Transform.TransformBounds(box);
                }
                bounds.Union(box);
            }
            return bounds;
        }
    }

    public static class Viewport3DHelper
    {
        public class HitResult
        {
            public Visual3D Visual { get; set; }
            public Model3D Model { get; set; }
            public MeshGeometry3D Mesh { get; set; }
            public Point3D Position { get; set; }
            public double Distance { get; set; }
        }

        /// <summary>
        /// Every mesh under the given point of the viewport, nearest first.
        /// </summary>
        public static IList<HitResult> FindHits(Viewport3D viewport, Point position)
        {
            var hits = new List<HitResult>();
            VisualTreeHelper.HitTest(viewport, null, result =>
            {
                if (result is RayMeshGeometry3DHitTestResult hit)
                {
                    hits.Add(new HitResult { Visual = hit.VisualHit as Visual3D, Model = hit.ModelHit, Mesh = hit.MeshHit, Position = hit.PointHit, Distance = hit.DistanceToRayOrigin });
                }
                return HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(position));
            return hits.OrderBy(h => h.Distance).ToList();
        }
    }

    public static class MeshGeometryHelper
    {
        /// <summary>
        /// Vertex normals from the triangles: each face adds its area-weighted normal to its corners.
        /// The mesh itself is left as it is.
        /// </summary>
        public static Vector3DCollection CalculateNormals(MeshGeometry3D mesh)
        {
            var positions = mesh.Positions;
            var indices = mesh.TriangleIndices;
            var normals = new Vector3D[positions.Count];
            for (int i = 0; i + 2 < indices.Count; i += 3)
            {
                int a = indices[i], b = indices[i + 1], c = indices[i + 2];
                var n = Vector3D.CrossProduct(positions[b] - positions[a], positions[c] - positions[a]);
                normals[a] += n;
                normals[b] += n;
                normals[c] += n;
            }

            var result = new Vector3DCollection(normals.Length);
            foreach (var n in normals)
            {
                var unit = n;
                if (unit.Length > 0)
                {
                    unit.Normalize();
                }
                result.Add(unit);
            }
            return result;
        }
    }

    public static class MaterialHelper
    {
        /// <summary>
        /// A frozen diffuse material in the colour, with a faint highlight; opacity 1 is opaque.
        /// </summary>
        public static Material CreateMaterial(Color color, double opacity = 1)
        {
            var material = new MaterialGroup();
            material.Children.Add(new DiffuseMaterial(new SolidColorBrush(color) { Opacity = opacity }));
            material.Children.Add(new SpecularMaterial(new SolidColorBrush(Color.FromArgb((byte)(255 * Math.Clamp(opacity, 0, 1)), 40, 40, 40)), 40));
            material.Freeze();
            return material;
        }
    }
}
