using System;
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
            RunUntil(() => loaded);
        }

        /// <summary>The stage the level runs, as StageManager.LoadStage leaves it.</summary>
        static void PlayingStage(string name)
        {
            typeof(StageManager).GetField("gameConfig", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(StageManager.GetInstance(), new GameConfig { name = name });
        }

        string[] Posted()
        {
            const string prefix = "Log: Fabric event PlaySound: ";
            return Log.Where(l => l.StartsWith(prefix)).Select(l => l.Substring(prefix.Length).Split(' ')[0]).ToArray();
        }

        [Fact]
        public void AVoiceLineOfATypeIsChosenFromTheStagesListAndHoldsTheVoiceUntilItEnds()
        {
            PlayingStage("Story2_01");
            m_Sound.PlayMusicWithCurrentStage();
            m_Sound.PlayCurrentInGameVO("TurnLimit");
            Assert.Equal("mus/game/story2", Posted()[0]);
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
        public void AnUnknownStageGetsDefaultMusicAndNoVoiceAndAnUnknownTypeThrows()
        {
            PlayingStage("NoSuchStage");
            m_Sound.PlayMusicWithCurrentStage();
            m_Sound.PlayCurrentInGameVO("Win");
            Assert.Equal(new[] { "mus/game/default" }, Posted());

            PlayingStage("Story1_01");
            Assert.Throws<NullReferenceException>(() => m_Sound.PlayCurrentInGameVO("Cheer"));
            Assert.False(m_Sound.HasPlayingVO());
        }

        [Fact]
        public void AFrontEndEventIdIsPostedUnderItsFabricName()
        {
            FE_FabricEventManager.Post("openSettingsDialog");
            FE_FabricEventManager.Post("noSuchEvent");
            Assert.Equal(new[] { "ui/fePanelOpen" }, Posted());
            Assert.Contains("Warning: could not find front-end event 'noSuchEvent'. Please check fe_events.json", Log);
        }
    }
}
