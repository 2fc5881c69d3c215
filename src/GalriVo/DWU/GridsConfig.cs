/*
 * Treats a flat list as a square grid that is read by column and row, with a fallback value for
 * missing data. Set supplies both the list and the fallback, and Get maps coordinates to a list
 * position.
 */
using System;
using System.Collections.Generic;

namespace GalriVo.DWU
{
    public class GridsConfig<T>
    {
        protected List<T> grids; 
        protected object defaultValue;

        public GridsConfig()
        {

        }

        public void Set(List<T> grids, object defaultValue = null)
        {
            this.grids = grids;
            this.defaultValue = defaultValue;
        }

        public T Get(int colIndex, int rowIndex)
        {
            // Before Set is called, or with an empty list, every lookup yields the fallback.
            if (grids == null || grids.Count == 0)
            {
                return (T)defaultValue;
            }
            // Width is the floor of the square root of the count. With 36 entries the width is 6,
            // so column 2, row 3 maps to index 3*6+2 = 20; a count of 40 also gives width 6.
            int width = (int)Math.Sqrt(grids.Count);
            int index = rowIndex * width + colIndex;
            if (index < grids.Count)
            {
                return grids[index];
            }
            return (T)defaultValue;
        }
    }
}
