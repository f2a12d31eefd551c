/*
 * Partitions the XY bounding box of a set of line segments into square cells and records, for each
 * segment, the inclusive range of cell columns and rows its own bounding box covers. All work
 * happens in the constructor; afterwards queries use each segment's position in the list it was
 * built from. SegmentsMayIntersect is a conservative filter: segments whose cell ranges do not
 * overlap cannot meet, while overlapping ranges still need an exact test. The cell methods expose
 * the same layout as rectangles and row-major cell numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerMathematics.Data;

namespace NextDesignerGeometry.Geometry.Intersection
{
    public class SpatialGrid
    {

        private readonly List<Line> _lines;
        /// <summary>
        /// One entry per line, in the same order as _lines; the ranges are inclusive and are not
        /// clamped to the grid here.
        /// </summary>
        private readonly GridBounds[] _gridBounds; // Precomputed for each line

        private readonly double _cellSize;

        private readonly double _globalMinX;
        private readonly double _globalMinY;
        private readonly double _globalMaxX;
        private readonly double _globalMaxY;

        public SpatialGrid(List<Line> lines)
        {
            _lines = new List<Line>(lines);
            int length = _lines.Count;

            double globalMinX = double.MaxValue, globalMinY = double.MaxValue;
            double globalMaxX = double.MinValue, globalMaxY = double.MinValue;

            Interval3D[] lineBBoxIntervals = new Interval3D[length];

            for (int i = 0; i < length; i++)
            {
                var lineBBox = _lines[i].ToInterval3D();
                lineBBoxIntervals[i] = lineBBox;

                globalMinX = Math.Min(globalMinX, lineBBox.IntervalX.Start);
                globalMaxX = Math.Max(globalMaxX, lineBBox.IntervalX.End);

                globalMinY = Math.Min(globalMinY, lineBBox.IntervalY.Start);
                globalMaxY = Math.Max(globalMaxY, lineBBox.IntervalY.End);
            }

            _globalMinX = globalMinX;
            _globalMinY = globalMinY;
            _globalMaxX = globalMaxX;
            _globalMaxY = globalMaxY;

            // Compute grid cell size
            double worldWidth = globalMaxX - globalMinX;
            double worldHeight = globalMaxY - globalMinY;
            double worldArea = worldWidth * worldHeight;

            double area = worldArea / length;
            // The cell area comes out at 0.33 of the bounding area per line, which gives about
            // three cells per line: for a 10 by 10 box and one line, the side is sqrt(100 * 0.33)
            // ≈ 5.74.
            _cellSize = Math.Sqrt(area * 0.33);

            // When all lines lie along one horizontal or vertical line the box has zero area and
            // the size would be 0, so the index divisions below would divide by zero; 1 is used
            // instead.
            if (_cellSize <= 0)
            {
                _cellSize = 1;
            }

            double epsilon = 1e-8;

            _gridBounds = new GridBounds[length];
            for (int i = 0; i < length; i++)
            {
                var lineBBox = lineBBoxIntervals[i];

                int lineGridXStart = (int)Math.Floor((lineBBox.IntervalX.Start - globalMinX) / _cellSize);
                // The epsilon pushes an end lying exactly on a cell border into the next cell:
                // with cell size 2, minimum 0 and an interval from 1 to 4, the columns are 0 to
                // ceil(2.000000005) - 1 = 2 instead of 0 to 1, so a segment ending on a border
                // shares a cell with one starting there.
                int lineGridXEnd = (int)Math.Ceiling((lineBBox.IntervalX.End + epsilon - globalMinX) / _cellSize) - 1;

                int lineGridYStart = (int)Math.Floor((lineBBox.IntervalY.Start - globalMinY) / _cellSize);
                int lineGridYEnd = (int)Math.Ceiling((lineBBox.IntervalY.End + epsilon - globalMinY) / _cellSize) - 1;

                _gridBounds[i] = new GridBounds(lineGridXStart, lineGridXEnd, lineGridYStart, lineGridYEnd);
            }
        }

        public bool SegmentsMayIntersect(int i, int j)
        {
            GridBounds bIBounds = _gridBounds[i];
            GridBounds bJBounds = _gridBounds[j];

            // Inclusive range overlap on both axes; i and j are positions in the constructor's
            // line list.
            bool xOverlap = bIBounds.XEnd >= bJBounds.XStart && bJBounds.XEnd >= bIBounds.XStart;
            bool yOverlap = bIBounds.YEnd >= bJBounds.YStart && bJBounds.YEnd >= bIBounds.YStart;

            return xOverlap && yOverlap;
        }

        public List<Polyline> GetCells()
        {
            List<Polyline> cells = new List<Polyline>();

            // Generate all grid cells as rectangles
            int gridCountX = (int)Math.Ceiling((_globalMaxX - _globalMinX) / _cellSize);
            int gridCountY = (int)Math.Ceiling((_globalMaxY - _globalMinY) / _cellSize);

            for (int y = 0; y < gridCountY; y++)
            {
                for (int x = 0; x < gridCountX; x++)
                {
                    // Cells are generated row by row, so a cell's position in the returned list
                    // equals y * gridCountX + x, the same number the occupancy methods produce.
                    double cellMinX = _globalMinX + (x * _cellSize);
                    double cellMinY = _globalMinY + (y * _cellSize);
                    double cellMaxX = cellMinX + _cellSize;
                    double cellMaxY = cellMinY + _cellSize;

                    // Create a rectangle for the cell
                    List<Point> cellPoints = new List<Point>
                    {
                        new Point(cellMinX, cellMinY),
                        new Point(cellMaxX, cellMinY),
                        new Point(cellMaxX, cellMaxY),
                        new Point(cellMinX, cellMaxY),
                        new Point(cellMinX, cellMinY) // Closing the loop
                    };

                    cells.Add(new Polyline(cellPoints));
                }
            }

            return cells;
        }

        public List<int> GetOccupiedCellIndices()
        {
            int gridCountX = (int)Math.Ceiling((_globalMaxX - _globalMinX) / _cellSize);
            int gridCountY = (int)Math.Ceiling((_globalMaxY - _globalMinY) / _cellSize);

            HashSet<int> occupiedIndices = new HashSet<int>();

            foreach (var bounds in _gridBounds)
            {
                int xStart = Math.Max(bounds.XStart, 0);
                // Clamping is needed because the epsilon can place a line that ends on the box
                // edge one cell past the grid: width 10 and cell size 5 give 2 columns, but an end
                // at x = 10 gets column 2, which is clamped to 1.
                int xEnd = Math.Min(bounds.XEnd, gridCountX - 1);
                int yStart = Math.Max(bounds.YStart, 0);
                int yEnd = Math.Min(bounds.YEnd, gridCountY - 1);

                for (int y = yStart; y <= yEnd; y++)
                {
                    for (int x = xStart; x <= xEnd; x++)
                    {
                        int index = y * gridCountX + x;
                        occupiedIndices.Add(index);
                    }
                }
            }

            // The set keeps each cell shared by several lines only once; HashSet does not specify
            // the order of the returned list.
            return occupiedIndices.ToList();
        }

        public List<List<int>> GetOccupiedIndicesBySegment()
        {
            int gridCountX = (int)Math.Ceiling((_globalMaxX - _globalMinX) / _cellSize);
            int gridCountY = (int)Math.Ceiling((_globalMaxY - _globalMinY) / _cellSize);

            List<List<int>> occupiedIndices = new List<List<int>>();

            foreach (var bounds in _gridBounds)
            {
                List<int> segmentIndices = new List<int>();

                int xStart = Math.Max(bounds.XStart, 0);
                int xEnd = Math.Min(bounds.XEnd, gridCountX - 1);
                int yStart = Math.Max(bounds.YStart, 0);
                int yEnd = Math.Min(bounds.YEnd, gridCountY - 1);

                for (int y = yStart; y <= yEnd; y++)
                {
                    for (int x = xStart; x <= xEnd; x++)
                    {
                        int index = y * gridCountX + x;
                        segmentIndices.Add(index);
                    }
                }
                // One list per line, in constructor order; a cell shared by several lines appears
                // in each of their lists.
                occupiedIndices.Add(segmentIndices);
            }

            return occupiedIndices;
        }

        /// <summary>
        /// Inclusive column and row range of one line's bounding box, in cell units counted from
        /// the global minimum.
        /// </summary>
        private readonly struct GridBounds
        {
            public int XStart { get; }
            public int XEnd { get; }
            public int YStart { get; }
            public int YEnd { get; }

            public GridBounds(int xStart, int xEnd, int yStart, int yEnd)
            {
                XStart = xStart;
                XEnd = xEnd;
                YStart = yStart;
                YEnd = yEnd;
            }
        }
    }
}
