/*
 * Holds one ability's settings as public fields: id and name, limit values and flags, a skip flag,
 * a cast attribute and further attributes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GalriVo.DWU
{
    public class AbilityConfig
    {
        public int id;
        public string name;
        public int limit;
        public bool skipActivate;
        public AttributeConfig cast;
        public List<AttributeConfig> attributes;
        public List<string> limitFlags;
        public int limitQty;
        public int limitType;
    }
}
