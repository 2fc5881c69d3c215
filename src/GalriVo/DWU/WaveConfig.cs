/*
 * Gathers the settings for one wave: board dimensions defaulting to 6, gem chances, grid settings,
 * attribute lists for fills, success and failure, flag limits, the player and the enemy, and the
 * background and messages.
 */
using System.Collections.Generic;

namespace GalriVo.DWU
{
   public class WaveConfig 
    {
		public int numRows = 6;
		public int numCols = 6;
		public int size = 6;
		public List<GemChance> chances;
		public List<GridConfig> grids;
		public List<AttributeConfig> attributes;
		public List<AttributeConfig> success;
		public string successImage;
		public List<AttributeConfig> failure;
		public string failureImage;
		public List<AttributeConfig> initFill;
		public List<AttributeConfig> normalFill;
		public List<AttributeConfig> initPlayerFill;
		public List<AttributeConfig> normalPlayerFill;
		public List<FlagLimit> flagLimits;
		public PlayerConfig player; 
        public EnemyConfig enemy;
		public string background;
        public string victoryMessage;
        public string loseMessage;
        
        /// <summary>
        /// Only chances and attributes start as empty lists; the other lists stay null until
        /// assigned, and the background gets a default resource path.
        /// </summary>
        public WaveConfig()
        {
            chances = new List<GemChance>();
            attributes = new List<AttributeConfig>();
            background = "Sprites/Background/default";
        }
    }
}
