using GalriVo.DWU;
using UniRx;
using Xunit;

namespace Game.Tests
{
    public class StoryPackTests : EngineTest
    {
        [Fact]
        public void StoryPacksLoadWithTheirFreeLevelsPayCodesAndDownloadNames()
        {
            bool loaded = false;
            StoryPackManager.LoadFromFile("storypacks.json").Subscribe(ok => loaded = ok);
            RunUntil(() => loaded);

            Assert.Equal(new[] { "story_pack_001", "story_pack_002" }, StoryPackManager.GetDisplayablePackNames());
            Assert.Equal(new[] { "story_pack_001", "story_pack_002" }, StoryPackManager.GetAllDefinedPackNames());
            Assert.True(StoryPackManager.GetPack("story_pack_001").free >= 100);
            Assert.Equal(1, StoryPackManager.GetPack("story_pack_002").free);
            Assert.Equal("story_pack_002", StoryPackManager.GetIAPCodeForPack("story_pack_002"));
            Assert.Null(StoryPackManager.GetPack("no_such_pack"));
            Assert.Null(StoryPackManager.GetIAPCodeForPack(""));

            // Callers add "common" to the list they get: the next call must not see it.
            StoryPackManager.GetDownloadPackNames("story_pack_002").Add("common");
            Assert.Equal(new[] { "story_pack_002" }, StoryPackManager.GetDownloadPackNames("story_pack_002"));
        }
    }
}
