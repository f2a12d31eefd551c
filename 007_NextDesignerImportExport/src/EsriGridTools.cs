using NextDesignerMathematics.Data;
using System;
using System.Collections.Generic;
using System.IO;
using static NextDesignerImportExport.TextTools;

namespace NextDesignerImportExport
{
    /// <summary>
    /// Rows are stored top-down as in the file, so row 0 is the northernmost one and the Y offset
    /// points at its cell centres.
    /// </summary>
    public static class EsriGridTools
    {
        /// <summary>
        /// Tries to convert an Esri Grid (.asc file) into GridMap2D object.
        /// </summary>
        public static GridMap2D CreateFromEsriGridFile(string path)
        {
            ///This methods supports the following format for the .asc files:
            ///Headers:
            /// ncols         &lt;number of cellsizes in x axis&gt;
            /// nrows          &lt;number of cells in y axis&gt;
            /// xllcorner    &lt;x-coordinate of the lower left corner of the grid&gt;
            /// yllcorner   &lt;y-coordinate of the lower left corner of the grid&gt;
            ///Instead of xllcorner and yllcorner following headers can be used (offsets are cellsize/2):
            ///xllcenter and yllcenter
            ///     Variables: xllcorner and xllcenter are x-axis coordinates for the grid
            ///     yllcorner and yllcenter is a y-axis coordinate for the grid
            ///     cellsize is a cell size 
            /// nodata_value    &lt;value a which we want to mark a cell value as empty. e.g. -9999&gt;
            ///Instead of cellsize following headers can be used:
            ///dx and dy
            ///Content of a file beneath the header should looke like:
            /// Example grid:
            /// [ [ 0, 0 ],
            /// [ 3, 3 ],
            /// [ -9999, 2 ] ]
            /// Example content of a file:
            /// ncols 2
            /// nrows 3
            /// xllcorner 0
            /// yllcorner 0
            /// cellsize 1
            /// nodata_value -9999
            /// 0 0
            /// 3 3
            /// -9999 2


            if (!(path.EndsWith(".asc")))
            {
                throw new System.ArgumentException("Make sure that path to Esri Grid is correct and ends up with .asc extension");
            }

            var fileContent = File.ReadAllLines(path);

            (Dictionary<string, string> headerDictionary, int startOfDataContentIndex) = GetHeaderDictionary(fileContent);

            // The header dictionary always holds every known key, so a header line missing from
            // the file shows up here as an empty string rather than a missing key.
            if (headerDictionary["ncols"] == string.Empty || headerDictionary["nrows"] == string.Empty)
            {
                throw new System.ArgumentException("Header lacks ncols and/or nrows");
            }

            var numberOfColumns = headerDictionary["ncols"].TryGetInt();
            var numberOfRows = headerDictionary["nrows"].TryGetInt();

            (double cellSizeOnX, double cellSizeOnY) gridCellSizes;
            (double westCellCenterOffsetOnX, double southCellCenterOffsetOnY) gridCellCenterOffsets;

            if (headerDictionary["cellsize"] != string.Empty)
            {
                var cellSize = headerDictionary["cellsize"].TryGetDouble();
                gridCellSizes = (cellSize, cellSize);
            }
            else if (headerDictionary["dx"] != string.Empty && headerDictionary["dy"] != string.Empty)
            {
                var cellSizeOnX = headerDictionary["dx"].TryGetDouble();
                var cellSizeOnY = headerDictionary["dy"].TryGetDouble();
                gridCellSizes = (cellSizeOnX, cellSizeOnY);
            }
            else throw new System.ArgumentException("Couldn't get cell sizes");


            if (headerDictionary["xllcorner"] != string.Empty && headerDictionary["yllcorner"] != string.Empty)
            {
                var xllcorner = headerDictionary["xllcorner"].TryGetDouble();
                var yllcorner = headerDictionary["yllcorner"].TryGetDouble();
                // Corner origin, shifted half a cell to the centre and then up to the top row.
                // Example: yllcorner 0, cellsize 1, nrows 3 gives Y offset 0.5 + 2 = 2.5.
                gridCellCenterOffsets = (xllcorner + gridCellSizes.cellSizeOnX / 2,
                                         yllcorner + gridCellSizes.cellSizeOnY / 2 + (numberOfRows - 1) * gridCellSizes.cellSizeOnY);
            }
            else if (headerDictionary["xllcenter"] != string.Empty && headerDictionary["yllcenter"] != string.Empty)
            {
                var xllcenter = headerDictionary["xllcenter"].TryGetDouble();
                var yllcenter = headerDictionary["yllcenter"].TryGetDouble();
                // Already centres, so only the shift up to the top row is added: yllcenter 0, dy
                // 1, nrows 3 gives 2.
                gridCellCenterOffsets = (xllcenter,
                                         yllcenter + (numberOfRows - 1) * gridCellSizes.cellSizeOnY);
            }
            else throw new System.ArgumentException("Couldn't get the offsets for grid");

            // Stays empty when the header has no nodata_value; then no cell ever matches it, and
            // every value is parsed as a number.
            var noDataValue = headerDictionary["nodata_value"];

            // The row count counts every remaining line, so a trailing blank line makes it one too
            // large and the file is refused.
            var numberOfRowsInFileContent = fileContent.Length - startOfDataContentIndex;

            if (numberOfRowsInFileContent != numberOfRows)
            {
                throw new System.ArgumentException($"File is structured incorrectly, because number of rows: {numberOfRowsInFileContent} != nrows: {numberOfRows}");
            }

            var gridValues = new double[numberOfRows, numberOfColumns];
            for (int i = 0; i < numberOfRowsInFileContent; i++)
            {
                var values = fileContent[i + startOfDataContentIndex].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                if (values.Length != numberOfColumns)
                {
                    throw new System.ArgumentException($"File is structured incorrectly, because number of columns: {values.Length} != ncols: {numberOfColumns}");
                }

                for (int j = 0; j < values.Length; j++)
                {
                    var value = values[j];
                    // No-data cells are matched by exact text, so "-9999" and "-9999.0" are
                    // treated as different values.
                    gridValues[i, j] = value == noDataValue ? Double.NaN : value.TryGetDouble();
                }
            }

            return new GridMap2D(new Grid2D(gridValues), gridCellSizes, gridCellCenterOffsets);
        }

        public static (Dictionary<string, string>, int) GetHeaderDictionary(string[] fileContent)
        {
            var headerDictionary = new Dictionary<string, string>(){
                        {"ncols", string.Empty},
                        {"nrows", string.Empty},
                        {"xllcorner", string.Empty},
                        {"yllcorner", string.Empty},
                        {"xllcenter", string.Empty},
                        {"yllcenter", string.Empty},
                        {"cellsize", string.Empty},
                        {"dx", string.Empty},
                        {"dy", string.Empty},
                        {"nodata_value", string.Empty}
                    };

            int counter = 0;

            foreach (var row in fileContent)
            {
                var values = row.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // The header ends at the first line with more than two tokens or one starting with
                // a non-letter; a one-column grid whose single value begins with a letter would be
                // taken for a header line.
                if (values.Length > 2 || (values.Length > 0 && !char.IsLetter(values[0][0]))) break;
                // A blank line, or a single word, inside the header throws here.
                if (values.Length < 2)
                {
                    throw new System.ArgumentException($"Could not parse properly the line of a header: {row}");
                }
                var variableString = values[0].ToLower();
                var valueString = values[1];
                if (headerDictionary.ContainsKey(variableString))
                {
                    headerDictionary[variableString] = valueString;
                    // The count is the number of header lines, which is also the index of the
                    // first data line; this holds only because no header line is skipped without
                    // throwing.
                    counter++;
                }
                else
                {
                    throw new System.ArgumentException("Could not recognize header variable: " + variableString);
                }
            }

            return (headerDictionary, counter);
        }
    }
}
