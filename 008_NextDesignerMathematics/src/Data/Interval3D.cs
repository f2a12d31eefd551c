/*
 * Axis-aligned 3D interval built from three Interval1D values, one per axis. Most of its geometry
 * is delegated to those axis intervals. It projects onto coordinate planes as Interval2D, computes
 * volume, diagonal and endpoint mean, shifts by an offset, and classifies its shape by which axes
 * are empty. Interval3D.Connect merges a list of intervals axis by axis, and Newtonsoft.Json
 * handles JSON round trips through the annotated constructor.
 */
using Newtonsoft.Json;
using NextDesignerMathematics.Enums;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerMathematics.Data
{
    public readonly struct Interval3D : IInterval, IJsonConvertable, IClone<Interval3D>
    {
        public Interval1D IntervalX { get; }
        public Interval1D IntervalY { get; }
        public Interval1D IntervalZ { get; }

        /// <summary>
        /// The properties are get-only, so Newtonsoft.Json must build the struct through this
        /// constructor; it matches the parameter names to the serialized IntervalX, IntervalY and
        /// IntervalZ.
        /// </summary>
        [JsonConstructor]
        public Interval3D(Interval1D intervalX, Interval1D intervalY, Interval1D intervalZ)
        {
            IntervalX = intervalX;
            IntervalY = intervalY;
            IntervalZ = intervalZ;
        }

        /// <summary>
        /// Clones each axis interval rather than reusing the same three values.
        /// </summary>
        public Interval3D Clone()
        {
            return new Interval3D(IntervalX.Clone(), IntervalY.Clone(), IntervalZ.Clone());
        }

        public override string ToString()
        {
            return $"X: {IntervalX}; Y: {IntervalY}; Z: {IntervalZ}";
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Interval3D FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<Interval3D>(jsonString);
        }

        public bool NumericalToleranceEquals(Interval3D another)
        {
            if (!IntervalX.NumericalToleranceEquals(another.IntervalX))
            {
                return false;
            }

            if (!IntervalY.NumericalToleranceEquals(another.IntervalY))
            {
                return false;
            }

            if (!IntervalZ.NumericalToleranceEquals(another.IntervalZ))
            {
                return false;
            }

            return true;
        }

        public Interval2D ToXY()
        {
            return new Interval2D(IntervalX, IntervalY);
        }

        public Interval2D ToXZ()
        {
            return new Interval2D(IntervalX, IntervalZ);
        }

        public Interval2D ToYZ()
        {
            return new Interval2D(IntervalY, IntervalZ);
        }

        /// <summary>
        /// Product of the three axis lengths, so any zero-length axis gives zero volume. For
        /// example, lengths 2, 3 and 4 give 24.
        /// </summary>
        public double GetVolume()
        {
            return IntervalX.GetLength() * IntervalY.GetLength() * IntervalZ.GetLength();
        }

        /// <summary>
        /// Space diagonal from the three axis lengths. For example, lengths 1, 2 and 2 give √9 = 3.
        /// </summary>
        public double GetDiagonalLength()
        {
            double w = IntervalX.GetLength();
            double h = IntervalY.GetLength();
            double d = IntervalZ.GetLength();

            return Math.Sqrt(w * w + h * h + d * d);
        }

        /// <summary>
        /// Mean of all six endpoints, not a per-axis centre. For X 0..2, Y 0..4 and Z 0..6, the
        /// endpoints sum to 12, giving 2.
        /// </summary>
        public double GetAverage()
        {
            return (IntervalX.Start + IntervalX.End
                  + IntervalY.Start + IntervalY.End
                  + IntervalZ.Start + IntervalZ.End) / 6.0;
        }

        /// <summary>
        /// The same offset goes to each axis through Interval1D.GetWithOffset.
        /// </summary>
        public Interval3D GetWithOffset(double offset)
        {
            return new Interval3D(IntervalX.GetWithOffset(offset),
                                  IntervalY.GetWithOffset(offset),
                                  IntervalZ.GetWithOffset(offset));
        }

        /// <summary>
        /// The shape follows from which axes Interval1D.IsEmpty reports as empty. All three
        /// non-empty gives Box, two give the rectangle in those axes, one gives the line along it,
        /// and none gives Empty. For example, X and Z non-empty with Y empty gives RectangleXZ.
        /// </summary>
        public IntervalType GetIntervalType()
        {
            if (IntervalX.IsEmpty())
            {
                if (IntervalY.IsEmpty())
                {
                    if (!IntervalZ.IsEmpty())
                    {
                        return IntervalType.LineZ;
                    }
                    else
                    {
                        return IntervalType.Empty;
                    }
                }
                else // IntervalY is not empty
                {
                    if (!IntervalZ.IsEmpty())
                    {
                        return IntervalType.RectangleYZ;
                    }
                    else
                    {
                        return IntervalType.LineY;
                    }
                }
            }
            else // IntervalX is not empty
            {
                if (IntervalY.IsEmpty())
                {
                    if (!IntervalZ.IsEmpty())
                    {
                        return IntervalType.RectangleXZ;
                    }
                    else
                    {
                        return IntervalType.LineX;
                    }
                }
                else // IntervalY is not empty
                {
                    if (!IntervalZ.IsEmpty())
                    {
                        return IntervalType.Box;
                    }
                    else
                    {
                        return IntervalType.RectangleXY;
                    }
                }
            }
        }

        /// <summary>
        /// An empty list throws before any axis is examined. Each axis list is merged independently
        /// by Interval1D.Connect, and the three results become the new interval; the input list is
        /// not modified.
        /// </summary>
        public static Interval3D Connect(List<Interval3D> interval3Ds)
        {
            if (interval3Ds.Count == 0)
            {
                throw new System.ArgumentException("Cannot connect empty list of Interval3Ds");
            }

            Interval1D intervalX = Interval1D.Connect(interval3Ds.Select(x => x.IntervalX).ToList());
            Interval1D intervalY = Interval1D.Connect(interval3Ds.Select(x => x.IntervalY).ToList());
            Interval1D intervalZ = Interval1D.Connect(interval3Ds.Select(x => x.IntervalZ).ToList());

            return new Interval3D(intervalX, intervalY, intervalZ);
        }
    }
}
