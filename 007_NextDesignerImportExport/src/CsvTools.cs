using NextDesignerMathematics.Interfaces;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using static NextDesignerImportExport.TextTools;

namespace NextDesignerImportExport
{
    /// <summary>
    /// Every row this class builds ends with a trailing ";" after its last value and then a
    /// newline, so a reader splitting on ";" sees one empty field at the end of each line.
    /// </summary>
    public static class CsvTools
    {
        /// <summary>
        /// This method is needed to get a nicely formatted csv table for a later export.
        /// </summary>
        public static string ToCsvTable(this DataTable dataTable)
        {
            var sb = new StringBuilder();
            sb.Append(dataTable.ToCsvTableHeader());
            foreach (DataRow row in dataTable.Rows)
            {
                // Each row already carries its own newline from ToCsvRow, so nothing is added
                // between rows here.
                sb.Append(row.ToCsvRow());
            }
            return (sb.ToString());
        }

        /// <summary>
        /// This method is needed to get a nicely formatted csv table header (first row with columns' names).
        /// </summary>

        public static string ToCsvTableHeader(this DataTable dataTable)
        {
            var strings = new List<string>();
            foreach (DataColumn column in dataTable.Columns)
            {
                strings.Add(column.ColumnName);
            }
            return (strings.ToCsvRow());
        }

        /// <summary>
        /// Thsi method changes a row to a nicely formatted string composed of cell's values separated with a ";"  sign.
        /// </summary>

        public static string ToCsvRow(this DataRow dataRow)
        {
            List<string> strings = new List<string>();
            foreach (var item in dataRow.ItemArray)
            {
                // Cell values go in as they are, so a value holding ";" or a newline splits the
                // cell or the row on reading.
                strings.Add(item.ToStringOrStringReport());
            }
            return (strings.ToCsvRow());
        }

        /// <summary>
        /// Thsi method changes a list of strings to a nicely formatted string composed of values separated with a ";"  sign.
        /// </summary>
        public static string ToCsvRow(this List<string> strings)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in strings)
            {
                // The separator comes after every item, including the last; an empty list yields
                // just a newline.
                sb.AppendFormat("{0};", item);
            }
            sb.AppendFormat(System.Environment.NewLine);
            return sb.ToString();
        }

        /// <summary>
        /// This method saves anything convertable to csv to a file of a given path. The path MUST be complete - with the name of a file and ".csv" extension.
        /// </summary>     
        public static void Save(ICsvConvertable csvConvertable, string path)
        {
            // The check is case-sensitive, so ".CSV" is refused; a null path throws here before
            // any file is touched.
            if (!(path.EndsWith(".csv")))
            {
                throw new System.ArgumentException("Path to csv should end up with .csv extension");
            }
            // StreamWriter creates the file or overwrites an existing one with the same path.
            using (StreamWriter sw = new StreamWriter(path))
            {
                // WriteLine adds one more newline after the text, which itself usually ends with
                // one.
                sw.WriteLine(csvConvertable.ToCsv());
            }
        }
    }
}
