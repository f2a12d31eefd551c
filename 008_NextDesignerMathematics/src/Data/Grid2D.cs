/*
 * Holds a rectangular array of doubles indexed [row, column] and answers value queries at
 * normalized positions, where 0.0 and 1.0 map to the first and last row or column. Ratio lookups
 * first turn a ratio into one index (nearest neighbour) or a lower/upper index pair (bilinear),
 * then read the corner values from Values. Bilinear blending is handed to
 * Interval2D.InterpolateBilinearlyForParameter. The array is fixed at construction, and Clone
 * copies it so the copies do not share cells. The grid also converts itself to semicolon-separated
 * text and to and from JSON through Newtonsoft.Json.
 */
using Newtonsoft.Json;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;
using System;
using System.Text;

namespace NextDesignerMathematics.Data
{
    public class Grid2D : ICsvConvertable, IJsonConvertable, IClone<Grid2D>
    {
        double[,] _values;
        public double[,] Values
        {
            get
            {
                return _values;
            }

            private set
            {
                // The first dimension counts rows and the second counts columns. An array with
                // zero rows or zero columns is rejected, so every other method can rely on at
                // least one cell existing.
                if (value.GetLength(0) < 1 || value.GetLength(1) < 1)
                {
                    throw new ArgumentException("Grid2D should have at least 1 row or column");
                }

                _values = value;
            }
        }

        /// <summary>
        /// Newtonsoft.Json calls this constructor when reading JSON, so deserialized grids go
        /// through the same size check in the Values setter.
        /// </summary>
        [JsonConstructor]
        public Grid2D(double[,] values)
        {
            Values = values;
        }

        public override string ToString()
        {
            return $"Grid2D with {GetNumberOfColumns()}x{GetNumberOfRows()} resolution";
        }

        public string ToCsv()
        {
            StringBuilder outputStringBuilder = new StringBuilder();
            for (int row = 0; row < GetNumberOfRows(); row++)
            {
                for (int column = 0; column < GetNumberOfColumns(); column++)
                {

                    // Every value is followed by a semicolon, including the last one in a row, and
                    // each row ends with Environment.NewLine; a 2x3 grid gives two lines of three
                    // "value;" entries.
                    outputStringBuilder.Append($"{Values[row, column].ToStringReport()};");
                }

                outputStringBuilder.Append(Environment.NewLine);
            }
            return outputStringBuilder.ToString();
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Grid2D FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<Grid2D>(jsonString);
        }

        public Grid2D Clone()
        {
            // Array.Clone on a double array copies every element, so edits to the clone's array do
            // not reach this grid.
            return new Grid2D((double[,])Values.Clone());
        }

        public bool NumericalToleranceEquals(Grid2D another)
        {
            // Sizes are checked first so the cell loop never indexes past the other grid's array.
            // After that, the first cell that fails NumericalToleranceEqualsWithNaNsEquality ends
            // the comparison.
            if (GetNumberOfRows() != another.GetNumberOfRows())
            {
                return false;
            }

            if (GetNumberOfColumns() != another.GetNumberOfColumns())
            {
                return false;
            }

            for (int row = 0; row < GetNumberOfRows(); row++)
            {
                for (int column = 0; column < GetNumberOfColumns(); column++)
                {
                    if (!Values[row, column].NumericalToleranceEqualsWithNaNsEquality(another.Values[row, column]))
                    {
                        return false;
                    }
                }
            }

            return true;

        }


        public bool HasTheSameSizes(Grid2D another)
        {
            if (GetNumberOfColumns() != another.GetNumberOfColumns())
            {
                return false;
            }

            if (GetNumberOfRows() != another.GetNumberOfRows())
            {
                return false;
            }

            return true;
        }

        public int GetNumberOfColumns()
        {
            return Values.GetLength(1);
        }

        public int GetNumberOfRows()
        {
            return Values.GetLength(0);
        }

        public double GetDistanceBetweenColumnsNormalized()
        {
            // This is the spacing between neighbouring columns when the first column sits at ratio
            // 0.0 and the last at 1.0: 5 columns give 0.25. With one column it is 1.0/0 in double
            // arithmetic, i.e. positive infinity, which InterpolateBilinearly checks for.
            return 1.0 / (GetNumberOfColumns() - 1);
        }

        public double GetDistanceBetweenRowsNormalized()
        {
            return 1.0 / (GetNumberOfRows() - 1);
        }

        public int GetClosestIndexOfColumn(double ratio)
        {
            if (ratio < 0 || ratio > 1)
            {
                throw new ArgumentException("Column ratio parameter should be between 0 and 1.0");
            }

            // A ratio within 1e-08 of 1.0 maps to the last column, because columns * 1.0 would be
            // one past the last index. Otherwise the index is the truncated product: 4 columns and
            // ratio 0.6 give (int)2.4 = 2.
            if (Math.Abs(ratio - 1.0) < 1e-08)
            {
                return GetNumberOfColumns() - 1;
            }

            return (int)(GetNumberOfColumns() * ratio);
        }

        public int GetClosestIndexOfRow(double ratio)
        {
            if (ratio < 0 || ratio > 1)
            {
                throw new ArgumentException("Row ratio parameter should be between 0 and 1.0");
            }

            // Uses the same mapping as GetClosestIndexOfColumn, applied to the row count.
            if (Math.Abs(ratio - 1.0) < 1e-08)
            {
                return GetNumberOfRows() - 1;
            }

            return (int)(GetNumberOfRows() * ratio);
        }

        /// <summary>
        /// Returns pair of indices of columns between which column of queried ratio is located
        /// If asked for 1.0, then the indices of last two columns are returned
        /// If the grid has only one column (GetNumberOfColumns() == 1), (0,0) is returned
        /// </summary>
        public (int rowLowerIndex, int rowUpperIndex) GetClosestIndicesOfColumns(double ratio)
        {
            if (ratio < 0 || ratio > 1)
            {
                throw new ArgumentException("Column ratio parameter should be between 0 and 1.0");
            }

            // With one column there is no second index to pair with, so both ends are 0 and the
            // caller blends a column with itself.
            if (GetNumberOfColumns() == 1)
            {
                return (0, 0);
            }

            int lowerIndex;
            if (Math.Abs(ratio - 1.0) < 1e-08)
            {
                lowerIndex = GetNumberOfColumns() - 2;
            }
            else
            {
                // Columns sit at multiples of 1/(columns-1), so the lower index is the truncated
                // (columns-1)*ratio: 3 columns and ratio 0.75 give (int)1.5 = 1, pair (1, 2). At
                // 1.0 the last two columns are returned so the upper index stays in range.
                lowerIndex = (int)((GetNumberOfColumns() - 1) * ratio);
            }

            return (lowerIndex, lowerIndex + 1);
        }

        public (int rowLowerIndex, int rowUpperIndex) GetClosestIndicesOfRows(double ratio)
        {
            if (ratio < 0 || ratio > 1)
            {
                throw new ArgumentException("Row ratio parameter should be between 0 and 1.0");
            }

            if (GetNumberOfRows() == 1)
            {
                return (0, 0);
            }

            int lowerIndex;
            if (Math.Abs(ratio - 1.0) < 1e-08)
            {
                lowerIndex = GetNumberOfRows() - 2;
            }
            else
            {
                lowerIndex = (int)((GetNumberOfRows() - 1) * ratio);
            }

            return (lowerIndex, lowerIndex + 1);
        }


        /// <summary>
        /// // For given Grid2D and coordinates interpolate the value using nearest neighbour
        /// </summary>
        /// <param name="xRatio">X coordinate ratio normalized to [0.0-1.0] interval</param>
        /// <param name="yRatio">Y coordinate ratio normalized to [0.0-1.0] interval</param>
        public double InterpolateByNearestNeighbour(double xRatio, double yRatio)
        {
            // The row index comes from yRatio and the column index from xRatio, matching the [row,
            // column] layout. Either ratio outside [0, 1] throws.
            int closestRowIndex = GetClosestIndexOfRow(yRatio);
            int closestColumnIndex = GetClosestIndexOfColumn(xRatio);

            return Values[closestRowIndex, closestColumnIndex];
        }

        /// <summary>
        /// For given Grid2D and coordinates interpolate the value using bilinear interpolation
        /// </summary>
        /// <param name="xRatio">X coordinate ratio normalized to [0.0-1.0] interval</param>
        /// <param name="yRatio">Y coordinate ratio normalized to [0.0-1.0] interval</param>
        public double InterpolateBilinearly(double xRatio, double yRatio)
        {
            (int xLowerIndex, int xUpperIndex) = GetClosestIndicesOfColumns(xRatio);
            (int yLowerIndex, int yUpperIndex) = GetClosestIndicesOfRows(yRatio);

            // This is the ratio at which the lower column of the pair sits; with 3 columns and
            // lower index 1 it is 0.5. The parameter below is the distance past that column
            // measured in column spacings: xRatio 0.75 gives (0.75 - 0.5) / 0.5 = 0.5, halfway
            // between columns 1 and 2.
            double xNormalized = GetDistanceBetweenColumnsNormalized() * xLowerIndex;
            double yNormalized = GetDistanceBetweenRowsNormalized() * yLowerIndex;

            //Needed for special cases that handle one-dimensional grid after connecting
            double xParameter = Double.IsPositiveInfinity(GetDistanceBetweenColumnsNormalized()) ? 0 : (xRatio - xNormalized) / GetDistanceBetweenColumnsNormalized();
            double yParameter = Double.IsPositiveInfinity(GetDistanceBetweenRowsNormalized()) ? 0 : (yRatio - yNormalized) / GetDistanceBetweenRowsNormalized();

            // A ratio within 1e-08 of 1.0 forces the parameter to exactly 1.0, so a value just off
            // 1.0 still lands on the last column and the [0, 1] check in
            // InterpolateBilinearlyForParameter accepts it.
            double xEdgeCaseParameter = (Math.Abs(xRatio - 1.0) < 1e-08) ? 1.0 : xParameter;
            double yEdgeCaseParameter = (Math.Abs(yRatio - 1.0) < 1e-08) ? 1.0 : yParameter;

            // Corners go in the order row0Column0, row0Column1, row1Column0, row1Column1. The X
            // parameter therefore blends columns within each row, and the Y parameter then blends
            // the two rows.
            return Interval2D.InterpolateBilinearlyForParameter(xEdgeCaseParameter, yEdgeCaseParameter, Values[yLowerIndex, xLowerIndex],
                                                                Values[yLowerIndex, xUpperIndex],
                                                                Values[yUpperIndex, xLowerIndex],
                                                                Values[yUpperIndex, xUpperIndex]);
        }
    }
}
