/*
 * Stores a column and row index pair. The parameterless constructor sets both to zero, and the
 * other constructor takes both values directly.
 */
namespace GalriVo.DWU
{
    public class GridData
    {
        public int colIndex;
        public int rowIndex;

        public GridData()
        {
            colIndex = 0;
            rowIndex = 0;
        }

        public GridData(int colIndex, int rowIndex)
        {
            this.colIndex = colIndex;
            this.rowIndex = rowIndex;
        }
    }
}
