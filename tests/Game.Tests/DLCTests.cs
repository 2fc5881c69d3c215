using System;
using System.Collections.Generic;
using System.IO;
using GalriVo.DWU;
using GalriVo.DWU.DLC;
using GalriVo.DWU.DLC.Test;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class DLCTests : EngineTest
    {
        readonly StandIn.DLCServer m_Server;
        readonly DLCHttpPackDownloader m_Downloader;

        public DLCTests()
        {
            StoreLedger.Clear();
            bool loaded = false;
            StoryPackManager.LoadFromFile("storypacks.json").Subscribe(ok => loaded = ok);
            // The load finishes over frames, so frames are run until the subscription reports
            // true; RunUntil fails the test after 600 frames.
            RunUntil(() => loaded);
            m_Server = StandIn.DLCServer.Start(Path.Combine(Application.dataPath, "..", "tests", "Game.Tests", "DLC"), 0);
            HostMap.Set("https://dlc-server.example", m_Server.Url);
            HostMap.Set("http://localhost:8000", m_Server.Url);
            m_Downloader = (DLCHttpPackDownloader)DLCDownloader.GetInstance(DLCDownloader.Type.Live);
        }

        /// <summary>
        /// HostMap keeps its mappings in static state, so entries left here would redirect requests
        /// in later tests.
        /// </summary>
        public override void Dispose()
        {
            HostMap.Remove("https://dlc-server.example");
            HostMap.Remove("http://localhost:8000");
            m_Server.Stop();
            StoreLedger.Clear();
            base.Dispose();
        }

        /// <summary>Downloads the pack as the front end's download modal does, with the store's receipt.</summary>
        Exception Download(List<float> progress, Action finished)
        {
            Exception error = null;
            bool done = false;
            // Creates the purchaser first, because the receipt below is read from
            // Purchaser.Instance.
            Purchaser.CreateGameObject("iap").Subscribe();
            m_Downloader.SetStoryPack("story_pack_002");
            m_Downloader.SetStoryPackReceipt(Purchaser.Instance.GetPurchaseDLCReceipt("story_pack_002"));
            m_Downloader.DownloadFinishEvent += () => finished();
            Observable.FromCoroutine(() => ((IDLCDownloader)m_Downloader).StartDownload((count, index, p) => progress.Add(index + p), () => { }))
                .Subscribe(_ => { }, e => { error = e; done = true; }, () => done = true);
            RunUntil(() => done);
            return error;
        }

        [Fact]
        public void APurchasedPackDownloadsItsManifestFilesAndIsMarkedDownloaded()
        {
            StoreLedger.Record("story_pack_002");
            List<float> progress = new List<float>();
            int finished = 0;
            Assert.Null(Download(progress, () => finished++));

            string folder = Path.Combine(DataDir, "AssetBundles", AssetBundles.Utility.GetPlatformName(), "story_pack_002");
            Assert.Equal("story2 scene 1 bundle\n", File.ReadAllText(Path.Combine(folder, "story2_s1")));
            Assert.Equal("story2 scene 2 bundle\n", File.ReadAllText(Path.Combine(folder, "story2_s2")));
            Assert.Equal(Purchaser.DLCState.Downloaded, Purchaser.Instance.GetPurchaseDLCStatus("story_pack_002"));
            Assert.Equal(1, finished);
            // By the worked progress values, 1 shows the first file finished and a final 2 shows
            // the second did.
            Assert.Contains(1f, progress);
            Assert.Equal(2f, progress[progress.Count - 1]);
        }

        [Fact]
        public void WithoutAReceiptTheTokenIsRefusedAndNothingIsDownloaded()
        {
            int finished = 0;
            Exception error = Download(new List<float>(), () => finished++);

            // The error carries the server's refusal text, and since no file was fetched the
            // AssetBundles folder under the temp data folder was never created.
            Assert.Equal("invalid token request!", error.Message);
            Assert.False(Directory.Exists(Path.Combine(DataDir, "AssetBundles")));
            Assert.Equal(Purchaser.DLCState.NotPurchased, Purchaser.Instance.GetPurchaseDLCStatus("story_pack_002"));
            Assert.Equal(0, finished);
        }

        [Fact]
        public void TheTesterShowsWhatTheLocalServerAnswers()
        {
            GameObject panel = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("DLCTester"));
            panel.GetComponent<DLCHttpDownloader>();
            DLCTester tester = panel.GetComponent<DLCTester>();
            Text status = panel.transform.Find("m_Status").GetComponent<Text>();

            tester.OnTokenClicked();
            // Frames are capped at 3000 rather than the default 600, because the HTTP answer
            // arrives from the thread pool in real time while frames run.
            RunUntil(() => status.text != "", 3000);
            Assert.Equal("ok", status.text);
            Assert.Equal("empty", panel.transform.Find("m_Token").GetComponent<Text>().text);

            // Clears the old "ok" so the wait below ends only when the download answer arrives.
            status.text = "";
            tester.OnDownloadClicked();
            RunUntil(() => status.text != "", 3000);
            Assert.Equal("forbidden", status.text);

            // A purchased pack's receipt, sent as JSON, gets a token.
            StoreLedger.Record("story_pack_002");
            Purchaser.CreateGameObject("iap").Subscribe();
            string token = null;
            panel.GetComponent<DLCHttpDownloader>().GetToken(new TokenRequest { Receipt = Purchaser.Instance.GetPurchaseDLCReceipt("story_pack_002") })
                .Subscribe(t => token = t ?? "");
            RunUntil(() => token != null, 3000);
            Assert.NotEqual("", token);
        }

        [Fact]
        public void AManifestThatFailedToLoadIsReadAgainOnTheNextCheck()
        {
            string assets = Application.dataPath;
            Exception error = null;
            // Pointing dataPath at the empty temp folder makes the manifest read fail; dataPath is
            // restored before the second check, which must then succeed, showing the failed read
            // was not kept.
            Application.dataPath = DataDir;
            m_Downloader.CheckDownloadFinish("story_pack_002").Subscribe(_ => { }, e => error = e);
            RunUntil(() => error != null);
            Application.dataPath = assets;

            bool checkedAgain = false;
            m_Downloader.CheckDownloadFinish("story_pack_002").Subscribe(_ => checkedAgain = true);
            RunUntil(() => checkedAgain);
        }
    }
}
