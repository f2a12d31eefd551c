/*
 * Compares two DataTables by their row and column counts and by the cell values at the same
 * positions, using object.Equals on boxed values. Column names and types are not compared, and an
 * int 1 does not equal a double 1.0.
 */
using System.Data;

namespace NextDesignerImportExport
{
    public static class TableTools
    {
        public static bool CheckEquality(DataTable dataTableA, DataTable dataTableB)
        {
            if (dataTableA.Columns.Count != dataTableB.Columns.Count)
            {
                return false;
            }
            if (dataTableA.Rows.Count != dataTableB.Rows.Count)
            {
                return false;
            }

            for (int i = 0; i < dataTableA.Rows.Count; i++)
            {
                for (int j = 0; j < dataTableA.Columns.Count; j++)
                {
                    if (!Equals(dataTableA.Rows[i][j], dataTableB.Rows[i][j]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
