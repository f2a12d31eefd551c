/*
 * Builds Markdown reports from property dictionaries, DataTables and element scenes, and turns
 * Markdown into HTML. A report starts at ToMarkdownReport on a convertible object, which gets an
 * ElementScene. The scene's own properties become a two-column table. The scene is then split into
 * groups of same-named elements, and each group's properties are put into a string DataTable by
 * ToDataTable and written by the header and row helpers, either as is or transposed. Every builder
 * writes its headings at level one, and ShiftHeadings moves nested sections down afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Markdig;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Interfaces;

namespace NextDesignerImportExport
{
    public static class MarkdownReportTools
    {
        /// <summary>
        /// Adds shiftLevel hashes to each heading by replacing every "# " with shiftLevel + 1
        /// hashes and a space; "## " ends in "# ", so deeper headings grow by the same amount. With
        /// shiftLevel 1, "# A" becomes "## A" and "### B" becomes "#### B". A "# " inside ordinary
        /// text is changed as well. Only values above 5 are rejected.
        /// </summary>
        public static string ShiftHeadings(this string markdown, int shiftLevel)
        {
            if (shiftLevel > 5)
            {
                throw new ArgumentException("Cannot shift a header more than 5 places");
            }

            string replaceString = new string('#', shiftLevel + 1) + " ";

            string shifted = markdown.Replace("# ", replaceString);

            // Might need to do this multiple times
            for (int i = 0; i < 6; i++)
            {
                // Markdown headings stop at six levels. Each pass turns a run of seven hashes into
                // six, which shortens any longer run by one hash. The longest case, a level-six
                // heading shifted by 5, gives eleven hashes and needs five passes, so six passes
                // are enough.
                shifted = shifted.Replace("####### ", "###### ");
            }

            return shifted;
        }

        public static string ConvertMarkdownToHtml(this string markdown)
        {
            // The pipeline is built again on each call; its advanced extensions include the pipe
            // tables that the builders in this class write.
            MarkdownPipeline pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();
            // Every backslash becomes a forward slash before conversion, so no backslash can act
            // as a Markdown escape, and paths come out with '/'.
            return Markdig.Markdown.ToHtml(markdown.Replace("\\", "/"), pipeline);
        }

        public static string ConvertMarkdownToHtml(this string markdown, Style style)
        {
            // Puts the style's prepared head (doctype, inlined CSS, opening tags) before the
            // converted HTML and its tail after it, then ends with a newline.
            return "" + style.Head + Environment.NewLine + markdown.ConvertMarkdownToHtml() + style.Tail + "\n";
        }

        /// <summary>
        /// Writes one row per entry, in the dictionary's enumeration order. Keys and values are
        /// passed as format arguments, so braces in them are kept. With ignoreGuids, any key that
        /// contains "Guid" anywhere, with that exact case, is skipped. An empty dictionary yields
        /// only the title row and the separator row.
        /// </summary>
        public static string ToMarkdownTable(this Dictionary<string, string> dictionary, bool ignoreGuids = false, string nameTitle = "Property Name", string valueTitle = "Property Value")
        {
            var sb = new StringBuilder();

            // The titles are appended as plain text, so a '{' or '}' in a title is kept.
            sb.Append("| " + nameTitle + " | " + valueTitle + " |");
            sb.AppendFormat(Environment.NewLine);
            sb.AppendFormat("| -------------- | ------------- |");
            sb.AppendFormat(Environment.NewLine);

            foreach (var keyValuePair in dictionary)
            {
                if (ignoreGuids && keyValuePair.Key.Contains("Guid"))
                {
                    continue;
                }
                sb.AppendFormat("| {0} | {1} |", keyValuePair.Key, keyValuePair.Value);
                sb.AppendFormat(Environment.NewLine);
            }

            return sb.ToString();
        }

        /// <summary>
        /// The heading uses the runtime type name of the object, so a Door instance with the
        /// default title gives "# Door Properties", followed by a blank line and the table of its
        /// ToProperties dictionary.
        /// </summary>
        public static string ToMarkdownTable(this IProperties properties, bool ignoreGuids = false, string propertiesTitle = "Properties", string nameTitle = "Property Name", string valueTitle = "Property Value")
        {
            var sb = new StringBuilder();
            sb.AppendFormat("# {0} {1}", properties.GetType().Name, propertiesTitle);
            sb.AppendFormat(Environment.NewLine);
            sb.AppendFormat(Environment.NewLine);
            // The table text is appended as it is, so braces in property keys or values are kept.
            sb.Append(ToMarkdownTable(properties.ToProperties(), ignoreGuids, nameTitle, valueTitle));
            return sb.ToString();
        }

        public static string ToMarkdownTable(this IProperties properties, string title, bool ignoreGuids = false, string propertiesTitle = "Properties", string nameTitle = "Property Name", string valueTitle = "Property Value")
        {
            var sb = new StringBuilder();
            sb.AppendFormat("# {0} {1}", title, propertiesTitle);
            sb.AppendFormat(Environment.NewLine);
            sb.AppendFormat(Environment.NewLine);
            sb.Append(ToMarkdownTable(properties.ToProperties(), ignoreGuids, nameTitle, valueTitle));
            return sb.ToString();
        }

        public static string ToMarkdownTableHeader(this DataTable dataTable)
        {
            var strings = new List<string>();
            foreach (DataColumn column in dataTable.Columns)
            {
                strings.Add(column.ColumnName);
            }

            return ToMarkdownTableHeader(strings);
        }

        /// <summary>
        /// Header of a transposed table: the column's name, then that column's value in each row,
        /// so the first DataTable column becomes the header row.
        /// </summary>
        public static string ToMarkdownTableHeader(this DataColumn dataColumn, DataTable dataTable)
        {
            var strings = new List<string> { dataColumn.ColumnName };
            foreach (DataRow dataRow in dataTable.Rows)
            {
                strings.Add(dataRow[dataColumn.ColumnName].ToStringOrStringReport());
            }

            return ToMarkdownTableHeader(strings);
        }

        /// <summary>
        /// Writes the cells as one row, then a separator row with one "-" per cell; an empty list
        /// gives two rows that hold only "|".
        /// </summary>
        public static string ToMarkdownTableHeader(this List<string> strings)
        {
            var listA = new List<string>();
            var listB = new List<string>();

            foreach (var s in strings)
            {
                listA.Add(s);
                listB.Add("-");
            }

            var sb = new StringBuilder();
            sb.Append(ToMarkdownRow(listA));
            sb.Append(ToMarkdownRow(listB));
            return sb.ToString();
        }

        /// <summary>
        /// Cells come from ItemArray in column order, and an empty cell (DBNull) prints as an empty
        /// string.
        /// </summary>
        public static string ToMarkdownRow(this DataRow dataRow)
        {
            var strings = new List<string>();
            foreach (object rowItem in dataRow.ItemArray)
            {
                strings.Add(rowItem.ToStringOrStringReport());
            }

            return ToMarkdownRow(strings);
        }

        public static string ToMarkdownRow(this DataColumn dataColumn, DataTable dataTable)
        {
            var strings = new List<string>
            {
                dataColumn.ColumnName
            };
            foreach (DataRow dataRow in dataTable.Rows)
            {
                strings.Add(dataRow[dataColumn.ColumnName].ToStringOrStringReport());
            }

            return ToMarkdownRow(strings);
        }

        /// <summary>
        /// Each cell is written as "| cell ", and the row is closed with "|" and a line break, so
        /// ["a", "b"] gives "| a | b |".
        /// </summary>
        public static string ToMarkdownRow(this List<string> strings)
        {
            var sb = new StringBuilder();
            foreach (var s in strings)
            {
                sb.AppendFormat("| {0} ", s);
            }
            sb.AppendFormat("|");
            sb.AppendFormat(Environment.NewLine);

            return sb.ToString();
        }

        /// <summary>
        /// With transpose, each DataColumn becomes a row and the first column's values act as
        /// headings. For example, columns Name and Width with rows (A, 1) and (B, 2) give "| Name |
        /// A | B |", a separator row, and "| Width | 1 | 2 |". Transposing needs at least one
        /// column, because Columns[0] is read.
        /// </summary>
        public static string ToMarkdownTable(this DataTable dataTable, bool transpose = false)
        {
            var sb = new StringBuilder();

            if (transpose)
            {
                sb.Append(ToMarkdownTableHeader(dataTable.Columns[0], dataTable));

                for (int i = 1; i < dataTable.Columns.Count; i++)
                {
                    DataColumn dataColumn = dataTable.Columns[i];
                    sb.Append(dataColumn.ToMarkdownRow(dataTable));
                }
            }
            else
            {
                sb.Append(ToMarkdownTableHeader(dataTable));

                foreach (DataRow dataRow in dataTable.Rows)
                {
                    sb.Append(dataRow.ToMarkdownRow());
                }
            }


            return sb.ToString();
        }

        /// <summary>
        /// Writes a list item "-" followed by every cell of the row, each after one space, for
        /// example "- A 1.5".
        /// </summary>
        public static string ToMarkdownUnorderedListRow(this DataRow dataRow)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("-");
            foreach (object rowItem in dataRow.ItemArray)
            {
                sb.AppendFormat(" ");
                sb.Append(rowItem.ToStringOrStringReport());
            }
            sb.AppendFormat(Environment.NewLine);
            return sb.ToString();
        }

        public static string ToMarkdownUnorderedList(this DataTable dataTable)
        {
            var sb = new StringBuilder();

            foreach (DataRow dataRow in dataTable.Rows)
            {
                sb.Append(dataRow.ToMarkdownUnorderedListRow());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Makes one string column per property key, named and ordered as in the first object's
        /// dictionary, and one row per object in list order. Every object must have the same set of
        /// keys, though not in the same order, because each value is placed by its key name.
        /// </summary>
        public static DataTable ToDataTable(this List<IProperties> propertiesList)
        {
            if (propertiesList.Count < 1)
            {
                throw new ArgumentException("Cannot create a Markdown table for 0 elements");
            }

            var keyValuePairsList = propertiesList.Select(x => x.ToProperties()).ToList();

            if (!TextTools.CheckKeysEquality(keyValuePairsList))
            {
                throw new ArgumentException("Cannot create a Markdown table for elements that have different property keys");
            }

            var first = keyValuePairsList[0];
            var dataTable = new DataTable();
            foreach (var keyValuePair in first)
            {
                var dataColumn = new DataColumn();
                dataColumn.DataType = Type.GetType("System.String");
                dataColumn.ColumnName = keyValuePair.Key;
                dataTable.Columns.Add(dataColumn);
            }

            foreach (var keyValuePairs in keyValuePairsList)
            {
                var dataRow = dataTable.NewRow();

                foreach (var keyValuePair in keyValuePairs)
                {
                    dataRow[keyValuePair.Key] = keyValuePair.Value;
                }

                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        /// <summary>
        /// Builds the table with ToDataTable, so the empty-list and key-set checks apply here too.
        /// </summary>
        public static string ToMarkdownTable(this List<IProperties> propertiesList, bool transpose)
        {
            var dataTable = propertiesList.ToDataTable();
            return dataTable.ToMarkdownTable(transpose);
        }

        public static string ToMarkdownTable(this List<IProperties> propertiesList, string title, bool transpose, string propertiesTitle = "Properties")
        {
            var sb = new StringBuilder();
            sb.AppendFormat("# {0} {1}", title, propertiesTitle);
            sb.AppendFormat(Environment.NewLine);
            sb.AppendFormat(Environment.NewLine);
            sb.Append(propertiesList.ToMarkdownTable(transpose));
            return sb.ToString();
        }

        /// <summary>
        /// This method returns the markdown table that contains all elements that belong to the same scene
        /// Each ElementGroup is displayed differently since different data can be provided.
        /// </summary>
        public static string ToMarkdownTables(this ElementScene elementScene, HashSet<string> namesOfGroupsToTranspose, string propertiesTitle = "Properties")
        {
            // Each split scene is one group. The name of its first element is both the heading and
            // the key looked up in namesOfGroupsToTranspose. Each element is cast to IProperties,
            // which throws InvalidCastException for an element that does not implement it.
            // Elements in a group must share property keys.
            var sb = new StringBuilder();

            foreach (ElementScene splitScene in elementScene.SplitByElementNames())
            {
                var elementName = splitScene.Elements[0].Name;
                bool transpose = namesOfGroupsToTranspose.Contains(elementName);
                List<IProperties> propertiesForGroup = splitScene.Elements.Select(x => (IProperties)x).ToList();
                sb.Append(propertiesForGroup.ToMarkdownTable(elementName, transpose, propertiesTitle));
                sb.AppendFormat(Environment.NewLine);
                sb.AppendFormat(Environment.NewLine);
            }

            return sb.ToString();
        }

        public static string ToMarkdownReport(this ElementScene elementScene, HashSet<string> namesOfGroupsToTranspose, string chosenTitle, bool ignoreElements, string propertiesTitle, bool ignoreGuids = false, string nameTitle = "Property Name", string valueTitle = "Property Value")
        {
            var sb = new StringBuilder();
            sb.AppendFormat("# {0}", chosenTitle);
            sb.AppendFormat(Environment.NewLine);
            sb.AppendFormat(Environment.NewLine);
            sb.AppendFormat("## {0} {1}", chosenTitle, propertiesTitle);
            sb.AppendFormat(Environment.NewLine);
            sb.AppendFormat(Environment.NewLine);
            sb.Append(elementScene.ToProperties().ToMarkdownTable(ignoreGuids, nameTitle, valueTitle));
            sb.AppendFormat(Environment.NewLine);
            sb.AppendFormat(Environment.NewLine);

            if (!ignoreElements)
            {
                // Group headings are shifted one level to sit under the report title, so "# Door
                // Properties" becomes "## Door Properties". Groups use the default "Properties"
                // suffix and ignore ignoreGuids and the column titles; those only affect the scene
                // table above.
                sb.Append(elementScene.ToMarkdownTables(namesOfGroupsToTranspose).ShiftHeadings(1));
            }
            return sb.ToString();
        }

        public static string ToMarkdownReport(this IElementSceneConvertable elementSceneConvertable, HashSet<string> namesOfGroupsToTranspose, string titleReplacement = null, bool ignoreElements = false, string propertiesTitle = "Properties", bool ignoreGuids = false, string nameTitle = "Property Name", string valueTitle = "Property Value")
        {
            var elementScene = elementSceneConvertable.ToElementScene();
            // A null titleReplacement falls back to the runtime type name, while an empty string
            // is kept as the title.
            var chosenTitle = titleReplacement ?? elementSceneConvertable.GetType().Name;
            return elementScene.ToMarkdownReport(namesOfGroupsToTranspose, chosenTitle, ignoreElements, propertiesTitle, ignoreGuids, nameTitle, valueTitle);
        }
    }
}
