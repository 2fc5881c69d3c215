/*
 * Wraps a list of attributes, with no other state or behavior.
 */
using System.Collections.Generic;

namespace GalriVo.DWU
{
    public class GridConfig
    {
        public List<AttributeConfig> attributes;
    }
}
