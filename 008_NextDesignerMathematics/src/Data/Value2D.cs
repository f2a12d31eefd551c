/*
 * A scalar Value attached to a 2D Position, which is the sample type ValueMap2D stores. Instances
 * measure Euclidean distance to another sample or to a point. Static helpers do barycentric
 * interpolation inside a triangle of three samples, with weights taken from sub-triangle areas
 * computed from side lengths by Heron's formula. Other helpers sort samples by X then Y, detect
 * repeated positions, and compute the bounding Interval2D of a sample list.
 */
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerMathematics.Data
{
    public readonly struct Value2D : IClone<Value2D>
    {
        public (double X, double Y) Position { get; }
        public double Value { get; }

        public Value2D((double X, double Y) position, double value)
        {
            Position = position;
            Value = value;
        }

        public Value2D Clone()
        {
            return new Value2D(Position, Value);
        }

        public override string ToString()
        {
            return $"Value2D -> Position: {Position.X.ToStringReport()}, {Position.Y.ToStringReport()} and Value: {Value.ToStringReport()}";
        }

        /// <summary>
        /// X, Y and Value are each compared with double.NumericalToleranceEquals, so a NaN in any
        /// of them makes the result false.
        /// </summary>
        public bool NumericalToleranceEquals(Value2D another)
        {
            if (!Position.X.NumericalToleranceEquals(another.Position.X))
            {
                return false;
            }

            if (!Position.Y.NumericalToleranceEquals(another.Position.Y))
            {
                return false;
            }

            if (!Value.NumericalToleranceEquals(another.Value))
            {
                return false;
            }

            return true;
        }

        public double GetDistanceTo(Value2D anotherValue)
        {
            double w = anotherValue.Position.X - Position.X;
            double h = anotherValue.Position.Y - Position.Y;
            return Math.Sqrt(w * w + h * h);
        }

        public double GetDistanceTo(double x, double y)
        {
            double w = x - Position.X;
            double h = y - Position.Y;
            return Math.Sqrt(w * w + h * h);
        }

        /// <summary>
        /// Each weight is the area of the sub-triangle opposite a vertex divided by the whole
        /// triangle's area. Heron areas are never negative, so outside the triangle the weights sum
        /// to more than 1 instead of turning negative. For a(0,0), b(1,0), c(0,1) and point (0.25,
        /// 0.25), the areas are 0.25, 0.125 and 0.125 over 0.5, giving 0.5, 0.25 and 0.25.
        /// Collinear a, b and c give a total area of 0, and the divisions then yield NaN or
        /// infinity.
        /// </summary>
        public static (double LambdaA, double LambdaB, double LambdaC) CalculateBarycentricCoordinates(Value2D a, Value2D b, Value2D c, double x, double y)
        {
            // Distances between vertices of the triangle
            double ab = a.GetDistanceTo(b);
            double bc = b.GetDistanceTo(c);
            double ca = c.GetDistanceTo(a);

            // Distances to the interpolation position from vertices of the triangle
            double at = a.GetDistanceTo(x, y);
            double bt = b.GetDistanceTo(x, y);
            double ct = c.GetDistanceTo(x, y);

            // Triangle area
            double relativeTotalArea = CalculateTriangleArea(ab, bc, ca);
            // Triangle A area
            double relativeAArea = CalculateTriangleArea(bc, ct, bt);
            // Triangle B area
            double relativeBArea = CalculateTriangleArea(ca, at, ct);
            // Triangle C area
            double relativeCArea = CalculateTriangleArea(ab, bt, at);

            // Relative areas = barycentric coordinates
            double lambdaA = relativeAArea / relativeTotalArea;
            double lambdaB = relativeBArea / relativeTotalArea;
            double lambdaC = relativeCArea / relativeTotalArea;

            return (lambdaA, lambdaB, lambdaC);
        }

        public static double InterpolateBarycentrically(Value2D a, Value2D b, Value2D c, double x, double y)
        {
            var lambdas = CalculateBarycentricCoordinates(a, b, c, x, y);

            // Inside or on the triangle the weights sum to 1. The 1e-8 slack absorbs rounding so
            // that points on an edge pass. A NaN sum fails this comparison, so it does not throw
            // and the result is NaN.
            if (lambdas.LambdaA + lambdas.LambdaB + lambdas.LambdaC > 1.0 + 1e-8)
            {
                throw new System.ArgumentException("Cannot interpolate baricentrically if position is outside triangle");
            }

            // With values 0, 4 and 8 at a, b and c and the weights from the example above, this
            // gives 0·0.5 + 4·0.25 + 8·0.25 = 3.
            return a.Value * lambdas.LambdaA + b.Value * lambdas.LambdaB + c.Value * lambdas.LambdaC;
        }

        /// <summary>
        /// Works on a copy, so the caller's list keeps its order. Points with equal X keep their Y
        /// order after ThenBy.
        /// </summary>
        public static List<Value2D> GetSortedByPosition(List<Value2D> inputValues)
        {
            return inputValues.ToList().OrderBy(value2D => value2D.Position.X).ThenBy(value2D => value2D.Position.Y).ToList();
        }

        /// <summary>
        /// Only neighbours in the sorted order are compared within 1e-8 on both axes. Exactly equal
        /// positions always end up adjacent, so they are always found. Lists of zero or one item
        /// return false.
        /// </summary>
        public static bool AreDuplicatePositions(List<Value2D> valuesToCheck)
        {
            List<Value2D> values = GetSortedByPosition(valuesToCheck);
            for (int i = 1; i < values.Count; i++)
            {
                (double X, double Y) value0 = values[i - 1].Position;
                (double X, double Y) value1 = values[i].Position;

                if (Math.Abs(value0.X - value1.X) < 1e-8 &&
                    Math.Abs(value0.Y - value1.Y) < 1e-8)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Single pass seeded with the first point. Because minX &lt;= maxX always holds, a value
        /// cannot be both a new minimum and a new maximum, which makes the else-if sufficient. For
        /// (1,5), (3,2) and (2,4), the result is X 1..3 and Y 2..5.
        /// </summary>
        public static Interval2D CalculateInterval2D(List<Value2D> value2Ds)
        {
            if (value2Ds.Count == 0)
            {
                throw new System.ArgumentException("Cannot calculate an Interval2D for an empty list of Value2Ds");
            }

            double minX = value2Ds[0].Position.X;
            double minY = value2Ds[0].Position.Y;

            double maxX = value2Ds[0].Position.X;
            double maxY = value2Ds[0].Position.Y;

            for (int i = 1; i < value2Ds.Count; i++)
            {
                Value2D value = value2Ds[i];

                // Check minX and maxX
                if (value.Position.X < minX)
                {
                    minX = value.Position.X;
                }
                else if (value.Position.X > maxX)
                {
                    maxX = value.Position.X;
                }

                // Check minY and maxY
                if (value.Position.Y < minY)
                {
                    minY = value.Position.Y;
                }
                else if (value.Position.Y > maxY)
                {
                    maxY = value.Position.Y;
                }
            }

            return new Interval2D(new Interval1D(minX, maxX), new Interval1D(minY, maxY));
        }

        /// <summary>
        /// Heron's formula; rounding can make the product slightly negative for collinear points,
        /// so it is clamped at zero before Math.Sqrt.
        /// </summary>
        private static double CalculateTriangleArea(double ab, double bc, double ca)
        {
            // p is the semi-perimeter. For sides 3, 4 and 5, p = 6 and 6·3·2·1 = 36, so the area
            // is 6.
            double p = (ab + bc + ca) / 2.0;
            return Math.Sqrt(Math.Max(0.0, p * (p - ab) * (p - bc) * (p - ca)));
        }
    }
}
