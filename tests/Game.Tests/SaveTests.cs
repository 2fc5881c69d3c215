/*
 * Checks how SaveManager stores a SaveData: Base64-encoded bytes under "savegame" in PlayerPrefs,
 * a copy in Play Games saved games, and the start-up choice between differing local and cloud
 * copies. The constructor forces the Android platform, sets up a signed-out Play Games platform
 * and clears Main.ActiveSave. Dispose puts back the platform captured beforehand. Tests that need
 * a signed-in user set Play Games up again with sign-in. Conflict tests also build the shared
 * canvas so they can press its alert buttons.
 */
using System;
using System.IO;
using GalriVo.DWU;
using GalriVo.DWU.UI;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class SaveTests : EngineTest
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so this captures the real platform
        /// before it is switched to Android.
        /// </summary>
        readonly RuntimePlatform m_Platform = Application.platform;

        public SaveTests()
        {
            // The Play Games saved games are the cloud on Android.
            Application.platform = RuntimePlatform.Android;
            SceneParts.PlayGames(false);
            Main.ActiveSave = null;
        }

        public override void Dispose()
        {
            Application.platform = m_Platform;
            base.Dispose();
        }

        /// <summary>
        /// The same encoding SaveManager writes, used to plant copies and to compare stored text.
        /// </summary>
        static string Encoded(SaveData sd) { return Convert.ToBase64String(SaveManager.Encode(sd)); }

        string CloudText()
        {
            string text = null;
            // Either callback fills text. The method returns right after the call, so it returns
            // null unless Read finished synchronously.
            SSCloudSavingGoogle.GetInstance().Read("savegame", s => text = s, e => text = "error: " + e);
            return text;
        }

        [Fact]
        public void SaveWritesBase64BsonToPlayerPrefsThatLoadsBack()
        {
            SaveData sd = SaveData.CreateNewSave();
            sd.SetProgress("story_pack_001", "Story1Level", "Story1_02");
            sd.language = LanguageCodes.Country.French;
            SaveManager.SaveToPlayerPrefs(sd).Subscribe();

            byte[] bson = Convert.FromBase64String(PlayerPrefs.GetString("savegame"));
            // A BSON document starts with its total length as a 32-bit integer, so the decoded
            // bytes are one whole document.
            Assert.Equal(bson.Length, BitConverter.ToInt32(bson, 0));
            SaveData loaded = null;
            SaveManager.LoadLocalSaveData(s => loaded = s);
            Assert.Equal(sd.RandHash, loaded.RandHash);
            Assert.Equal("Story1_02", loaded.GetProgress("story_pack_001").level);
            Assert.Equal(LanguageCodes.Country.French, loaded.language);
            // Signed out: nothing reaches the cloud.
            Assert.False(Directory.Exists(Path.Combine(DataDir, "PlayGamesSavedGames")));
        }

        [Fact]
        public void CloudSaveWritesSavegameToPlayGamesAndReadsItBack()
        {
            SceneParts.PlayGames(true);
            SaveData sd = SaveData.CreateNewSave();
            string oldHash = sd.RandHash;
            SaveManager.CloudSave(sd);

            // CloudSave gives the save a new RandHash and makes it the active save.
            Assert.NotEqual(oldHash, sd.RandHash);
            Assert.Same(sd, Main.ActiveSave);
            Assert.Equal(PlayerPrefs.GetString("savegame"), CloudText());
            SaveData cloud = null;
            SaveManager.LoadCloudSaveData(s => cloud = s);
            Assert.Equal(sd.RandHash, cloud.RandHash);
        }

        [Fact]
        public void DifferentLocalAndCloudCopiesAtStartAskWhichToKeep()
        {
            SceneParts.PlayGames(true);
            Bootstrap bootstrap = SceneParts.BootstrapCanvas();
            SceneParts.Fabric();
            SaveData local = SaveData.CreateNewSave(), cloud = SaveData.CreateNewSave();
            // Clearing a pack makes the cloud copy differ from the local one.
            cloud.ClearPack("story_pack_001");
            PlayerPrefsStore.Write("savegame", Encoded(local));
            SSCloudSavingGoogle.GetInstance().Write("savegame", Encoded(cloud), ok => { }, e => { });

            bool finished = false;
            SaveManager.CloudSaveDataLoadingSync(() => finished = true);
            // A conflict stops loading at the alert, so nothing is finished and no save is active.
            Assert.False(finished);
            Assert.Null(Main.ActiveSave);

            // Button B keeps the cloud copy, which finishes loading with it.
            SceneParts.PressAlertButton(bootstrap, "m_ButtonB");
            Assert.True(finished);
            Assert.Equal(cloud.RandHash, Main.ActiveSave.RandHash);
            Assert.True(Main.ActiveSave.IsPackCleared("story_pack_001"));
        }

        [Fact]
        public void ACloudCopyAloneAtStartIsKeptAndWrittenBackLocally()
        {
            SceneParts.PlayGames(true);
            SaveData cloud = SaveData.CreateNewSave();
            SSCloudSavingGoogle.GetInstance().Write("savegame", Encoded(cloud), ok => { }, e => { });

            bool finished = false;
            SaveManager.CloudSaveDataLoadingSync(() => finished = true);
            // With no local copy there is nothing to choose between, so loading finishes at once
            // and writes the cloud copy locally.
            Assert.True(finished);
            Assert.Equal(cloud.RandHash, Main.ActiveSave.RandHash);
            Assert.Equal(Encoded(cloud), PlayerPrefs.GetString("savegame"));
        }

        [Fact]
        public void ChoosingTheCloudCopyInASaveConflictRestartsTheGame()
        {
            // Choosing the cloud copy restarts through FE_LoadingScreen, which must be registered
            // for the scene load to work.
            Engine.RegisterScene("FE_LoadingScreen");
            SceneParts.PlayGames(true);
            Bootstrap bootstrap = SceneParts.BootstrapCanvas();
            SceneParts.Fabric();
            SaveData local = SaveData.CreateNewSave(), cloud = SaveData.CreateNewSave();
            cloud.ClearPack("story_pack_002");
            SSCloudSavingGoogle.GetInstance().Write("savegame", Encoded(cloud), ok => { }, e => { });

            // The planted cloud copy differs from this local save, so CloudSave raises the
            // conflict alert before setting anything active.
            SaveManager.CloudSave(local);
            Assert.Null(Main.ActiveSave);
            SceneParts.PressAlertButton(bootstrap, "m_ButtonB");
            Engine.Run(2);

            Assert.True(Main.ActiveSave.IsPackCleared("story_pack_002"));
            Assert.Equal("FE_LoadingScreen", SceneManager.GetActiveScene().name);
            SaveData saved = null;
            SaveManager.LoadCloudSaveData(s => saved = s);
            Assert.Equal(Main.ActiveSave.RandHash, saved.RandHash);
            // After the restart, the kept cloud content is saved back to the cloud under a new
            // RandHash.
            Assert.NotEqual(cloud.RandHash, saved.RandHash);
        }
    }
}
