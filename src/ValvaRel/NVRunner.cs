/*
 * Runs a script built as a GameObject hierarchy by cloning a prefab and walking its children
 * depth-first, one child per step, running each child's NVBase component as an INVCommand. A
 * per-frame UniRx stream acts only while doStep is set. Each step clears the flag, and a finished
 * command or a skipped child sets it again, so one command is pending at a time. stepList keeps
 * one child index per nesting level, and its last node belongs to currentObj. StopScript destroys
 * the clone, which completes the stream and calls the finish callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace ValvaRel
{
    public class NVRunner : MonoBehaviour
    {
        [SerializeField] private GameObject RootGanvasGO;
        [SerializeField] private GameObject starter;
        [SerializeField] public bool UseLocalizer;
        [SerializeField] public Localizer localizer;
        [SerializeField] public string RootCanvasName = "SDECanvas";
        /// <summary>
        /// Gate for the per-frame stream: frames where this is false do nothing, so a step waits
        /// here until its command reports completion.
        /// </summary>
        private bool doStep = false;
        private IObservable<long> runner;
        private ReactiveProperty<bool> isRunning;
        /// <summary>
        /// One child index per depth, root first; for example [2, 0] means the root's third child
        /// is running its first child.
        /// </summary>
        private LinkedList<int> stepList = new LinkedList<int>();
        [SerializeField] private Button runButton;
        [SerializeField] private Text currentObjName;

        /// <summary>
        /// Assigned in Start, so it stays null until some NVRunner has started.
        /// </summary>
        public static NVRunner Instance;

        private GameObject currentObj;
        private GameObject scriptRoot;
        public AudioSource audioSource;
        [SerializeField] private TardisSubtitler subtitler;
        public TardisSubtitler Subtitler => subtitler;
        private static int ScriptCount;
        
        // Use this for initialization
        void Start()
        {
            Instance = this;
            isRunning = new ReactiveProperty<bool>();
            // Keeps the run button disabled for as long as a script is running.
            isRunning.Subscribe(b =>
                {
                    runButton.interactable = !b;
                }
            );
            audioSource = GetComponent<AudioSource>();
            runButton.gameObject.SetActive(starter != null);
            RootGanvasGO.SetActive(true);
            subtitler.gameObject.SetActive(false);
        }

        public void RunScript(GameObject startGO, Action onFinished = null)
        {
            if (startGO == null)
                return;
            
            // Runs a clone, so stepping and StopScript's Destroy act on the copy rather than on
            // startGO itself.
            scriptRoot = Instantiate(startGO);
            currentObj = scriptRoot;
            currentObj.name = startGO.name + "__running";
            
            // Starts a single level pointing at the root's first child.
            stepList = new LinkedList<int>(new int[1] {0});
            doStep = true;
            isRunning.Value = true;

            // TakeUntilDestroy(scriptRoot) completes this stream once the clone is destroyed,
            // which triggers the completion callback below.
            Observable.EveryUpdate().TakeUntilDestroy(scriptRoot).Where(_ => doStep)
                .DoOnCompleted(() => {})
                .Subscribe(frame =>
            {
                if (currentObj == null)
                {
                    throw new NullReferenceException("script object is null");
                }

                currentObjName.text = $"[NVRunner:{frame}] Stepping:{currentObj.name}";

                // Cleared before the work so later frames stay idle until a skip, a pop or a
                // command callback sets it again.
                doStep = false;

                // An index equal to the child count means this level is used up; for example,
                // index 3 on an object with 3 children.
                if (stepList.Last.Value >= currentObj.transform.childCount) // end of this scope of sequence
                {
                    if (stepList.Count > 1) // pop parent scope
                    {
                        // Climbing up and advancing the parent's index; for example, [1, 2] with a
                        // 2-child currentObj becomes [2] on its parent.
                        currentObj = currentObj.transform.parent.gameObject; // go upper
                        stepList.RemoveLast(); // remove lowest step
                        stepList.Last.Value++; // step next
                        doStep = true; // run next step
                    }
                    else // end of sequence
                    {
                        StopScript();
                        return;
                    }
                }
                else // execute command
                {
                    var go = currentObj.transform.GetChild (stepList.Last.Value).gameObject;

                    // Inactive children are stepped over without running their command.
                    if (!go.activeSelf) // step over inactive child
                    {
                        stepList.Last.Value++;
                        doStep = true;
                        return;
                    }

                    currentObjName.text += $", running:{go.name}";
                    
                    var cmd = (INVCommand) go.GetComponent<NVBase> ();
                    
                    var cmdObserver = cmd.RxRun();

                    // Only a true value advances; a command with children then descends into them
                    // at index 0, so nested commands run after their parent finishes.
                    var subscription = cmdObserver.TakeUntilDestroy(scriptRoot).Subscribe(done =>
                    {
                        if (done)
                        {
                            if (go.transform.childCount > 0)
                            {
                                stepList.AddLast(0);
                                currentObj = go;
                            }
                            else
                            {
                                stepList.Last.Value++;
                            }
                            doStep = true;
                        }
                    });

                    // Hands the subscription to the command so it can dispose it.
                    cmd.MustDispose(subscription);
                    
                    return;
                }

            }, () => {
                onFinished?.Invoke();
                ScriptCount++;
            });
        }

        public void RunButtonClicked()
        {
            if (starter == null)
                return;
            RunScript(starter);
        }

        public void LoadAndRun(string filename, Action onFinished = null)
        {
            var startGO = Resources.Load<GameObject>(filename);
            RunScript(startGO, onFinished);
        }

        public string GetLocString(string id)
        {
            // With UseLocalizer off, the id itself is returned as the text.
            return UseLocalizer ? localizer.GetLoc(id) : id;
        }

        public IObservable<Unit> LoadAndRunAsObservable(string filename)
        {
            var startGO = Resources.Load<GameObject>(filename);
            // A missing resource has nothing to run, so it ends at once.
            if (startGO == null)
                return Observable.ReturnUnit();
            RunScript(startGO);
            // currentObj is the root clone at this point, so the observable fires when StopScript
            // destroys it.
            return currentObj.OnDestroyAsObservable();
        }
        
        /// <summary>
        /// Clears currentObj first so that a frame running after this finds no object to step.
        /// </summary>
        public void StopScript()
        {
            currentObj = null;
            // Unity destroys at the end of the frame, so the stream's completion and onFinished
            // follow later.
            Destroy(scriptRoot);
            isRunning.Value = false;
            doStep = false;
            NVStageHandler.ClearStage();

            // The audio stop is only posted when Fabric's event manager exists.
            if (Fabric.EventManager.Instance != null)
            {
                Fabric.EventManager.Instance.PostEvent("Stop/ALL");
            }
            // Frees assets the destroyed clone was holding once the run is over.
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        /// <summary>
        /// Shadows UnityEngine.Debug inside NVRunner; the Conditional attribute drops every call
        /// unless ENABLE_DEBUG_PRINTS is defined.
        /// </summary>
        public static class Debug
        {
            [Conditional("ENABLE_DEBUG_PRINTS")]
            public static void Log(object message)
            {
                UnityEngine.Debug.Log (message);
            }

            [Conditional("ENABLE_DEBUG_PRINTS")]
            public static void LogFormat(string format, params object[] args)
            {
               UnityEngine.Debug.LogFormat (format, args);
            }

            [Conditional ("ENABLE_DEBUG_PRINTS")] 
            public static void LogError (object message)
            {
                UnityEngine.Debug.LogError(message);
            }

            [Conditional ("ENABLE_DEBUG_PRINTS")] 
            public static void LogErrorFormat (string format, params object[] args)
            {
                UnityEngine.Debug.LogErrorFormat(format, args);
            }

            [Conditional ("ENABLE_DEBUG_PRINTS")] 
            public static void LogWarning (object message)
            {
                UnityEngine.Debug.LogWarning(message);
            }

            [Conditional ("ENABLE_DEBUG_PRINTS")] 
            public static void LogWarningFormat (string format, params object[] args)
            {
                UnityEngine.Debug.LogWarningFormat(format, args);
            }
        }
    }
}
