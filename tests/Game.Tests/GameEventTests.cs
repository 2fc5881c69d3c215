/*
 * Builds a GameWorld with a GemBoard child and sends the board's status events directly, to check
 * that InGameAchievementController unlocks Story1_01's two achievements only on a win whose play
 * met the condition. Send calls Trigger on each component implementing the interface in turn.
 * PlayTurns wraps each match between a player-phase begin and finish, so each loop pass is one
 * turn. Wave-begin events at wave 0 start a new play, so a loss or an over-long win is not carried
 * forward.
 */
using System.Collections.Generic;
using GalriVo.DWU;
using UniRx;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The achievement tracker on the game's board, sent the board's events.</summary>
    public class GameEventTests : EngineTest
    {
        /// <summary>
        /// The board object; components added to it receive the sent events.
        /// </summary>
        readonly GameObject board;

        public GameEventTests()
        {
            GameObject world = new GameObject("GameWorld");
            board = new GameObject("GemBoard");
            board.transform.SetParent(world.transform);
            board.AddComponent<GemBoard>();
            world.AddComponent<GameWorld>();
        }

        void Send<T>(params object[] args)
        {
            // Nothing runs until the sequence is subscribed; it then calls Trigger with args on
            // each T component in order.
            board.DoRxComponentsBySequence<T, Unit>("Trigger", args).Subscribe();
        }

        void PlayTurns(int turns, int gemsPerTurn)
        {
            for (int i = 0; i < turns; i++)
            {
                Send<IGameStatusAtPlayerPhaseBegin>();
                OneMatchData match = new OneMatchData();
                // Each match holds gemsPerTurn new gem objects; 2 turns of 15 make 30 cleared
                // gems.
                for (int g = 0; g < gemsPerTurn; g++) match.AddGem(new GameObject("gem"));
                Send<IGameStatusAtGemBoardOneMatch>(match);
                Send<IGameStatusAtPlayerPhaseFinish>();
            }
        }

        [Fact]
        public void LevelAchievementsUnlockOnAWinOnlyWhenTheirConditionHeld()
        {
            // Story1Level/Story1_01 (the stage manager's default): win within 10 turns; clear 30 gems.
            Main.ActiveSave = new SaveData();
            // Three other Story1Level achievements are set won first, so once Story1_01's two
            // unlock, all five of the pack count as unlocked.
            foreach (string won in new[] { "Story1Level/Story1_02/1", "Story1Level/Story1_02/2", "Story1Level/Story1_03/1" }) Main.ActiveSave.SetAchievementStatus(won, true);
            // Precondition: the stage manager is at Story1_01, whose details are read below.
            Assert.Equal("Stages/Story1Level/Story1_01.json", StageManager.GetInstance().CurrentPath.Value);
            GemBoard.GetInstance().currentWaveIndex.Value = 0;
            // The tracker is added before Run so it is among the board controllers that receive
            // it.
            board.AddComponent<InGameAchievementController>();
            board.DoRxComponents<IGemBoardControllerInterface, Unit>("Run").Subscribe();
            Send<IGameStatusAtWaveBeginForStory>();
            Send<IGameStatusAtWaveBegin>();
            List<AchievementDetail> details = LevelAndAchievementSystem.Instance.GetLevelInfoByStoryPackNameAndLevelName("Story1Level", "Story1_01").achievementList;

            // 30 gems in 2 turns meets both conditions, but a loss unlocks nothing.
            PlayTurns(2, 15);
            GemBoard.GetInstance().NotifyLose();
            Assert.False(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[0]));
            Assert.False(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[1]));

            Send<IGameStatusAtWaveBeginForStory>();
            Send<IGameStatusAtWaveBegin>();
            // 11 turns of 1 gem is one turn too many and 19 gems short, so even a win unlocks
            // nothing.
            PlayTurns(11, 1);
            GemBoard.GetInstance().NotifyWin();
            Assert.False(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[0]));
            Assert.False(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[1]));

            // A new play of the level: 16 gems in each of its two waves, 32 in all.
            Send<IGameStatusAtWaveBeginForStory>();
            Send<IGameStatusAtWaveBegin>();
            PlayTurns(2, 8);
            GemBoard.GetInstance().NotifyWin();
            // Won within 2 turns, so details[0] unlocks; 16 gems so far is short of 30, so
            // details[1] stays locked.
            Assert.True(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[0]));
            Assert.False(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[1]));
            // Moving to wave 1 keeps this play's count, so the next 16 gems bring it to 32.
            GemBoard.GetInstance().currentWaveIndex.Value = 1;
            Send<IGameStatusAtWaveBeginForStory>();
            Send<IGameStatusAtWaveBegin>();
            PlayTurns(2, 8);
            GemBoard.GetInstance().NotifyWin();
            Assert.True(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[1]));

            int unlocked, amount;
            LevelAndAchievementSystem.Instance.TryGetAchievementAmountByStoryPackName("Story1Level", out unlocked, out amount);
            // 3 set beforehand plus the 2 won here make 5, the whole pack.
            Assert.Equal(5, unlocked);
            Assert.True(LevelAndAchievementSystem.Instance.IsAllAchievementUnlock("Story1Level"));
            Assert.False(LevelAndAchievementSystem.Instance.IsAllAchievementUnlock("Story2Level"));
        }
    }
}
