/*
 * Immutable X, Y, Z, W quaternion that only holds and reports its components. It compares against
 * another quaternion component by component within Settings.NumericalTolerance. It also converts
 * itself to an EulerAngles of roll, pitch and yaw in radians.
 */
using System;

namespace NextDesignerMathematics.Converters
{
    public readonly struct Quaternion
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double W { get; }

        public Quaternion(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public override string ToString()
        {
            return "Quaternion -> X: " + X.ToStringReport() + ", Y: " + Y.ToStringReport() + ", Z: " + Z.ToStringReport() + ", W: " + W.ToStringReport();
        }

        /// <summary>
        /// Each of X, Y, Z and W must lie within Settings.NumericalTolerance of its counterpart. q
        /// and -q describe the same rotation but compare unequal here.
        /// </summary>
        public bool NumericalToleranceEquals(Quaternion another)
        {
            if (Math.Abs(another.X - this.X) > Settings.NumericalTolerance)
            {
                return false;
            }

            if (Math.Abs(another.Y - this.Y) > Settings.NumericalTolerance)
            {
                return false;
            }

            if (Math.Abs(another.Z - this.Z) > Settings.NumericalTolerance)
            {
                return false;
            }

            if (Math.Abs(another.W - this.W) > Settings.NumericalTolerance)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the usual unit-quaternion formulas for roll about X, pitch about Y and yaw about
        /// Z; no normalisation is done here. For the identity (0, 0, 0, 1), both Atan2 calls get
        /// (0, 1) and sinp is 0, so all three angles are 0.
        /// </summary>
        public EulerAngles ToEulerAngles()
        {
            // roll (x-axis rotation)
            double sinr_cosp = 2 * (W * X + Y * Z);
            double cosr_cosp = 1 - 2 * (X * X + Y * Y);
            double roll = Math.Atan2(sinr_cosp, cosr_cosp);

            // pitch (y-axis rotation)
            double sinp = 2 * (W * Y - Z * X);
            double pitch;
            // Math.Asin returns NaN for inputs beyond ±1, which rounding can produce near gimbal
            // lock. For (0, 0.7071, 0, 0.7071), sinp is about 1, so pitch is pinned to π/2.
            if (Math.Abs(sinp) >= 1)
                pitch = sinp >= 0 ? Math.PI / 2 : -Math.PI / 2; // use 90 degrees if out of range
            else
                pitch = Math.Asin(sinp);

            // yaw (z-axis rotation)
            double siny_cosp = 2 * (W * Z + X * Y);
            double cosy_cosp = 1 - 2 * (Y * Y + Z * Z);
            double yaw = Math.Atan2(siny_cosp, cosy_cosp);

            return new EulerAngles(roll, pitch, yaw);
        }
    }
}
