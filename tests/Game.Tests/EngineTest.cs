using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test starts the engine stand-in afresh, with its own persistentDataPath, and collects the log.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataDir;
        protected readonly List<string> Log = new List<string>();

        protected EngineTest()
        {
            Engine.Reset();
            ResetGameStatics();
            UnityEngine.Purchasing.StoreLedger.Clear();
            GooglePlayGames.PlayGamesPlatform.RefuseSignIn = false;
            // A new GUID in "N" form, 32 hex digits with no dashes, gives each test its own
            // folder, so no files are shared between tests.
            DataDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = DataDir;
            Application.logMessageReceived += (condition, stack, type) => Log.Add(type + ": " + condition);
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            // An IOException, including DirectoryNotFoundException when nothing was written, is
            // ignored, so cleanup never fails a test.
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }

        static List<Action> s_RestoreStatics;

        /// <summary>The game's static state as a fresh process has it: each static field gets back the value it had
        /// when first read (collections their first contents).</summary>
        protected static void ResetGameStatics()
        {
            // The values are captured only on the first call, before any test has run, and later
            // calls only restore them.
            if (s_RestoreStatics == null)
            {
                s_RestoreStatics = new List<Action>();
                foreach (Type t in typeof(GalriVo.DWU.Main).Assembly.GetTypes())
                    if (!t.IsGenericTypeDefinition)
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (!f.IsLiteral) s_RestoreStatics.Add(Capture(f));
            }
            foreach (Action restore in s_RestoreStatics) restore();
        }

        static Action Capture(FieldInfo f)
        {
            object value = f.GetValue(null);
            // Readonly statics are not written back; for them only a collection's contents are
            // restored.
            Action set = f.IsInitOnly ? (Action)(() => { }) : () => f.SetValue(null, value);
            IDictionary dictionary = value as IDictionary;
            if (dictionary != null)
            {
                List<DictionaryEntry> entries = new List<DictionaryEntry>();
                foreach (DictionaryEntry e in dictionary) entries.Add(e);
                // The same dictionary object is cleared and refilled, so code holding a reference
                // to it also sees the first contents; the entries themselves are kept by
                // reference, so changes inside an entry object are not undone.
                return () => { set(); dictionary.Clear(); foreach (DictionaryEntry e in entries) dictionary[e.Key] = e.Value; };
            }
            IList list = value as IList;
            // Arrays are left to the plain set, because IList.Add on an array throws.
            if (list != null && !(value is Array))
            {
                List<object> items = new List<object>();
                foreach (object o in list) items.Add(o);
                return () => { set(); list.Clear(); foreach (object o in items) list.Add(o); };
            }
            return set;
        }

        /// <summary>Runs frames until the condition holds; fails the test if it never does.</summary>
        protected void RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            // The message includes every logged line, to show why the condition failed.
            Assert.True(Engine.RunUntil(condition, maxFrames), "condition not met after " + maxFrames + " frames; log:\n" + string.Join("\n", Log));
        }
    }
}
