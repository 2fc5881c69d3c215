/*
 * Top-level settings holding a name, the gem board setup and the ability list.
 */
using System.Collections.Generic;

namespace GalriVo.DWU
{
    public class GameConfig 
    {
        public string name;
        public GemBoardConfig gemboard;
        public List<AbilityConfig> abilities;
    }
}
