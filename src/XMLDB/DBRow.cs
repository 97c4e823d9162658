/*
 * Keeps DBCell objects in insertion order. SetValue appends and refreshes CellCount, and GetValue
 * reads by zero-based index, throwing when out of range.
 */
using System.Collections.Generic;

namespace Wellevio.XMLDB
{
    public class DBRow
    {
        private List<DBCell> Row;

        public int CellCount;

        public DBRow()
        {
            this.Row = new List<DBCell>(); 
        }

        public void SetValue(DBCell cell)
        {
            Row.Add(cell);
            this.CellCount = Row.Count;
        }

        public DBCell GetValue(int index)
        {
            return Row[index];
        }
    }
}
