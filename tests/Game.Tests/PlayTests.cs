using System.Linq;
using GalriVo.DWU;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>A level played through the game scene: GameWorld, StageManager, GemBoard and its controllers.</summary>
    public class PlayTests : EngineTest
    {
        static string Condition(string side) { return GameObject.Find("UI/Wave" + side + "Condition").GetComponentInChildren<TextMeshProUGUI>().text; }

        static string LastAbility() { return GameObject.Find("LastAbilityID").GetComponent<Text>().text; }

        /// <summary>Runs until the given round's player turn waits for the player.</summary>
        static void Round(int round)
        {
            Assert.True(Engine.RunUntil(() => GameObject.Find("RoundMessage").GetComponent<GalriVo.Utility.LocaleText>().parameters[0] == round.ToString(), 3000));
            Engine.Run(60);
        }

        static int Count(string flag) { return GemBoard.GetInstance().gems.Count(g => g.GetComponent<GemBase>().flags.Contains(flag)); }

        /// <summary>Starts the level and closes the objective dialog; the player's turn waits for a gem.</summary>
        static void Start(string pack = null, string path = "", SaveData save = null)
        {
            GameScene.Load(pack, path, save);
            GameScene.Click("DialogUI/ObjectiveDialog/NextButton");
            Engine.Run(30);
        }

        [Fact]
        public void DraggingAGemIntoThreeInARowDestroysThemRefillsAndCountsTowardTheClearCondition()
        {
            Start();
            Assert.Equal("Stages/Story1Level/Story1_01.json", StageManager.GetInstance().CurrentPath.Value);
            GameObject[] reds = { GameScene.Gem(0, 0), GameScene.Gem(1, 0), GameScene.Gem(3, 0) };
            Assert.Equal("0/6", Condition("Success"));

            GameScene.Drag(GameScene.Gem(2, 0), GameScene.Gem(3, 0));
            Engine.Run(120);

            Assert.All(reds, gem => Assert.True(gem == null));
            Assert.Equal(36, GemBoard.GetInstance().gems.Count);
            Assert.Equal("3/6", Condition("Success"));
        }
    
        [Fact]
        public void ThePlayerAbilityChargesFromGemsOfItsColourAndItsCastChangesTheBoard()
        {
            Start();
            Image button = GameObject.Find("PlayerAbilityButton").GetComponent<Image>();
            Assert.Equal(Color.gray, button.color);
            GameScene.Drag(GameScene.Gem(2, 0), GameScene.Gem(3, 0));
            Engine.RunUntil(() => button.color == Color.white, 300);
            Assert.Equal("3/3", GameObject.Find("PlayerAbilityResProgress").GetComponent<TextMeshProUGUI>().text);
            Round(2);
            int reds = Count("red"), blues = Count("blue");

            GameScene.Click("PlayerAbilityButton");
            Engine.Run(300);

            Assert.Equal("1", LastAbility());
            Assert.Equal(reds + 2, Count("red"));
            Assert.Equal(blues - 2, Count("blue"));
            Assert.Equal(Color.gray, button.color);
        }

        [Fact]
        public void TheEnemyAbilityFiresWhenItsCooldownReachesZero()
        {
            Start();
            Text turns = GameObject.Find("EnemyAbilityTurnProgress").GetComponentInChildren<Text>();
            GameScene.Drag(GameScene.Gem(2, 0), GameScene.Gem(3, 0));
            Round(2);
            Assert.NotEqual("2", LastAbility());
            Assert.Equal(1f, GameObject.Find("EnemyAbilityProgress").GetComponent<CanvasGroup>().alpha);

            GameScene.Drag(GameScene.Gem(0, 5), GameScene.Gem(0, 4));
            Round(3);
            Assert.Equal("2", LastAbility());
        }
    
        [Fact]
        public void AMeteorSlidesTowardTheNearestGapBesideWhereItLands()
        {
            Start("story_pack_002");
            Engine.Run(120);
            GemGrid meteor = GemBoard.GetInstance().gems.Single(g => g.GetComponent<GemBase>().flags.Contains("meteor")).GetComponent<GemGrid>();
            Assert.Equal("5,3", meteor.colIndex + "," + meteor.rowIndex);
            Assert.Equal(64, GemBoard.GetInstance().gems.Count);
        }
    }
}
