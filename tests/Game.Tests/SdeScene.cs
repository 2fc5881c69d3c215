using Fabric;
using FrontEnd.DWU;
using UniRx;
using UnityEngine;
using ValvaRel;

namespace Game.Tests
{
    /// <summary>The scene content the visual-novel commands draw on (no scene is written): a Fabric manager, the
    /// "NVRunner" object and SDECanvas/SDERoot with the stage layers, the dialog box and the speech bubble. The
    /// objects come from blank prefabs, so the components' serialized references are filled as Unity fills empty ones.</summary>
    static class SdeScene
    {
        public const string Sample = "Data/InGameSDE/conversations/story_pack_001/sample";

        static GameObject Blank(string name, Transform parent = null)
        {
            GameObject go = Object.Instantiate(Resources.Load<GameObject>(name));
            go.name = name;
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static NVRunner Build()
        {
            new GameObject("PF_FabricMAnager").AddComponent<FabricManager>();
            Transform root = Blank("SDECanvas").transform.Find("SDERoot");
            RectTransform stage = root.Find("stage").GetComponent<RectTransform>();
            stage.sizeDelta = new Vector2(1000, 500);
            foreach (string layer in new[] { "background", "foreground", "overlay", "actor" }) stage.Find(layer);
            Blank("global-dialog-box", root.Find("Resources")).AddComponent<GlobalDialogBox>();
            Blank("global-speech-bubble", root.Find("Resources")).AddComponent<GlobalSpeechBubble>();
            NVRunner runner = Blank("NVRunner").AddComponent<NVRunner>();
            bool ready = false;
            FE_FabricEventManager.Init().Subscribe(_ => ready = true);
            Xunit.Assert.True(Engine.RunUntil(() => ready && NVRunner.Instance == runner, 60));
            return runner;
        }

        public static GameObject Find(string path)
        {
            return GameObject.Find("SDECanvas/SDERoot/" + path);
        }
    }
}
