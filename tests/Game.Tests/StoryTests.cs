/*
 * Tests of the story systems: visual-novel scripts run through ValvaRel runners and the AcDialog
 * ability, and comic scenes stepped by a Tardis under a PanoplyController. Most tests build the
 * stage with SdeScene or load a registered scene, start the work, then poll with RunUntil on shown
 * text, found objects, log lines or a flag set by a subscription. Comic settings are private
 * fields, so Set writes them by reflection before any frame runs. Two static values are shared
 * across tests, TardisSubtitler.EnableSubtitles and the Tardis.panoplyEnded event, and Dispose
 * resets both.
 */
using System.Reflection;
using Fabric;
using GalriVo.DWU;
using Miverix.Panoply;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Visual-novel scripts run by a dialog ability, and comic sequences stepped by the Tardis.</summary>
    public class StoryTests : EngineTest
    {
        /// <summary>
        /// Both values are static. Without unhooking OnEnded, a comic ending in a later test would
        /// still raise this instance's counter.
        /// </summary>
        public override void Dispose()
        {
            TardisSubtitler.EnableSubtitles = false;
            Tardis.panoplyEnded -= OnEnded;
            base.Dispose();
        }

        /// <summary>Stands in for a value set in the inspector.</summary>
        static void Set(object target, string field, object value)
        {
            // The field must be a non-public instance field visible from the target's runtime
            // type. For any other name GetField returns null, and SetValue then throws.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        [Fact]
        public void SampleScriptRunsFromADialogAbilityToItsEnd()
        {
            // Subtitles are turned on so that the runner's Subtitler shows the spoken line awaited
            // below. Dispose turns them off again.
            TardisSubtitler.EnableSubtitles = true;
            ValvaRel.NVRunner runner = SdeScene.Build();
            GameObject skip = GameObject.Find("OverlayUI").transform.Find("SkipButton").gameObject;
            AcDialog dialog = new GameObject("Dialog").AddComponent<AcDialog>();
            ((IGameAttributeInterface)dialog).Init(new AttributeConfig("AcDialog", SdeScene.Sample)).Subscribe();
            bool done = false;
            ((IAbilityCastInterface)dialog).Init(null).Subscribe(_ => done = true);
            // The skip button is shown as soon as the cast starts, before any frame has run.
            Assert.True(skip.activeSelf);

            RunUntil(() => SdeScene.Find("stage/actor/bob") != null);
            Assert.NotNull(SdeScene.Find("stage/background/background"));
            Assert.Contains(Log, l => l.Contains("sde/sample/music"));
            // The one entering last is in the light: the other actor's picture is greyed.
            Assert.Equal(Color.grey, SdeScene.Find("stage/actor/alice/Image").GetComponent<Image>().color);

            Text subtitle = runner.Subtitler.GetComponentInChildren<Text>(true);
            // By the time this subtitle shows, bob has already left the stage.
            RunUntil(() => subtitle.text == "Hello there.");
            float shown = Time.time;
            Assert.Null(SdeScene.Find("stage/actor/bob"));
            Assert.Equal("<color=#000000>Hello!</color>", SdeScene.Find("Resources").transform.Find("global-speech-bubble/text").GetComponent<Text>().text);
            // Moved to the custom point: half the stage's width and a quarter of its height from its bottom-left.
            Assert.Equal(new Vector3(0, -125, 1), SdeScene.Find("stage/actor/alice").transform.localPosition);

            GameObject box = null;
            RunUntil(() => (box = SdeScene.Find("Resources/global-dialog-box")) != null);
            // The dialog box appears no sooner than a second after the subtitle, so the script
            // must hold a wait between the two.
            Assert.True(Time.time - shown >= 1f);
            Assert.Equal("Narrator", box.transform.Find("talkerName").GetComponent<Text>().text);
            RunUntil(() => done);
            Assert.Equal("And so the story begins.", box.transform.Find("text").GetComponent<Text>().text);
            // Once the script ends, the box and the skip button are both hidden. The box's last
            // text is still kept.
            Assert.False(box.activeSelf);
            Assert.False(skip.activeSelf);
            // The actors are only gone after one more frame, so the child count is checked after
            // it.
            Engine.Frame();
            Assert.Equal(0, SdeScene.Find("stage/actor").transform.childCount);
        }

        [Fact]
        public void TheVisualNovelTestSceneRunsTheSampleScriptFromItsPathToItsEnd()
        {
            // The scenes must be registered before LoadScene can find SDEInfinity by name.
            Program.RegisterScenes();
            UnityEngine.SceneManagement.SceneManager.LoadScene("SDEInfinity");
            // The scene loads on a later frame, so the test waits until the runner singleton
            // exists.
            RunUntil(() => ValvaRel.NVRunner.Instance != null);

            // SendMessage calls the handler by name, as the scene's button would.
            GameObject.Find("SDEInfinity").SendMessage("OnRunGOAtPathClicked");
            // The running object exists as soon as the script starts. Its removal at the end is
            // what the test waits for.
            Assert.NotNull(GameObject.Find("sample__running"));
            Text bubble = SdeScene.Find("Resources").transform.Find("global-speech-bubble/text").GetComponent<Text>();
            RunUntil(() => bubble.text == "<color=#000000>Hello!</color>");
            RunUntil(() => GameObject.Find("sample__running") == null);
            Assert.Contains("Log: Fabric event PlaySound: Stop/ALL", Log);
        }

        /// <summary>A comic scene's objects: four steps of panels, the Panoply controller and the Tardis driving it.</summary>
        Tardis Comic(System.Action<Tardis> settings)
        {
            // The comic needs a Fabric manager for its audio, a panel with four frame states (a to
            // d), and a controller. These are all created before the Tardis.
            new GameObject("PF_FabricMAnager").AddComponent<FabricManager>();
            new GameObject("Panel").AddComponent<Panel>().frameStateScript.AddRange(new[] { "a", "b", "c", "d" });
            new GameObject("PanoplyController").AddComponent<PanoplyController>();
            Tardis tardis = new GameObject("Tardis").AddComponent<Tardis>();
            // The settings are applied right after AddComponent, before the engine runs a frame.
            settings(tardis);
            Tardis.panoplyEnded += OnEnded;
            return tardis;
        }

        int ended;
        void OnEnded() { ended++; }

        [Fact]
        public void TardisStepsOnceAWaitToTheLastStepAndEndsOnce()
        {
            // With three steps and a half-second wait, targetStep climbs 1, 2, 3. The test expects
            // each wait to span at least 30 frames.
            Comic(t => { Set(t, "stepCount", 3); Set(t, "waitTime", 0.5f); });
            RunUntil(() => PanoplyCore.targetStep == 1);
            int first = Time.frameCount;
            RunUntil(() => PanoplyCore.targetStep == 2);
            Assert.True(Time.frameCount - first >= 30);
            RunUntil(() => ended > 0);
            // Three steps, to the last of the four frames: none is asked for past it.
            Assert.False(PanoplyCore.sequenceEnded);
            Assert.Equal(3, PanoplyCore.targetStep);
            // Sixty more frames check that panoplyEnded is raised only once.
            Engine.Run(60);
            Assert.Equal(1, ended);
        }

        [Fact]
        public void TardisTimelinePostsEachStepsAudioAndEndsWhenTheAwaitedOneHasPlayed()
        {
            // There are two timeline items: a door sound followed by a 0.2 s wait, then a voice
            // line the Tardis waits on through waitForFabric.
            TimelineItem[] timeline = {
                new TimelineItem { fabricEvent = "sfx/door", waitTime = 0.2f },
                new TimelineItem { fabricEvent = "vo/alice/01", waitForFabric = true, waitTime = 0 },
            };
            Comic(t => { Set(t, "useTimeLine", true); Set(t, "timeLineItems", timeline); });
            RunUntil(() => Log.Contains("Log: Fabric event PlaySound: vo/alice/01"));
            Assert.Contains("Log: Fabric event PlaySound: sfx/door", Log);
            float posted = Time.time;
            RunUntil(() => ended > 0);
            // The end comes no sooner than the awaited event's length after it was posted. Each
            // timeline item moves one step, so the target step ends at 2.
            Assert.True(Time.time - posted >= EventManager.EventLength);
            Assert.Equal(2, PanoplyCore.targetStep);
        }

        [Fact]
        public void AComicAbilityEndsWithItsComicEachTimeItIsCast()
        {
            Program.RegisterScenes();
            SdeScene.Build();
            // The bootstrap canvas provides the OverlayUI whose skip button the comic shows.
            SceneParts.BootstrapCanvas();
            AcPanoply comic = new GameObject("Comic").AddComponent<AcPanoply>();
            ((IGameAttributeInterface)comic).Init(new AttributeConfig("AcPanoply", "FE_OpeningPanoply")).Subscribe();
            GameObject skip = GameObject.Find("OverlayUI").transform.Find("SkipButton").gameObject;
            // The comic is cast twice, to check that it ends and unloads each time and not just
            // the first.
            for (int cast = 0; cast < 2; cast++)
            {
                bool done = false;
                ((IAbilityCastInterface)comic).Init(null).Subscribe(_ => done = true);
                RunUntil(() => skip.activeSelf);
                // The skip button being shown is the test's sign that the comic's Tardis can be
                // found. Cutting it to one step makes the comic end quickly.
                Set(Object.FindObjectOfType<Tardis>(), "stepCount", 1);
                RunUntil(() => done);
                // The comic's scene is already unloaded when the cast emits.
                Assert.False(UnityEngine.SceneManagement.SceneManager.GetSceneByName("FE_OpeningPanoply").isLoaded);
            }
        }

        [Fact]
        public void ADirectBackgroundChangeShowsItsSpriteWhereNoneWasShown()
        {
            // Both backgrounds start with no sprite. Each carries a CanvasGroup beside its Image.
            foreach (string name in new[] { "SceneBackground1", "SceneBackground2" })
                new GameObject(name, typeof(RectTransform), typeof(CanvasGroup)).AddComponent<Image>();
            AcBackground.Set("Sprites/Background/forest").Subscribe();
            Engine.Frame();
            // After one frame, the first background shows the forest sprite.
            Assert.Equal("forest", GameObject.Find("SceneBackground1").GetComponent<Image>().sprite.name);
        }

        [Fact]
        public void TheComicBrowserUnloadsASceneStoppedWhileItLoads()
        {
            Program.RegisterScenes();
            UnityEngine.SceneManagement.SceneManager.LoadScene("SeedPanoPlayer");
            Engine.Run(60);
            PanoPlayer player = Object.FindObjectOfType<PanoPlayer>();
            player.PlayScene("FE_OpeningPanoply");
            // Stop is pressed while the scene is still loading, so the load later reports that it
            // was unable to load.
            player.StopPressed();
            RunUntil(() => Log.Contains("Log: Unable to load scene FE_OpeningPanoply from assetbundle"));
            Engine.Run(60);
            Assert.False(UnityEngine.SceneManagement.SceneManager.GetSceneByName("FE_OpeningPanoply").isLoaded);
            // Once loading stops, only the browser's own scene remains.
            Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.sceneCount);
        }

        [Fact]
        public void ScriptCommandsOnTheirOwnNarrateShakeAndPointNoTailAtNothing()
        {
            ValvaRel.NVRunner runner = SdeScene.Build();
            // A line of the current version with no talker is plain narration in the dialog box.
            ValvaRel.NVSaySomething line = new GameObject("line").AddComponent<ValvaRel.NVSaySomething>();
            Set(line, "DisplayName", "Narrator");
            // The string id resolves to the narration line checked below.
            Set(line, "toSay", "id_sde_sample_narration");
            bool said = false;
            line.RxRun().Subscribe(_ => said = true);
            Transform box = SdeScene.Find("Resources").transform.Find("global-dialog-box");
            RunUntil(() => said);
            Assert.Equal("Narrator", box.Find("talkerName").GetComponent<Text>().text);
            Assert.Equal("And so the story begins.", box.Find("text").GetComponent<Text>().text);

            // A shake ends with its target where it started.
            ValvaRel.NVShake shake = new GameObject("shake").AddComponent<ValvaRel.NVShake>();
            shake.ActorName = "background";
            // The shake moves its own object, while ActorName points it at the stage's background.
            Set(shake, "ShakeWho", shake.gameObject);
            Set(shake, "Duration", 0.5f);
            Transform background = SdeScene.Find("stage/background").transform;
            Vector3 start = background.position;
            bool shaken = false;
            shake.RxRun().Subscribe(_ => shaken = true);
            RunUntil(() => shaken);
            Assert.Equal(start, background.position);

            // A talker whose line toward the bubble meets no collider gets no tail.
            ValvaRel.GlobalSpeechBubble bubble = SdeScene.Find("Resources").transform.Find("global-speech-bubble").GetComponent<ValvaRel.GlobalSpeechBubble>();
            // Disabling the collider leaves the line from the talker toward the bubble with
            // nothing to hit.
            bubble.GetComponentInChildren<PolygonCollider2D>(true).enabled = false;
            GameObject talker = new GameObject("talker", typeof(RectTransform));
            talker.AddComponent<Image>();
            bubble.ClaimTails(new[] { talker });
            Engine.Frame();
            // With no hit, the left tail stays hidden.
            Assert.False(bubble.transform.Find("tailL").gameObject.activeSelf);
        }
    }
}
