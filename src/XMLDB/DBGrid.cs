/*
 * Keeps DBRow objects in insertion order. SetRow appends and updates RowCount, and GetRow reads by
 * zero-based index, throwing when out of range.
 */
using System.Collections.Generic;

namespace Wellevio.XMLDB
{
    public class DBGrid
    {
        public int RowCount
        {
            get;
            set;
        }

        private List<DBRow> Rows;

        public DBGrid()
        {
            Rows = new List<DBRow>();
        }

        public DBRow GetRow(int row)
        {
            return Rows[row];
        }

        public void SetRow(DBRow row)
        {
            Rows.Add(row);
            this.RowCount = Rows.Count;
        }
    }
}
