/*
 * Describes the player: one ability given as an id and a color list, plus an image name and
 * attributes.
 */
using System.Collections.Generic;

namespace GalriVo.DWU
{
    public class PlayerConfig 
    {
        public class Ability
        {
            public int id;
            public List<int> colors;
        }
        public Ability ability;
        public string image;
        public List<AttributeConfig> attributes;
    }

}
