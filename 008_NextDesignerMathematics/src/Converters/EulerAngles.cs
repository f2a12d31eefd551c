/*
 * Immutable roll, pitch and yaw triple; Quaternion.ToEulerAngles fills it with radians from
 * Math.Atan2 and Math.Asin. Its text form formats each angle through double.ToStringReport. Its
 * comparison checks each angle separately against Settings.NumericalTolerance.
 */
using NextDesignerMathematics.Converters;
using System;

namespace NextDesignerMathematics.Converters
{
    public readonly struct EulerAngles

    {
        public double Roll { get; }
        public double Pitch { get; }
        public double Yaw { get; }

        public EulerAngles(double roll, double pitch, double yaw)
        {
            Roll = roll;
            Pitch = pitch;
            Yaw = yaw;
        }

        public override string ToString()
        {
            return "Euler angles -> Roll: " + Roll.ToStringReport() + ", Pitch: " + Pitch.ToStringReport() + ", Yaw: " + Yaw.ToStringReport();
        }

        /// <summary>
        /// Returns false as soon as one angle differs by more than Settings.NumericalTolerance, so
        /// a difference exactly equal to the tolerance still counts as equal. Angles are compared
        /// as plain numbers, so values just either side of ±π compare unequal even though they
        /// describe nearly the same rotation.
        /// </summary>
        public bool NumericalToleranceEquals(EulerAngles another)
        {
            if (Math.Abs(another.Roll - this.Roll) > Settings.NumericalTolerance)
            {
                return false;
            }

            if (Math.Abs(another.Pitch - this.Pitch) > Settings.NumericalTolerance)
            {
                return false;
            }

            if (Math.Abs(another.Yaw - this.Yaw) > Settings.NumericalTolerance)
            {
                return false;
            }

            return true;
        }
    }
}
