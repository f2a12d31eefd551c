// Stands in for HelixToolkit.Wpf's HelixViewport3D: a Viewport3D host with its camera, zoom extents and mouse orbit, pan and zoom.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]
[assembly: XmlnsPrefix("http://helix-toolkit.org/wpf", "helix")]

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// Right drag orbits round the point the camera looks at, Shift + right drag pans, the wheel zooms.
    /// </summary>
    [ContentProperty(nameof(Children))]
    public class HelixViewport3D : Border
    {
        private Point _last;

        public HelixViewport3D()
        {
            Background = Brushes.Transparent;
            ClipToBounds = true;
            Viewport = new Viewport3D
            {
                Camera = new PerspectiveCamera(new Point3D(-70, -70, 100), new Vector3D(70, 70, -100), new Vector3D(0, 0, 1), 45) { NearPlaneDistance = 0.1, FarPlaneDistance = 1e6 }
            };
            Child = Viewport;
        }

        public Viewport3D Viewport { get; }

        public Visual3DCollection Children => Viewport.Children;

        public ProjectionCamera Camera
        {
            get => Viewport.Camera as ProjectionCamera;
            set => Viewport.Camera = value;
        }

        public bool IsZoomEnabled { get; set; } = true;

        public bool IsRotationEnabled { get; set; } = true;

        public InputGesture ZoomExtentsGesture { get; set; }

        public void ZoomExtents()
        {
            ZoomExtents(Visual3DHelper.FindBounds(Children), 0);
        }

        /// <summary>
        /// Moves the camera back along its look direction until the box's bounding sphere fills the
        /// view; the camera jumps there, animationTime is not used.
        /// </summary>
        public void ZoomExtents(Rect3D bounds, double animationTime)
        {
            var camera = Camera;
            if (bounds.IsEmpty || camera == null)
            {
                return;
            }

            var center = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
            var radius = Math.Max(new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ).Length / 2, 1e-3);
            var aspect = ActualHeight > 0 && ActualWidth > 0 ? ActualWidth / ActualHeight : 1;
            var direction = camera.LookDirection;
            direction.Normalize();
            var distance = radius * 2;
            if (camera is PerspectiveCamera perspective)
            {
                // FieldOfView is horizontal; the narrower of the two angles decides.
                var horizontal = perspective.FieldOfView * Math.PI / 180;
                var vertical = 2 * Math.Atan(Math.Tan(horizontal / 2) / aspect);
                distance = radius / Math.Sin(Math.Min(horizontal, vertical) / 2);
            }
            else if (camera is OrthographicCamera orthographic)
            {
                orthographic.Width = 2 * radius * Math.Max(1, aspect);
            }

            camera.LookDirection = direction * distance;
            camera.Position = center - direction * distance;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Only mouse presses reach this test, and a KeyGesture never matches mouse arguments,
            // so a key gesture assigned here does nothing in this stub, unlike HelixToolkit, which
            // also binds ZoomExtentsGesture as a keyboard input.
            if (ZoomExtentsGesture != null && ZoomExtentsGesture.Matches(this, e))
            {
                ZoomExtents();
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                _last = e.GetPosition(this);
                CaptureMouse();
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.ChangedButton == MouseButton.Right)
            {
                ReleaseMouseCapture();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var camera = Camera;
            if (camera == null || e.RightButton != MouseButtonState.Pressed)
            {
                return;
            }

            var position = e.GetPosition(this);
            var delta = position - _last;
            _last = position;
            var target = camera.Position + camera.LookDirection;
            var right = Vector3D.CrossProduct(camera.LookDirection, camera.UpDirection);
            if (right.Length == 0)
            {
                return;
            }
            right.Normalize();

            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                var up = Vector3D.CrossProduct(right, camera.LookDirection);
                up.Normalize();
                var scale = camera is OrthographicCamera o ? o.Width / Math.Max(ActualWidth, 1) : camera.LookDirection.Length / Math.Max(ActualHeight, 1);
                camera.Position += (right * -delta.X + up * delta.Y) * scale;
            }
            else if (IsRotationEnabled)
            {
                var turn = Matrix3D.Identity;
                turn.Rotate(new Quaternion(camera.UpDirection, -delta.X * 0.5));
                var look = turn.Transform(camera.LookDirection);
                var tilt = Matrix3D.Identity;
                tilt.Rotate(new Quaternion(turn.Transform(right), -delta.Y * 0.5));
                var tilted = tilt.Transform(look);
                var up = camera.UpDirection;
                up.Normalize();
                // The tilt stops short of looking straight along the up direction.
                if (Math.Abs(Vector3D.DotProduct(tilted, up)) < 0.99 * tilted.Length)
                {
                    look = tilted;
                }
                camera.LookDirection = look;
                camera.Position = target - look;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            var camera = Camera;
            if (camera == null || !IsZoomEnabled)
            {
                return;
            }

            var factor = e.Delta > 0 ? 0.8 : 1.25;
            if (camera is OrthographicCamera orthographic)
            {
                orthographic.Width *= factor;
            }
            else
            {
                var target = camera.Position + camera.LookDirection;
                camera.LookDirection *= factor;
                camera.Position = target - camera.LookDirection;
            }
        }
    }
}
