/*
 * Drives the developer console end to end through typed input. The constructor starts DevUtility,
 * finds the DevConsole object's MobileDevConsole and runs two frames. Type maximizes the console,
 * focuses its command field, queues the line with a newline and runs two frames before returning
 * the whole log text. The tests check argument parsing, history, tab completion, usage errors, the
 * mailed log, unregistering, the line limit and the conversation commands.
 */
using GalriVo.DWU;
using GalriVo.Utility;
using UniRx;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The developer console as DevUtility starts it, driven by lines typed into its command field.</summary>
    public class DevConsoleTests : EngineTest
    {
        readonly MobileDevConsole mobile;
        readonly DevConsole console;

        public DevConsoleTests()
        {
            DevUtility.GetInstance().Init().Subscribe();
            mobile = GameObject.Find("DevConsole").GetComponent<MobileDevConsole>();
            console = mobile.GetDevConsole();
            Engine.Run(2);
        }

        public override void Dispose()
        {
            Main.ActiveSave = null;
            base.Dispose();
        }

        /// <summary>Opens the console from its minimized button, types the line and presses Return.</summary>
        string Type(string line)
        {
            mobile.OnMaximize();
            console.ActivateCommandInput();
            // The trailing newline acts as Return and submits the line; without it nothing runs in
            // the two frames.
            Input.QueueText(line + "\n");
            Engine.Run(2);
            return console.GetLogText();
        }

        [Fact]
        public void TypedCommandsRunWithTheirArguments()
        {
            Main.ActiveSave = SaveData.CreateNewSave();
            Main.ActiveSave.SetProgress("story_pack_001", "folder", "level");
            Main.ActiveSave.SetProgress("story_pack_002", "folder", "level");
            string log = Type("local-modify progress delete story_pack_001");
            Assert.Contains("> local-modify progress delete story_pack_001", log);
            // The three words after the command name become the three arguments.
            Assert.Contains("cmd:local-modify, numargs:3, args:[progress,delete,story_pack_001]", log);
            // Only the named pack's progress is removed; the other entry stays.
            Assert.Equal(new[] { "story_pack_002" }, Main.ActiveSave.progress.Keys);

            Type("timescale 0.5");
            Assert.Equal(0.5f, Time.timeScale);
            Assert.Contains("Help not provided for:nosuch", Type("help nosuch"));
            Assert.Contains("Unrecognized command 'nosuch'", Type("nosuch"));
            UnityEngine.Debug.Log("a line for the console");
            // Engine log messages also reach the console, prefixed with "[Unity]".
            Assert.Contains("[Unity] a line for the console", console.GetLogText());
        }

        [Fact]
        public void UpRecallsTheLastCommandAndTabCompletesAName()
        {
            // Runs one command first so that UpArrow later has a history entry to recall.
            Type("list");
            console.ActivateCommandInput();
            Input.QueueText("he");
            // Tab completes "he" to "help", so the queued " list" makes the line "help list"; four
            // frames are run because more input is queued than Type uses.
            Input.QueueKeys(KeyCode.Tab);
            Input.QueueText(" list\n");
            Engine.Run(4);
            Assert.Contains("> help list", console.GetLogText());
            Assert.Contains("Print list of all available commands.", console.GetLogText());

            console.Clear();
            console.ActivateCommandInput();
            Input.QueueKeys(KeyCode.UpArrow);
            Input.QueueText("\n");
            Engine.Run(3);
            // StartsWith proves the recalled "help list" ran after Clear, being the first line of
            // the new log.
            Assert.StartsWith("> help list", console.GetLogText());
        }

        [Fact]
        public void ConsoleCommandsReportBadNumbersMailTheLogAndSurviveUnregisterAll()
        {
            Assert.Contains("Usage: console_opacity", Type("console_opacity half"));
            Assert.Contains("Usage: console_font_size", Type("console_font_size big"));
            // Arguments that are not numbers print usage and leave the opacity at 0.9.
            Assert.Equal(0.9f, console.opacity);

            Type("email_log dev@localhost bug");
            Assert.Contains(Log, l => l.StartsWith("Log: Application.OpenURL mailto:dev@localhost?subject=bug&body=") &&
                l.Contains(System.Uri.EscapeDataString("> email_log dev@localhost bug")));

            // After this, "timescale" has no help entry any more, yet "help list" still answers.
            console.UnregisterAllCommands();
            Assert.Contains("Help not provided for:timescale", Type("help timescale"));
            Assert.Contains("Print list of all available commands.", Type("help list"));
        }

        [Fact]
        public void TheLineLimitDropsTheOldestEntryWithItsText()
        {
            ScrollableTextField field = mobile.GetComponentInChildren<ScrollableTextField>();
            field.lineLimit = 2;
            // Gives the field a size to lay the entries out in.
            field.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 400);
            console.Clear();
            console.Log("one");
            console.Log("tag", "two");
            console.Log("three");
            Engine.Run(1);
            // With a limit of 2, the three entries keep only the last two, and the tagged call
            // writes its tag in brackets; carriage returns are removed so line endings don't
            // matter.
            Assert.Equal("[tag] two\nthree\n", console.GetLogText().Replace("\r", ""));
            Assert.Equal(3, field.logLayer.transform.childCount);
        }

        [Fact]
        public void PlaySoRunsAConversationAndStopSoEndsIt()
        {
            // Builds the scene that the conversation acts in.
            SdeScene.Build();

            Type("play-so story_pack_001 sample");
            // The conversation is running once its actor appears; stop-so must then remove the
            // running object and every actor.
            RunUntil(() => SdeScene.Find("stage/actor/alice") != null);
            Type("stop-so");
            Assert.Null(GameObject.Find("sample__running"));
            Assert.Equal(0, SdeScene.Find("stage/actor").transform.childCount);
        }
    }
}
