/*
 * Describes an enemy: its abilities, each an id with a cd value, plus an image name and
 * attributes.
 */
using System.Collections.Generic;

namespace GalriVo.DWU
{
    public class EnemyConfig 
    {
        public class Ability
        {
            public int id;
            public int cd;
        }

        public List<Ability> abilities;
        public string image;
        public List<AttributeConfig> attributes;
    }

}
