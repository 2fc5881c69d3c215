/*
 * Checks LocaleTable's language switching, on a table loaded from the local file and on the shared
 * instance. Also checks that a LocaleText label and an InfinityLocalizer follow a switch at once.
 */
using GalriVo.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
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

            // fr is a loaded code, so it is kept as given.
            table.SetLanguageCode("fr");
            Assert.Equal("fr", table.code);
            Assert.Equal("Jouer", table.Language("FE_PLAY").Value);

            // An unknown code falls back to en-us rather than being kept.
            table.SetLanguageCode("xx-un");
            Assert.Equal("en-us", table.code);
            Assert.Equal("Play", table.Language("FE_PLAY").Value);
            // A missing id gives a marker string that contains the id.
            Assert.Equal("UNKNOWN ID: NO_SUCH_ID", table.LanguageForced("NO_SUCH_ID"));
        }

        [Fact]
        public void LabelsAndLocalizersFollowALanguageSwitch()
        {
            LocaleTable table = LocaleTable.GetInstance();
            bool loaded = false;
            table.Refresh().Subscribe(_ => loaded = true);
            RunUntil(() => loaded);
            table.SetLanguageCountry(LanguageCodes.Country.EnglishUS);

            GameObject label = new GameObject("PlayButton");
            Text text = new GameObject("Text").AddComponent<Text>();
            text.transform.SetParent(label.transform, false);
            // The Text child gets FE_PLAY's string in the current language straight away.
            label.AddComponent<LocaleText>().SetLocaleID("FE_PLAY");
            InfinityLocalizer localizer = label.AddComponent<InfinityLocalizer>();
            Assert.Equal("Play", text.text);

            // No frame is run between the switch and the check, so the label updates
            // synchronously.
            table.SetLanguageCountry(LanguageCodes.Country.French);
            Assert.Equal("Jouer", text.text);
            Assert.Equal("Jouer", localizer.GetLoc("FE_PLAY"));
            table.SetLanguageCountry(LanguageCodes.Country.EnglishUS);
            Assert.Equal("Play", text.text);
        }
    }
}
