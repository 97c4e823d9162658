/*
 * Holds one named string value, the unit a DBRow collects.
 */
using System;

namespace Wellevio.XMLDB
{
    public class DBCell
    {
        public String Name
        {
            get;
            set;
        }

        public String Value
        {
            get;
            set;
        }
    }
}
