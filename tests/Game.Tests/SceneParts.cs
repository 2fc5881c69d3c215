using FrontEnd.DWU;
using GalriVo.DWU.UI;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UniRx;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>What the start chain or a scene holds, set up by a test: the shared UI canvas, the Fabric manager,
    /// a fresh Play Games platform.</summary>
    static class SceneParts
    {
        /// <summary>The shared UI canvas.</summary>
        public static Bootstrap BootstrapCanvas()
        {
            return UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/Bootstrap/BootstrapCanvas")).GetComponent<Bootstrap>();
        }

        /// <summary>The Fabric manager prefab and the front-end event table.</summary>
        public static void Fabric()
        {
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Audio/PF_FabricMAnager"));
            bool loaded = false;
            FE_FabricEventManager.Init().Subscribe(_ => loaded = true);
            Engine.RunUntil(() => loaded, 60);
        }

        /// <summary>A fresh platform with saved games, as Main sets it up, signed in or not.</summary>
        public static void PlayGames(bool signIn)
        {
            PlayGamesPlatform.RefuseSignIn = false;
            PlayGamesPlatform.InitializeInstance(new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build());
            PlayGamesPlatform.Activate();
            if (signIn) Social.localUser.Authenticate(ok => { });
        }

        /// <summary>Presses a button of the shared alert dialog by its field name (m_ButtonA, m_ButtonB, ...).</summary>
        public static void PressAlertButton(Bootstrap bootstrap, string button)
        {
            Engine.Run(30);
            bootstrap.transform.Find("m_alert/" + button).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        }
    }
}
