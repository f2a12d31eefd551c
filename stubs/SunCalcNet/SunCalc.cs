// Stands in for SunCalcNet: the sun's azimuth and altitude from date, latitude and longitude.
using System;
using SunCalcNet.Model;

namespace SunCalcNet
{
    public static class SunCalc
    {
        private const double Rad = Math.PI / 180;

        /// <summary>
        /// Low-precision solar position (mean anomaly, equation of centre, sidereal time). The date
        /// is taken as UTC unless its Kind is Local. Angles are in radians; the azimuth is measured
        /// from south, positive towards west.
        /// </summary>
        public static SunPosition GetSunPosition(DateTime date, double latitude, double longitude)
        {
            if (date.Kind == DateTimeKind.Local)
                date = date.ToUniversalTime();
            // Days since J2000.0 (2000-01-01 12:00 UTC).
            double d = (date - new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Unspecified)).TotalDays;
            double phi = latitude * Rad;

            double m = Rad * (357.5291 + 0.98560028 * d);
            double c = Rad * (1.9148 * Math.Sin(m) + 0.02 * Math.Sin(2 * m) + 0.0003 * Math.Sin(3 * m));
            double l = m + c + Rad * 102.9372 + Math.PI;
            double e = Rad * 23.4397;
            double dec = Math.Asin(Math.Sin(e) * Math.Sin(l));
            double ra = Math.Atan2(Math.Sin(l) * Math.Cos(e), Math.Cos(l));

            double h = Rad * (280.16 + 360.9856235 * d + longitude) - ra;

            double azimuth = Math.Atan2(Math.Sin(h), Math.Cos(h) * Math.Sin(phi) - Math.Tan(dec) * Math.Cos(phi));
            double altitude = Math.Asin(Math.Sin(phi) * Math.Sin(dec) + Math.Cos(phi) * Math.Cos(dec) * Math.Cos(h));
            return new SunPosition(azimuth, altitude);
        }
    }
}

namespace SunCalcNet.Model
{
    public class SunPosition
    {
        public SunPosition(double azimuth, double altitude)
        {
            Azimuth = azimuth;
            Altitude = altitude;
        }

        /// <summary>Radians from south, positive towards west.</summary>
        public double Azimuth { get; }

        /// <summary>Radians above the horizon.</summary>
        public double Altitude { get; }
    }
}
