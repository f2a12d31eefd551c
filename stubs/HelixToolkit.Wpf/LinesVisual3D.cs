// Stands in for HelixToolkit.Wpf's LinesVisual3D: line segments from point pairs, drawn as thin square tubes.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// Points[0]-Points[1], Points[2]-Points[3], ... are the segments. The tubes live in model
    /// space: Thickness 1 is WorldPerThickness units across, whatever the zoom.
    /// </summary>
    public class LinesVisual3D : ModelVisual3D
    {
        public const double WorldPerThickness = 0.02;

        public static readonly DependencyProperty PointsProperty = Register(nameof(Points), typeof(Point3DCollection), null);
        public static readonly DependencyProperty ColorProperty = Register(nameof(Color), typeof(Color), Colors.Black);
        public static readonly DependencyProperty ThicknessProperty = Register(nameof(Thickness), typeof(double), 1.0);

        public Point3DCollection Points
        {
            get => (Point3DCollection)GetValue(PointsProperty);
            set => SetValue(PointsProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public double Thickness
        {
            get => (double)GetValue(ThicknessProperty);
            set => SetValue(ThicknessProperty, value);
        }

        private static DependencyProperty Register(string name, Type type, object defaultValue)
        {
            return DependencyProperty.Register(name, type, typeof(LinesVisual3D), new UIPropertyMetadata(defaultValue, (d, e) => ((LinesVisual3D)d).Rebuild()));
        }

        private void Rebuild()
        {
            var points = Points;
            if (points == null || points.Count < 2)
            {
                Content = null;
                return;
            }

            var mesh = new MeshGeometry3D { Positions = new Point3DCollection(), TriangleIndices = new Int32Collection() };
            // HelixToolkit's LinesVisual3D takes Thickness in screen pixels and rebuilds its lines
            // as the camera moves, so they keep their width on screen; this stub scales Thickness
            // into fixed model units.
            var half = Thickness * WorldPerThickness / 2;
            for (int i = 0; i + 1 < points.Count; i += 2)
            {
                AddTube(mesh, points[i], points[i + 1], half);
            }

            // Emissive keeps the colour visible whatever the lights; diffuse keeps black lines black.
            var brush = new SolidColorBrush(Color);
            var material = new MaterialGroup();
            material.Children.Add(new DiffuseMaterial(brush));
            material.Children.Add(new EmissiveMaterial(brush));
            Content = new GeometryModel3D(mesh, material) { BackMaterial = material };
        }

        private static void AddTube(MeshGeometry3D mesh, Point3D a, Point3D b, double half)
        {
            var along = b - a;
            if (along.Length == 0)
            {
                return;
            }

            var u = Vector3D.CrossProduct(along, Math.Abs(along.Z) < 0.9 * along.Length ? new Vector3D(0, 0, 1) : new Vector3D(1, 0, 0));
            var v = Vector3D.CrossProduct(along, u);
            u.Normalize();
            v.Normalize();
            u *= half;
            v *= half;
            int start = mesh.Positions.Count;
            foreach (var offset in new[] { u + v, u - v, -u - v, -u + v })
            {
                mesh.Positions.Add(a + offset);
                mesh.Positions.Add(b + offset);
            }
            for (int k = 0; k < 4; k++)
            {
                int i = start + 2 * k, j = start + 2 * ((k + 1) % 4);
                foreach (var index in new[] { i, i + 1, j + 1, i, j + 1, j })
                {
                    mesh.TriangleIndices.Add(index);
                }
            }
        }
    }
}
