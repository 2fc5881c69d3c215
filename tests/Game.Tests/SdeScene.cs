using UniRx;
using UnityEngine;
using ValvaRel;

namespace Game.Tests
{
    /// <summary>The visual-novel stage a level's scene holds (the host's Scenes.Stage builds it), with the Fabric manager,
    /// the front-end audio events and the locale table the start chain otherwise brings.</summary>
    static class SdeScene
    {
        public const string Sample = "Data/InGameSDE/conversations/story_pack_001/sample";

        public static NVRunner Build()
        {
            SceneParts.Fabric();
            bool loaded = false;
            GalriVo.Utility.LocaleTable.GetInstance().Refresh().Subscribe(_ => loaded = true);
            Xunit.Assert.True(Engine.RunUntil(() => loaded, 60));
            Scenes.Stage();
            Xunit.Assert.True(Engine.RunUntil(() => NVRunner.Instance != null, 60));
            return NVRunner.Instance;
        }

        public static GameObject Find(string path)
        {
            return GameObject.Find("SDECanvas/SDERoot/" + path);
        }
    }
}
