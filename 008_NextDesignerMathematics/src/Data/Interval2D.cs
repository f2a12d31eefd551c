/*
 * Pairs an X Interval1D and a Y Interval1D into an axis-aligned rectangle and builds most of its
 * results by applying the Interval1D operation to each axis. It classifies itself as empty, a line
 * along one axis, or a full rectangle, and GridMap2D's bounds constructor requires the full
 * rectangle. Static helpers map two parameters in [0, 1] onto four corner values, either by
 * nearest corner or by bilinear blending, with X choosing the column and Y the row.
 * ToDumbGridMap2D grows the rectangle to a whole number of cells and builds a zero-filled
 * GridMap2D over it.
 */
using Newtonsoft.Json;
using NextDesignerMathematics.Enums;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerMathematics.Data
{
    public readonly struct Interval2D : IInterval, IJsonConvertable, IClone<Interval2D>
    {
        public Interval1D IntervalX { get; }
        public Interval1D IntervalY { get; }

        [JsonConstructor]
        public Interval2D(Interval1D intervalX, Interval1D intervalY)
        {
            IntervalX = intervalX;
            IntervalY = intervalY;
        }

        public Interval2D Clone()
        {
            return new Interval2D(IntervalX.Clone(), IntervalY.Clone());
        }


        public override string ToString()
        {
            return $"X: {IntervalX.ToString()}; Y: {IntervalY.ToString()}";
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Interval2D FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<Interval2D>(jsonString);
        }

        public bool NumericalToleranceEquals(Interval2D another)
        {
            if (!IntervalX.NumericalToleranceEquals(another.IntervalX))
            {
                return false;
            }

            if (!IntervalY.NumericalToleranceEquals(another.IntervalY))
            {
                return false;
            }

            return true;
        }

        public bool DoesContain((double x, double y) position)
        {
            // Both coordinates must lie in their intervals, with edges included.
            if (IntervalX.DoesContain(position.x) && IntervalY.DoesContain(position.y))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calculates the factor of X length in respect to Y length
        /// </summary>
        public double GetProportion()
        {
            // Divides the X length by the Y length. An empty Y interval gives positive infinity,
            // or NaN when X is empty too, following double division.
            return IntervalX.GetLength() / IntervalY.GetLength();
        }

        /// <summary>
        /// Calculates ratio for X and Y based on IntervalX and IntervalY
        /// </summary>
        public (double x, double y) GetRatio((double x, double y) position)
        {
            // Each axis goes through Interval1D.GetRatio, so a coordinate outside its interval
            // throws and an empty axis reports 0.5.
            return (IntervalX.GetRatio(position.x), IntervalY.GetRatio(position.y));
        }

        public double GetArea()
        {
            return IntervalX.GetLength() * IntervalY.GetLength();
        }

        public double GetDiagonalLength()
        {
            double x = IntervalX.GetLength();
            double y = IntervalY.GetLength();

            return Math.Sqrt(x * x + y * y);
        }

        public double GetAverage()
        {
            // Takes the mean of all four end values, which equals the mean of the X and Y
            // midpoints: X [0, 2] and Y [4, 6] give 3.
            return (IntervalX.Start + IntervalX.End + IntervalY.Start + IntervalY.End ) / 4;
        }

        public Interval2DVertex GetNearestNeighbourForParameter(double parameterX, double parameterY)
        {
            if (parameterX < 0 || parameterX > 1 ||  parameterY < 0 || parameterY > 1 )
            {
                throw new ArgumentException("Parameters should be between 0 and 1.0 to get nearest neighbour");
            }

            // X picks the column and Y the row; a parameter of exactly 0.5 picks index 0 on that
            // axis.
            if (parameterX <= 0.5)
            {
                if (parameterY <= 0.5)
                {
                    return Interval2DVertex.Row0Column0;
                }
                else
                {
                    return Interval2DVertex.Row1Column0;
                }
            }
            else
            {
                if (parameterY <= 0.5)
                {
                    return Interval2DVertex.Row0Column1;
                }
                else
                {
                    return Interval2DVertex.Row1Column1;
                }
            }
        }

        public Interval2D GetWithOffset(double offset)
        {
            return new Interval2D(IntervalX.GetWithOffset(offset), IntervalY.GetWithOffset(offset));
        }

        public Interval2D GetWithOffset(double offsetX, double offsetY)
        {
            return new Interval2D(IntervalX.GetWithOffset(offsetX), IntervalY.GetWithOffset(offsetY));
        }

        public Interval2D GetWithChangedLengths(double lengthX, double lengthY)
        {
            return new Interval2D(IntervalX.GetWithChangedLength(lengthX), IntervalY.GetWithChangedLength(lengthY));
        }

        public Enums.IntervalType GetIntervalType()
        {
            bool xEmpty = IntervalX.IsEmpty();
            bool yEmpty = IntervalY.IsEmpty();

            // Emptiness is tested per axis with Interval1D.IsEmpty, so only an exactly zero length
            // counts.
            if (xEmpty && yEmpty)
            {
                return Enums.IntervalType.Empty;
            }

            if (xEmpty && !yEmpty)
            {
                return Enums.IntervalType.LineY;
            }

            if (!xEmpty && yEmpty)
            {
                return Enums.IntervalType.LineX;
            }

            return Enums.IntervalType.RectangleXY;
        }

        /// <summary>
        /// Creates grid with cells of given size.
        /// </summary>
        /// <param name="cellLengthX">The length of each cell in X direction</param>
        /// <param name="cellLengthY">The length of each cell in Y direction</param>
        public GridMap2D ToDumbGridMap2D(double cellLengthX, double cellLengthY)
        {
            // Cell counts round up so the cells cover the whole interval: X [0, 10] with cell 3
            // needs 4 columns.
            int columnCount = IntervalX.GetMinStepCountToFill(cellLengthX);
            int rowCount = IntervalY.GetMinStepCountToFill(cellLengthY);

            // The rectangle is widened around its centre to a whole number of cells: 4 columns of
            // 3 make X length 12, so [0, 10] becomes [-1, 11]. An empty axis still gets one cell
            // of the requested length.
            double biggerIntervalLengthX = columnCount * cellLengthX;
            double biggerIntervalLengthY = rowCount * cellLengthY;

            Interval2D biggerInterval = this.GetWithChangedLengths(biggerIntervalLengthX, biggerIntervalLengthY);

            // new double[rowCount, columnCount] is zero-filled, so every cell starts at 0.
            return new GridMap2D(new Grid2D(new double[rowCount, columnCount]), biggerInterval);
        }

        public static Interval2D CreateCentered((double x, double y) center, (double x, double y) lengths)
        {
            return new Interval2D(Interval1D.CreateCentered(center.x, lengths.x), Interval1D.CreateCentered(center.y, lengths.y));
        }

        public static bool DoOverlap(Interval2D a, Interval2D b)
        {
            // Overlap needs both axes to overlap, and touching edges count.
            if (Interval1D.DoOverlap(a.IntervalX, b.IntervalX) && Interval1D.DoOverlap(a.IntervalY, b.IntervalY))
            {
                return true;
            }

            return false;
        }

        public static Interval2D Connect(List<Interval2D> interval2Ds)
        {
            if (interval2Ds.Count == 0)
            {
                throw new ArgumentException("Cannot connect empty list of Interval2Ds");
            }

            // Builds the bounding rectangle of all inputs axis by axis.
            Interval1D xInterval = Interval1D.Connect(interval2Ds.Select(x => x.IntervalX).ToList());
            Interval1D yInterval = Interval1D.Connect(interval2Ds.Select(x => x.IntervalY).ToList());

            return new Interval2D(xInterval, yInterval);
        }

        public static double GetNearestNeighbourForParameter(double parameterX, double parameterY, double row0Column0, double row0Column1, double row1Column0, double row1Column1)
        {
            if (parameterX < 0 || parameterX > 1 || parameterY < 0 || parameterY > 1)
            {
                throw new ArgumentException("Parameters should be between 0 and 1.0 to get nearest neighbour");
            }

            // Chooses the same corner as the instance overload, but returns the corner value
            // instead of the vertex.
            if (parameterX <= 0.5)
            {
                if (parameterY <= 0.5)
                {
                    return row0Column0;
                }
                else
                {
                    return row1Column0;
                }
            }
            else
            {
                if (parameterY <= 0.5)
                {
                    return row0Column1;
                }
                else
                {
                    return row1Column1;
                }
            }
        }

        public static double InterpolateBilinearlyForParameter(
            double parameterX,
            double parameterY,
            double row0Column0,
            double row0Column1,
            double row1Column0,
            double row1Column1)
        {
            if (parameterX < 0 || parameterX > 1 || parameterY < 0 || parameterY > 1)
            {
                throw new ArgumentException("Parameters should be between 0 and 1.0 to get proper bilinear interpolation");
            }

            // Blends along X within row 0 and row 1, then along Y between the two results.
            // Parameters (0.5, 0.25) with corners 0, 2, 4, 6 give row values 1 and 5 and a result
            // of 1 + 4 * 0.25 = 2.
            double row0Value = Interval1D.InterpolateLinearlyForParameter(parameterX, row0Column0, row0Column1);
            double row1Value = Interval1D.InterpolateLinearlyForParameter(parameterX, row1Column0, row1Column1);

            return Interval1D.InterpolateLinearlyForParameter(parameterY, row0Value, row1Value);
        }
    }
}
