using GalriVo.DWU;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using FrontEnd.DWU;
using UniRx;
using Xunit;

namespace Game.Tests
{
    /// <summary>A pack's game scene loaded through the host's registry (Scenes.Level builds it), after the game's start.</summary>
    public static class GameScene
    {
        /// <summary>Starts the game as its loading screen does (Main.Init), then loads the start scene for a story pack
        /// (null: development mode; with a path: direct mode) and a save, as Play does; its components are awake.</summary>
        public static void Load(string pack = null, string path = "", SaveData save = null)
        {
            Program.RegisterScenes();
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
            SceneManager.LoadScene(item == null ? "Story1" : item.m_GameScene);
            Engine.Frame();
        }

        /// <summary>Starts the level and closes the objective dialog; the player's turn waits for a gem.</summary>
        public static void Start(string pack = null, string path = "", SaveData save = null)
        {
            Load(pack, path, save);
            Click("DialogUI/ObjectiveDialog/NextButton");
            Ready();
        }

        /// <summary>Runs until a wave built anew is filled and its first turn waits for the player.</summary>
        public static void Ready()
        {
            Assert.True(Engine.RunUntil(() => GemBoard.GetInstance().GetComponent<CanvasGroup>().alpha == 1f, 1200));
            Engine.Run(120);
        }

        /// <summary>Runs until the given round's player turn waits for the player.</summary>
        public static void Round(int round)
        {
            Assert.True(Engine.RunUntil(() => GameObject.Find("RoundMessage").GetComponent<GalriVo.Utility.LocaleText>().parameters[0] == round.ToString(), 3000));
            Engine.Run(60);
        }

        public static void Press(string name) { GameObject.Find(name).GetComponent<Button>().onClick.Invoke(); }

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
    }
}
