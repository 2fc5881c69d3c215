/*
 * Describes one gem type with its colors, attributes and flags, all created as empty lists. It
 * provides flag and attribute-name lookups: HasAttribute relies on GetAttribute, and AddAttribute
 * wraps string parameters in a new AttributeConfig.
 */
using System.Collections.Generic;

namespace GalriVo.DWU
{
    public class GemConfig {
        public int id;
        public string name;
        public List<int> colors;
        public List<AttributeConfig> attributes;
        public List<string> flags;
        public GemConfig()
        {
            colors = new List<int>();
            attributes = new List<AttributeConfig>();
            flags = new List<string>();
        }

        /// <summary>
        /// Uses an exact, case-sensitive string match, and returns true on the first hit, so
        /// duplicate flags make no difference.
        /// </summary>
        public bool HasFlag(string flag)
        {
            for (int i = 0; i < flags.Count; i++)
            {
                if (flags[i] == flag)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// If parameters is left null, the attribute gets an empty parameter list, because the
        /// AttributeConfig constructor replaces a null array.
        /// </summary>
        public void AddAttribute(string name, string[] parameters = null) 
        {
            attributes.Add(new AttributeConfig(name, parameters));
        }

        public bool HasAttribute(string name) 
        {
            return GetAttribute(name) != null;
        }

        public AttributeConfig GetAttribute(string name) 
        {
            // Guards against the list having been replaced with null after construction; that case
            // is treated the same as not found.
            if (attributes != null) 
            {
                for (int i = 0; i < attributes.Count; i++) 
                {
                    if (attributes[i].name == name) 
                    {
                        return attributes[i];
                    }
                }
            }
            return null;
        }
    }
}
