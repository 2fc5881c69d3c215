/*
 * Checks the SoundManager's music and voice lines, and the posting of front-end events, through
 * the Fabric manager. Each test starts with the Fabric manager and an initialised SoundManager.
 * Sounds are observed by reading the engine log, where each posted event appears as a "PlaySound"
 * line.
 */
using System.Linq;
using FrontEnd.DWU;
using GalriVo.DWU;
using UniRx;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SoundTests : EngineTest
    {
        readonly SoundManager m_Sound;

        public SoundTests()
        {
            SceneParts.Fabric();
            m_Sound = SoundManager.GetInstance();
            bool loaded = false;
            m_Sound.Init().Subscribe(_ => loaded = true);
            // RunUntil is inherited from EngineTest and waits until the SoundManager's Init has
            // emitted.
            RunUntil(() => loaded);
        }

        /// <summary>Loads a stage as the game's world does: StageManager.Init, then LoadStage (with a path, as the
        /// development menu's go-to-stage gives it).</summary>
        void PlayingStage(string path)
        {
            bool loaded = false;
            // LoadStage is only chained after Init has emitted, so the stage loads into an
            // initialised manager.
            StageManager.GetInstance().Init().SelectMany(_ => StageManager.GetInstance().LoadStage(path)).Subscribe(_ => loaded = true);
            RunUntil(() => loaded);
        }

        string[] Posted()
        {
            const string prefix = "Log: Fabric event PlaySound: ";
            // Keeps the event name after the prefix, up to the first space. For example
            // "…PlaySound: ui/feSelect on X" gives "ui/feSelect".
            return Log.Where(l => l.StartsWith(prefix)).Select(l => l.Substring(prefix.Length).Split(' ')[0]).ToArray();
        }

        [Fact]
        public void AVoiceLineOfATypeIsChosenFromTheStagesListAndHoldsTheVoiceUntilItEnds()
        {
            PlayingStage("Stages/Story2Level/Story2_01");
            m_Sound.PlayMusicWithCurrentStage();
            Assert.True(m_Sound.PlayCurrentInGameVO("TurnLimit"));
            Assert.Equal("mus/game/story2", Posted()[0]);
            // The voice line is picked from the stage's TurnLimit lines, so either entry is
            // accepted.
            Assert.Contains(Posted()[1], new[] { "vo/game/Story2_01/TurnLimit01", "vo/game/Story2_01/TurnLimit02" });
            Assert.Equal("TurnLimit", m_Sound.playingCurrentVOType);

            // Another line waits for this one, unless it overwrites it.
            Assert.False(m_Sound.PlayVO("vo/game/Story2_01/Win01"));
            Engine.Run(70);
            Assert.False(m_Sound.HasPlayingVO());
            Assert.Equal("", m_Sound.playingCurrentVOType);
            Assert.True(m_Sound.PlayVO("vo/game/Story2_01/Win01"));
            Assert.Equal(3, Posted().Length);
        }

        [Fact]
        public void WithoutAFabricManagerAVoiceLineFailsAndRecordsNoType()
        {
            // DestroyImmediate removes the manager at once, before the stage loads.
            Object.DestroyImmediate(Object.FindObjectOfType<Fabric.FabricManager>().gameObject);
            PlayingStage("Stages/Story2Level/Story2_01");
            Assert.False(m_Sound.PlayCurrentInGameVO("TurnLimit"));
            Assert.Equal("", m_Sound.playingCurrentVOType);
            Assert.False(m_Sound.PlayVO("vo/game/Story2_01/Win01"));
        }

        [Fact]
        public void AFrontEndEventIdIsPostedUnderItsFabricName()
        {
            FE_FabricEventManager.Post("openSettingsDialog");
            FE_FabricEventManager.Post("noSuchEvent");
            // Only the known id is posted, under its Fabric name. The unknown id only logs a
            // warning.
            Assert.Equal(new[] { "ui/fePanelOpen" }, Posted());
            Assert.Contains("Warning: could not find front-end event 'noSuchEvent'. Please check fe_events.json", Log);
        }
    }
}
