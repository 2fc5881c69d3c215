using GalriVo.Utility;
using UniRx;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LocalizationTests : EngineTest
    {
        [Fact]
        public void LocaleTableLoadsTheFileAndFallsBackToEnglishForAnUnknownCode()
        {
            LocaleTable table = new LocaleTable();
            bool loaded = false;
            table.RefreshFromLocal().Subscribe(_ => loaded = true);
            RunUntil(() => loaded);

            table.SetLanguageCode("fr");
            Assert.Equal("fr", table.code);
            Assert.Equal("Jouer", table.Language("FE_PLAY").Value);

            table.SetLanguageCode("xx-un");
            Assert.Equal("en-us", table.code);
            Assert.Equal("Play", table.Language("FE_PLAY").Value);
            Assert.Equal("UNKNOWN ID: NO_SUCH_ID", table.LanguageForced("NO_SUCH_ID"));
        }
    }
}
