using System.Collections.Generic;
using GalriVo.DWU;
using UniRx;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The scene objects the board's event groups and the achievement tracker work on.</summary>
    public class GameEventTests : EngineTest
    {
        readonly GameObject board, wave, player, enemy, success, failure;

        public GameEventTests()
        {
            GameObject ui = new GameObject("UI");
            new GameObject("SceneMask").transform.SetParent(ui.transform);
            success = Child(ui, "WaveSuccessCondition");
            failure = Child(ui, "WaveFailureCondition");
            GameObject world = new GameObject("GameWorld");
            wave = Child(world, "Wave");
            player = Child(world, "Player");
            enemy = Child(world, "Enemy");
            board = Child(world, "GemBoard");
            board.AddComponent<GemBoard>();
            world.AddComponent<GameWorld>();
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }

        static GameObject Attached(string name)
        {
            GameObject go = new GameObject(name);
            go.tag = "AttachObject";
            return go;
        }

        [Fact]
        public void GetGameObjectsSelectsEachGroup()
        {
            GameObject gem = new GameObject("gem");
            gem.AddComponent<GemBase>();
            GemBoard.GetInstance().SetObjPosition(gem, 0, 0);
            GameObject neutral = Attached("#PHASE#NEUTRAL#a"), mine = Attached("#PHASE#PLAYER#b"), theirs = Attached("#PHASE#ENEMY#c");

            Assert.Equal(new[] { gem }, GameRxUtil.GetGameObjects(GameObjectType.Gem | GameObjectType.Appendix));
            Assert.Equal(new[] { board }, GameRxUtil.GetGameObjects(GameObjectType.GEM_BOARD));
            Assert.Equal(new[] { board, wave }, GameRxUtil.GetGameObjects(GameObjectType.STORY));
            Assert.Equal(new[] { success, failure }, GameRxUtil.GetGameObjects(GameObjectType.CONDITIONS));
            Assert.Equal(new[] { neutral }, GameRxUtil.GetGameObjects(GameObjectType.NEUTRAL_OBJECT));
            Assert.Equal(new[] { player, mine }, GameRxUtil.GetGameObjects(GameObjectType.PLAYER | GameObjectType.PLAYER_OBJECT));
            Assert.Equal(new[] { enemy, theirs }, GameRxUtil.GetGameObjects(GameObjectType.ENEMY | GameObjectType.ENEMY_OBJECT));
            Assert.Equal(new[] { gem, board, wave, neutral, success, failure, player, mine, enemy, theirs },
                GameRxUtil.GetGameObjects(GameObjectType.ALL));
        }

        void Send<T>(params object[] args)
        {
            board.DoRxComponentsBySequence<T, Unit>("Trigger", args).Subscribe();
        }

        void PlayTurns(int turns, int gemsPerTurn)
        {
            for (int i = 0; i < turns; i++)
            {
                Send<IGameStatusAtPlayerPhaseBegin>();
                OneMatchData match = new OneMatchData();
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
            foreach (string won in new[] { "Story1Level/Story1_02/1", "Story1Level/Story1_02/2", "Story1Level/Story1_03/1" }) Main.ActiveSave.SetAchievementStatus(won, true);
            Assert.Equal("Stages/Story1Level/Story1_01.json", StageManager.GetInstance().CurrentPath.Value);
            GemBoard.GetInstance().currentWaveIndex.Value = 0;
            board.AddComponent<InGameAchievementController>();
            board.DoRxComponents<IGemBoardControllerInterface, Unit>("Run").Subscribe();
            Send<IGameStatusAtWaveBeginForStory>();
            Send<IGameStatusAtWaveBegin>();
            List<AchievementDetail> details = LevelAndAchievementSystem.Instance.GetLevelInfoByStoryPackNameAndLevelName("Story1Level", "Story1_01").achievementList;

            PlayTurns(2, 15);
            GemBoard.GetInstance().NotifyLose();
            Assert.False(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[0]));
            Assert.False(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[1]));

            Send<IGameStatusAtWaveBegin>();
            PlayTurns(11, 3);
            GemBoard.GetInstance().NotifyWin();
            Assert.False(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[0]));
            Assert.True(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[1]));

            Send<IGameStatusAtWaveBegin>();
            PlayTurns(2, 1);
            GemBoard.GetInstance().NotifyWin();
            Assert.True(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[0]));

            int unlocked, amount;
            LevelAndAchievementSystem.Instance.TryGetAchievementAmountByStoryPackName("Story1Level", out unlocked, out amount);
            Assert.Equal(5, unlocked);
            Assert.True(LevelAndAchievementSystem.Instance.IsAllAchievementUnlock("Story1Level"));
            Assert.False(LevelAndAchievementSystem.Instance.IsAllAchievementUnlock("Story2Level"));
        }
    }
}
