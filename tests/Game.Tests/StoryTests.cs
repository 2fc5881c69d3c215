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
        public override void Dispose()
        {
            TardisSubtitler.EnableSubtitles = false;
            Tardis.panoplyEnded -= OnEnded;
            base.Dispose();
        }

        /// <summary>Stands in for a value set in the inspector.</summary>
        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        [Fact]
        public void SampleScriptRunsFromADialogAbilityToItsEnd()
        {
            TardisSubtitler.EnableSubtitles = true;
            ValvaRel.NVRunner runner = SdeScene.Build();
            GameObject skip = GameObject.Find("OverlayUI").transform.Find("SkipButton").gameObject;
            AcDialog dialog = new GameObject("Dialog").AddComponent<AcDialog>();
            ((IGameAttributeInterface)dialog).Init(new AttributeConfig("AcDialog", SdeScene.Sample)).Subscribe();
            bool done = false;
            ((IAbilityCastInterface)dialog).Init(null).Subscribe(_ => done = true);
            Assert.True(skip.activeSelf);

            RunUntil(() => SdeScene.Find("stage/actor/bob") != null);
            Assert.NotNull(SdeScene.Find("stage/background/background"));
            Assert.Contains(Log, l => l.Contains("sde/sample/music"));
            // The one entering last is in the light: the other actor's picture is greyed.
            Assert.Equal(Color.grey, SdeScene.Find("stage/actor/alice/Image").GetComponent<Image>().color);

            Text subtitle = runner.Subtitler.GetComponentInChildren<Text>(true);
            RunUntil(() => subtitle.text == "Hello there.");
            float shown = Time.time;
            Assert.Null(SdeScene.Find("stage/actor/bob"));
            Assert.Equal("<color=#000000>Hello!</color>", SdeScene.Find("Resources").transform.Find("global-speech-bubble/text").GetComponent<Text>().text);
            // Moved to the custom point: half the stage's width and a quarter of its height from its bottom-left.
            Assert.Equal(new Vector3(0, -125, 1), SdeScene.Find("stage/actor/alice").transform.localPosition);

            GameObject box = null;
            RunUntil(() => (box = SdeScene.Find("Resources/global-dialog-box")) != null);
            Assert.True(Time.time - shown >= 1f);
            Assert.Equal("Narrator", box.transform.Find("talkerName").GetComponent<Text>().text);
            RunUntil(() => done);
            Assert.Equal("And so the story begins.", box.transform.Find("text").GetComponent<Text>().text);
            Assert.False(box.activeSelf);
            Assert.False(skip.activeSelf);
            Engine.Frame();
            Assert.Equal(0, SdeScene.Find("stage/actor").transform.childCount);
        }

        [Fact]
        public void TheVisualNovelTestSceneRunsTheSampleScriptFromItsPathToItsEnd()
        {
            Program.RegisterScenes();
            UnityEngine.SceneManagement.SceneManager.LoadScene("SDEInfinity");
            RunUntil(() => ValvaRel.NVRunner.Instance != null);

            GameObject.Find("SDEInfinity").SendMessage("OnRunGOAtPathClicked");
            Assert.NotNull(GameObject.Find("sample__running"));
            Text bubble = SdeScene.Find("Resources").transform.Find("global-speech-bubble/text").GetComponent<Text>();
            RunUntil(() => bubble.text == "<color=#000000>Hello!</color>");
            RunUntil(() => GameObject.Find("sample__running") == null);
            Assert.Contains("Log: Fabric event PlaySound: Stop/ALL", Log);
        }

        /// <summary>A comic scene's objects: four steps of panels, the Panoply controller and the Tardis driving it.</summary>
        Tardis Comic(System.Action<Tardis> settings)
        {
            new GameObject("PF_FabricMAnager").AddComponent<FabricManager>();
            new GameObject("Panel").AddComponent<Panel>().frameStateScript.AddRange(new[] { "a", "b", "c", "d" });
            new GameObject("PanoplyController").AddComponent<PanoplyController>();
            Tardis tardis = new GameObject("Tardis").AddComponent<Tardis>();
            settings(tardis);
            Tardis.panoplyEnded += OnEnded;
            return tardis;
        }

        int ended;
        void OnEnded() { ended++; }

        [Fact]
        public void TardisStepsOnceAWaitToTheLastStepAndEndsOnce()
        {
            Comic(t => { Set(t, "stepCount", 3); Set(t, "waitTime", 0.5f); });
            RunUntil(() => PanoplyCore.targetStep == 1);
            int first = Time.frameCount;
            RunUntil(() => PanoplyCore.targetStep == 2);
            Assert.True(Time.frameCount - first >= 30);
            RunUntil(() => ended > 0);
            Assert.True(PanoplyCore.sequenceEnded);
            Assert.Equal(3, PanoplyCore.targetStep);
            Engine.Run(60);
            Assert.Equal(1, ended);
        }

        [Fact]
        public void TardisTimelinePostsEachStepsAudioAndEndsWhenTheAwaitedOneHasPlayed()
        {
            TimelineItem[] timeline = {
                new TimelineItem { fabricEvent = "sfx/door", waitTime = 0.2f },
                new TimelineItem { fabricEvent = "vo/alice/01", waitForFabric = true, waitTime = 0 },
            };
            Comic(t => { Set(t, "useTimeLine", true); Set(t, "timeLineItems", timeline); });
            RunUntil(() => Log.Contains("Log: Fabric event PlaySound: vo/alice/01"));
            Assert.Contains("Log: Fabric event PlaySound: sfx/door", Log);
            float posted = Time.time;
            RunUntil(() => ended > 0);
            Assert.True(Time.time - posted >= EventManager.EventLength);
            Assert.Equal(2, PanoplyCore.targetStep);
        }
    }
}
