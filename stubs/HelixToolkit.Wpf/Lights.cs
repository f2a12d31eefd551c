// Stands in for HelixToolkit.Wpf's SunLight and DefaultLights: light visuals for a Z-up scene.
using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// A directional light from the sun's place (Altitude above the horizon and Azimuth from +Y
    /// towards +X, both in radians) at Brightness, plus an ambient light at Ambient (0..1 each).
    /// </summary>
    public class SunLight : ModelVisual3D
    {
        private double _altitude = 0.6, _azimuth = 0.8, _ambient = 0.2, _brightness = 1;

        public SunLight()
        {
            Update();
        }

        public double Altitude { get => _altitude; set { _altitude = value; Update(); } }

        public double Azimuth { get => _azimuth; set { _azimuth = value; Update(); } }

        public double Ambient { get => _ambient; set { _ambient = value; Update(); } }

        public double Brightness { get => _brightness; set { _brightness = value; Update(); } }

        private void Update()
        {
            var toSun = new Vector3D(Math.Cos(_altitude) * Math.Sin(_azimuth), Math.Cos(_altitude) * Math.Cos(_azimuth), Math.Sin(_altitude));
            var lights = new Model3DGroup();
            lights.Children.Add(new DirectionalLight(Gray(_brightness), -toSun));
            lights.Children.Add(new AmbientLight(Gray(_ambient)));
            Content = lights;
        }

        internal static Color Gray(double level)
        {
            var b = (byte)Math.Round(255 * Math.Clamp(level, 0, 1));
            return Color.FromRgb(b, b, b);
        }
    }

    /// <summary>
    /// Three directional lights from above and around, and a dim ambient light.
    /// </summary>
    public class DefaultLights : ModelVisual3D
    {
        public DefaultLights()
        {
            var lights = new Model3DGroup();
            lights.Children.Add(new DirectionalLight(SunLight.Gray(0.7), new Vector3D(-1, -1, -2)));
            lights.Children.Add(new DirectionalLight(SunLight.Gray(0.4), new Vector3D(1, -0.5, -1)));
            lights.Children.Add(new DirectionalLight(SunLight.Gray(0.25), new Vector3D(0, 1, 0.5)));
            lights.Children.Add(new AmbientLight(SunLight.Gray(0.15)));
            Content = lights;
        }
    }
}
