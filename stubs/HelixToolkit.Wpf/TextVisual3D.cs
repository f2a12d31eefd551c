// Stands in for HelixToolkit.Wpf's TextVisual3D and BillboardTextVisual3D: text on a quad in the scene, the billboard one turned to the camera.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// Black text on Background, centred on Position, Height model units tall and as wide as the
    /// text needs. It reads along +X and stands up along +Z. FontSize and FontWeight set how the
    /// text is drawn into the quad.
    /// </summary>
    public class TextVisual3D : ModelVisual3D
    {
        public static readonly DependencyProperty TextProperty = Register(nameof(Text), typeof(string), null);
        public static readonly DependencyProperty PositionProperty = Register(nameof(Position), typeof(Point3D), new Point3D());
        public static readonly DependencyProperty HeightProperty = Register(nameof(Height), typeof(double), 1.0);
        public static readonly DependencyProperty BackgroundProperty = Register(nameof(Background), typeof(Brush), null);
        public static readonly DependencyProperty FontSizeProperty = Register(nameof(FontSize), typeof(double), 12.0);
        public static readonly DependencyProperty FontWeightProperty = Register(nameof(FontWeight), typeof(FontWeight), FontWeights.Normal);

        protected Vector3D TextDirection = new Vector3D(1, 0, 0);
        protected Vector3D UpDirection = new Vector3D(0, 0, 1);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Point3D Position { get => (Point3D)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public double Height { get => (double)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontWeight FontWeight { get => (FontWeight)GetValue(FontWeightProperty); set => SetValue(FontWeightProperty, value); }

        private static DependencyProperty Register(string name, Type type, object defaultValue)
        {
            return DependencyProperty.Register(name, type, typeof(TextVisual3D), new UIPropertyMetadata(defaultValue, (d, e) => ((TextVisual3D)d).Rebuild()));
        }

        protected void Rebuild()
        {
            if (string.IsNullOrEmpty(Text))
            {
                Content = null;
                return;
            }

            // The font family is fixed and the text brush is always black in this stub, whereas
            // HelixToolkit's TextVisual3D takes them from its FontFamily and Foreground
            // properties.
            var typeface = new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal, FontWeight, FontStretches.Normal);
            var text = new FormattedText(Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, Math.Max(FontSize, 1), Brushes.Black, 1.0);
            var area = new Rect(0, 0, Math.Max(text.WidthIncludingTrailingWhitespace, 1), Math.Max(text.Height, 1));
            var drawing = new DrawingGroup();
            drawing.Children.Add(new GeometryDrawing(Background ?? Brushes.Transparent, null, new RectangleGeometry(area)));
            drawing.Children.Add(new GeometryDrawing(Brushes.Black, null, text.BuildGeometry(new Point())));

            var across = TextDirection;
            var up = UpDirection;
            across.Normalize();
            up.Normalize();
            across *= Height * area.Width / area.Height / 2;
            up *= Height / 2;
            var p = Position;
            var mesh = new MeshGeometry3D
            {
                Positions = new Point3DCollection { p - across - up, p + across - up, p + across + up, p - across + up },
                TextureCoordinates = new PointCollection { new Point(0, 1), new Point(1, 1), new Point(1, 0), new Point(0, 0) },
                TriangleIndices = new Int32Collection { 0, 1, 2, 0, 2, 3 }
            };
            var material = new DiffuseMaterial(new DrawingBrush(drawing));
            Content = new GeometryModel3D(mesh, material) { BackMaterial = material };
        }
    }

    /// <summary>
    /// A TextVisual3D that turns to face the camera of the viewport it is shown in, checked once per
    /// rendered frame and redrawn only when the camera has turned.
    /// </summary>
    public class BillboardTextVisual3D : TextVisual3D
    {
        private static readonly List<WeakReference<BillboardTextVisual3D>> Shown = new List<WeakReference<BillboardTextVisual3D>>();

        public BillboardTextVisual3D()
        {
            // The frame hook runs only while some billboard is alive.
            if (Shown.Count == 0)
            {
                CompositionTarget.Rendering += OnRendering;
            }
            Shown.Add(new WeakReference<BillboardTextVisual3D>(this));
        }

        private static void OnRendering(object sender, EventArgs e)
        {
            Shown.RemoveAll(w =>
            {
                if (!w.TryGetTarget(out var billboard))
                {
                    return true;
                }
                billboard.FaceCamera();
                return false;
            });
            if (Shown.Count == 0)
            {
                CompositionTarget.Rendering -= OnRendering;
            }
        }

        /// <summary>
        /// HelixToolkit's BillboardTextVisual3D draws its text in screen space at a constant pixel
        /// size; this stub only turns a model-space quad, so the text still grows and shrinks with
        /// the zoom.
        /// </summary>
        private void FaceCamera()
        {
            DependencyObject parent = this;
            while (parent != null && !(parent is Viewport3DVisual))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            if (!(parent is Viewport3DVisual viewport) || !(viewport.Camera is ProjectionCamera camera))
            {
                return;
            }

            var across = Vector3D.CrossProduct(camera.LookDirection, camera.UpDirection);
            var up = Vector3D.CrossProduct(across, camera.LookDirection);
            if (across.Length == 0 || (Vector3D.AngleBetween(across, TextDirection) < 0.1 && Vector3D.AngleBetween(up, UpDirection) < 0.1))
            {
                return;
            }
            TextDirection = across;
            UpDirection = up;
            Rebuild();
        }
    }
}
