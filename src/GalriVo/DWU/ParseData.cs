/*
 * Holds a parsed sheet: column headers and rows of cell strings.
 */
using
System.Collections.Generic;

namespace GalriVo.DWU
{
    public class ParseData
    {
        public List<string> columns;
        public List<List<string>> rows;
    }
}
