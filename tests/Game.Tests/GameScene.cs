using System;
using System.Reflection;
using GalriVo.DWU;
using LocaleText = GalriVo.Utility.LocaleText;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using FrontEnd.DWU;
using UniRx;
using Xunit;

namespace Game.Tests
{
    /// <summary>Stands in for a pack's game scene, which is not written: the objects the game's code finds by name,
    /// with the game's components on them, then the root components the host registers for a start scene
    /// (GameWorld, AbilityManager, DevGameplayMenu, EventSystem). Widgets are blank-backed, as scene objects whose
    /// engine components are not listed; objects the game's event groups walk are plain.</summary>
    public static class GameScene
    {
        static readonly string[] Widgets =
        {
            "UI/SceneMask", "UI/RoleSkill_Player/Top", "UI/RoleSkill_Enemy/Top", "UI/GridIndicator", "UI/HintUI",
            "UI/EffectRoot", "UI/WaveMessage", "UI/RoundMessage", "UI/SettingButton", "UI/SceneBackground1",
            "UI/SceneBackground2", "UI/PlayerAbility/PlayerAbilityProgress", "UI/PlayerAbility/PlayerAbilityResImage",
            "UI/PlayerAbility/PlayerAbilityResProgress", "UI/PlayerAbility/PlayerAbilityDescription",
            "UI/PlayerAbility/PlayerAbilityButton", "UI/EnemyAbility/EnemyAbilityProgress",
            "UI/EnemyAbility/EnemyAbilityTurnProgress", "UI/EnemyAbility/EnemyAbilityButton",
            "UI/EnemyAbility/EnemyAbilityDescription", "UI/Player1", "UI/Enemy1", "UI/LastAbilityID", "Pool",
            "DevGameplayMenu/StageContent", "DevGameplayMenu/StagePath", "DevGameplayMenu/StageName",
            "DevGameplayMenu/LocaleList", "DevGameplayMenu/ReloadLocaleButton", "DevGameplayMenu/ReloadStageListButton",
            "DevGameplayMenu/NextWaveButton", "DevGameplayMenu/WinButton", "DevGameplayMenu/LoseButton", "DevGameplayMenu/KeepWave",
        };
        static readonly Type[] Dialogs =
        {
            typeof(ConfirmCancelDialog), typeof(ConfirmDialog), typeof(VictoryDialog), typeof(ObjectiveDialog),
            typeof(SettingDialog), typeof(DefeatedDialog),
        };

        /// <summary>Starts the game as its loading screen does (Main.Init), then builds the scene for a story pack
        /// (null: development mode; with a path: direct mode) and a save; its components wake as they are added, the
        /// game's world last.</summary>
        public static void Load(string pack = null, string path = "", SaveData save = null)
        {
            Engine.RegisterScene("FE_HomeView");
            UnityEngine.Random.InitState(1);
            bool started = false;
            Main.Init(false).Subscribe(_ => started = true);
            Assert.True(Engine.RunUntil(() => started, 3000), "the game's start did not finish");
            Main.ActiveSave = save ?? new SaveData();
            StoryPackItem item = null;
            if (pack != null)
            {
                bool loaded = false;
                StoryPackManager.LoadFromFile("storypacks.json").Subscribe(_ => loaded = true);
                Engine.RunUntil(() => loaded, 60);
                item = new StoryPackItem(0, pack, StoryPackManager.GetPack(pack));
            }
            FE_Model.m_SelectedStoryPack = pack;
            StageManager.GetInstance().SetStoryPack(item, path);
            foreach (string widget in Widgets) Blank(widget);
            Blank("UI/PlayerAbility/PlayerAbilityButton/Label").AddComponent<LocaleText>();
            Blank("UI/LastAbilityID").AddComponent<Text>();
            foreach (string label in new[] { "PlayerAbility/PlayerAbilityDescription", "EnemyAbility/EnemyAbilityDescription", "EnemyAbility/EnemyAbilityTurnProgress" })
                Blank("UI/" + label + "/Text").AddComponent<Text>();
            foreach (Type dialog in Dialogs)
            {
                GameObject go = Blank("DialogUI/" + dialog.Name);
                go.AddComponent(dialog);
                foreach (Button button in go.GetComponentsInChildren<Button>(true))
                    button.transform.Find("Text").gameObject.AddComponent<Text>();
                go.SetActive(false);
            }
            GameObject ui = GameObject.Find("UI");
            Plain(ui, "WaveSuccessCondition");
            Plain(ui, "WaveFailureCondition");
            GameObject world = new GameObject("GameWorld");
            GameObject board = Plain(world, "GemBoard");
            board.AddComponent<RectTransform>().sizeDelta = new Vector2(620, 620);
            foreach (string name in new[] { "GemRoot", "GemPool", "GridRoot", "SummonRoot" }) Plain(board, name).AddComponent<RectTransform>();
            board.AddComponent<CanvasGroup>();
            board.AddComponent<GemBoard>();
            Plain(world, "Wave");
            Plain(world, "Player").AddComponent<GamePlayer>();
            Plain(world, "Enemy").AddComponent<GameEnemy>();
            Blank("AbilityManager").AddComponent<AbilityManager>();
            GameObject.Find("DevGameplayMenu").AddComponent<DevGameplayMenu>();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            world.AddComponent<GameWorld>();
        }

        /// <summary>Presses a button once it is shown (a dialog's after its opening animation).</summary>
        public static void Click(string path)
        {
            Assert.True(Engine.RunUntil(() => GameObject.Find(path) != null, 3000), "no active " + path);
            Engine.Run(30);
            GameObject.Find(path).GetComponent<Button>().onClick.Invoke();
            Engine.Run(2);
        }

        public static GameObject Gem(int col, int row) { return GemBoard.GetInstance().GetGem(col, row); }

        /// <summary>Presses on a gem, drags it to another cell's gem and lets go, as a player's finger.</summary>
        public static void Drag(GameObject gem, GameObject to)
        {
            Vector2 from = gem.transform.position, end = to.transform.position;
            for (int i = 0; i < 24; i++) Input.QueuePointer(Vector2.Lerp(from, end, Mathf.Clamp01((i - 3) / 10f)), true);
            Input.QueuePointer(end, false);
            Engine.Run(25);
        }

        static GameObject Plain(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>A blank-backed object at the path (its missing parents made the same way).</summary>
        static GameObject Blank(string path)
        {
            string[] parts = path.Split(new[] { '/' }, 2);
            GameObject root = GameObject.Find(parts[0]);
            if (root == null)
            {
                root = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("GameScene"));
                root.name = parts[0];
            }
            return parts.Length == 1 ? root : root.transform.Find(parts[1]).gameObject;
        }
    }
}
