/*
 * Creates a localized copy of a DataTable and leaves the source untouched. Clone supplies the same
 * columns with no rows. Column names and string cells that contain an underscore are looked up in
 * the localizer, and each source row is then copied into the clone cell by cell in column order.
 */
using System;
using System.Data;
using NextDesignerConnector.DataModels.Enums;
using Microsoft.Extensions.Localization;

namespace NextDesignerConnector.Extensions;

public static class ReportsExtensions
{
    public static DataTable GetTranslated(this DataTable dataTable, IStringLocalizer stringLocalizer)
    {
        var translatedTable = dataTable.Clone();

        foreach (DataColumn column in translatedTable.Columns)
            if (column.ColumnName.Contains("_"))
            {
                var translatedColumnName = stringLocalizer.GetString(column.ColumnName);
                if (translatedColumnName == null)
                    throw new ArgumentException(
                        $"It looks like name of the column: {column.ColumnName} is not there in the resources.");
                // If two columns translate to the same name, the column collection rejects the
                // rename with a DuplicateNameException.
                column.ColumnName = translatedColumnName;
            }

        // Cells keep their positions, so the new array lines up with the cloned columns.
        // Non-string cells such as numbers or DBNull are copied unchanged; for example, a row
        // ("Type_Wall", 12.5) becomes (translated text, 12.5).
        foreach (DataRow dataTableRow in dataTable.Rows)
        {
            var newArray = new object[dataTableRow.ItemArray.Length];
            int i = 0;
            foreach (var cellValue in dataTableRow.ItemArray)
            {
                if (cellValue is string cellValueString)
                {
                    string translatedString;
                    if (cellValueString.Contains("_"))
                    {
                        translatedString = stringLocalizer.GetString(cellValueString);
                        if (translatedString == null)
                            throw new ArgumentException(
                                $"Cannot find: {cellValueString} in given resources.");
                    }
                    else
                    {
                        translatedString = cellValueString;
                    }


                    newArray[i] = translatedString;
                }
                else
                {
                    newArray[i] = cellValue;
                }

                i++;
            }

            translatedTable.Rows.Add(newArray);
        }

        return translatedTable;
    }
}
