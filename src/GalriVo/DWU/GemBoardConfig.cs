/*
 * Defines small records for gem chances and flag limits, and the board settings that hold gem and
 * wave lists. Both lists start empty, and gems are looked up by id.
 */
using System.Collections.Generic;

namespace GalriVo.DWU
{
	public class GemChance 
    {
		public int id;
		public float chance;
	}
	public class FlagLimit 
    {
		public List<string> flags;
		public int limit;
	}
	public class GemBoardConfig 
    {
		public List<GemConfig> gems;
		public List<WaveConfig> waves;

        public GemBoardConfig() 
        {
            gems = new List<GemConfig>();
            waves = new List<WaveConfig>();
        }

        /// <summary>
        /// A linear scan that returns the first gem with a matching id, or null if none matches;
        /// with duplicate ids, only the earliest entry is ever found.
        /// </summary>
        public GemConfig GetGem(int id) 
        {
            for (int i = 0; i < gems.Count; i++) 
            {
                if (gems[i].id == id) 
                {
                    return gems[i];
                }
            }
            return null;
        }
	}
}
