/*
 * Places a Grid2D in the plane as equally sized cells, with Offset giving the centre of the cell
 * at row 0, column 0 and rows running toward smaller Y. Bounds, corners, centre and the Interval2D
 * form are all derived from Offset, CellSize and the grid's row and column counts. Position
 * queries convert a point to ratios within those bounds and flip the Y ratio before reading the
 * grid, because row 0 is the top. Both constructors clone the grid they receive, and the methods
 * that move the map or replace its values return new maps.
 */
using Newtonsoft.Json;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;

namespace NextDesignerMathematics.Data
{
    /// <summary>
    /// GridMap2D represents 2D grid of equally sized cells (CellSize)
    /// GridMap2D has Offset that represents the position of the top-left cell's center
    /// </summary>
    public class GridMap2D : IMap2D, IClone<GridMap2D>, IJsonConvertable
    {
        public Grid2D Grid2D { get; }

        private (double x, double y) _cellSize;
        public (double x, double y) CellSize
        {
            get
            {
                return _cellSize;
            }
            private set
            {
                // Both cell sides must exceed 1e-08; zero or negative sizes throw, which keeps the
                // width, height and bounds built from them positive.
                if (value.x <= 1e-08 || value.y <= 1e-08)
                {
                    throw new ArgumentException("Cannot have cells that are smaller than numerical tolerance");
                }

                _cellSize = value;
            }
        }

        public (double x, double y) Offset { get; }

        [JsonConstructor]
        public GridMap2D(Grid2D grid2D, (double x, double y) cellSize, (double x, double y) offset)
        {
            // The grid is cloned so later edits to the caller's Grid2D values do not change this
            // map.
            Grid2D = grid2D.Clone();
            CellSize = cellSize;
            Offset = offset;
        }

        public GridMap2D(Grid2D grid2D, Interval2D bounds)
        {
            // The bounds must have length in both X and Y; a line or point interval throws.
            if (bounds.GetIntervalType() != Enums.IntervalType.RectangleXY)
            {
                throw new ArgumentException("Bounds should be proper rectangle to create GridMap2D");
            }

            // Cell size is the bounds length divided by the cell count. Offset is half a cell in
            // from the left edge and half a cell down from the top edge: bounds X [0, 4], Y [0, 2]
            // with 4 columns and 2 rows give cells (1, 1) and Offset (0.5, 1.5).
            double xLength = bounds.IntervalX.GetStepLength(grid2D.GetNumberOfColumns());
            double yLength = bounds.IntervalY.GetStepLength(grid2D.GetNumberOfRows());

            double xCenter = bounds.IntervalX.Start + xLength / 2;
            double yCenter = bounds.IntervalY.End - yLength / 2;

            Grid2D = grid2D.Clone();
            CellSize = (xLength, yLength);
            Offset = (xCenter, yCenter);
        }

        public override string ToString()
        {
            return $"GridMap2D with {Grid2D.GetNumberOfColumns()}x{Grid2D.GetNumberOfRows()} resolution";
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static GridMap2D FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<GridMap2D>(jsonString);
        }

        public bool NumericalToleranceEquals(GridMap2D another)
        {
            if (!CellSize.x.NumericalToleranceEquals(another.CellSize.x))
            {
                return false;
            }

            if (!CellSize.y.NumericalToleranceEquals(another.CellSize.y))
            {
                return false;
            }

            if (!Offset.x.NumericalToleranceEquals(another.Offset.x))
            {
                return false;
            }

            if (!Offset.y.NumericalToleranceEquals(another.Offset.y))
            {
                return false;
            }

            if (!Grid2D.NumericalToleranceEquals(another.Grid2D))
            {
                return false;
            }

            return true;
        }

        public GridMap2D Clone()
        {
            return new GridMap2D(Grid2D.Clone(), (CellSize.x, CellSize.y), (Offset.x, Offset.y));
        }



        public double GetWidth()
        {
            return CellSize.x * Grid2D.GetNumberOfColumns();
        }

        public double GetHeight()
        {
            return CellSize.y * Grid2D.GetNumberOfRows();
        }

        public (double x, double y) GetTopLeftCorner()
        {
            // Offset is a cell centre, so the outer corner lies half a cell left and half a cell
            // up. With Offset (0.5, 1.5) and cells (1, 1) this is (0, 2), and the bottom-right
            // corner is (4, 0).
            return (Offset.x - CellSize.x / 2, Offset.y + CellSize.y / 2);
        }

        public (double x, double y) GetBottomRightCorner()
        {
            (double topLeftX, double topLeftY) = GetTopLeftCorner();

            return (topLeftX + GetWidth(), topLeftY - GetHeight());
        }

        public (double x, double y) GetCenter()
        {
            (double topLeftX, double topLeftY) = GetTopLeftCorner();

            return (topLeftX + GetWidth() / 2, topLeftY - GetHeight() / 2);
        }

        public GridMap2D GetMoved(double x, double y)
        {
            return new GridMap2D(Grid2D.Clone(), (CellSize.x, CellSize.y), (Offset.x + x, Offset.y + y));
        }

        public GridMap2D GetWithNewValues(Grid2D newGrid2D)
        {
            // Only the row and column counts are compared. The constructor then clones newGrid2D,
            // so the caller keeps its own grid.
            if (!Grid2D.HasTheSameSizes(newGrid2D))
            {
                throw new ArgumentException("Replacing values for GridMap2D is only possible when number of columns and rows fits the old one");
            }

            return new GridMap2D(newGrid2D, (CellSize.x, CellSize.y), (Offset.x, Offset.y));
        }

        public Interval2D ToInterval2D()
        {
            (double topLeftX, double topLeftY) = GetTopLeftCorner();
            (double bottomRightX, double bottomRightY) = GetBottomRightCorner();
            // The Y interval runs from the bottom edge to the top edge so that Start <= End holds
            // for Interval1D.
            return new Interval2D(new Interval1D(topLeftX, bottomRightX), new Interval1D(bottomRightY, topLeftY));
        }

        public double InterpolateByNearestNeighbour(double x, double y)
        {
            Interval2D bounds = ToInterval2D();

            (double xRatio, double yRatio) = bounds.GetRatio((x, y));

            return Grid2D.InterpolateByNearestNeighbour(xRatio, 1.0 - yRatio);
        }

        public ValueMap2D ToValueMap2D()
        {
            List<Value2D> nonNaNValues = new List<Value2D>();

            // Positions start at Offset, the centre of the top-left cell, and step by one cell
            // size right per column and down per row. Each Value2D therefore sits at its cell's
            // centre, and NaN cells are left out of the result.
            double rowTopLeftY = Offset.y;
            for (int row = 0; row < Grid2D.GetNumberOfRows(); row++)
            {
                double columnTopLeftX = Offset.x;
                for (int column = 0; column < Grid2D.GetNumberOfColumns(); column++)
                {
                    if (!Double.IsNaN(Grid2D.Values[row, column]))
                    {
                        nonNaNValues.Add(new Value2D((columnTopLeftX, rowTopLeftY), Grid2D.Values[row, column]));
                    }

                    columnTopLeftX += CellSize.x;
                }

              
                rowTopLeftY -= CellSize.y;
            }

            return new ValueMap2D(nonNaNValues);
        }
    }
}
