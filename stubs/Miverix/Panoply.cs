// Stand-in for the Panoply comic sequencer (namespace Miverix.Panoply; its AbstractLocalizer is in the game's src).
// Nothing is drawn: PanoplyCore holds the step state (target step, the interpolated step that follows it, the step
// count of the scene's state scripts) and the PanoplyController moves the interpolated step toward the target each
// frame at its gesture rate. A sequence ends when a step past its last is asked for.
using System.Collections.Generic;
using UnityEngine;

namespace Miverix.Panoply
{
    public static class PanoplyCore
    {
        /// <summary>The step the sequence is going to.</summary>
        public static int targetStep;
        /// <summary>Where the panels are between steps; equal to targetStep once the move has finished.</summary>
        public static float interpolatedStep;
        /// <summary>Steps in the scene (0 when the scene has no state scripts, then the steps have no end).</summary>
        public static int stepCount;
        /// <summary>Set once a step past the last one was asked for.</summary>
        public static bool sequenceEnded;

        public static void IncrementStep() { GoToStep(targetStep + 1); }

        public static void GoToStep(int step)
        {
            if (stepCount > 0 && step >= stepCount)
            {
                sequenceEnded = true;
                step = stepCount - 1;
            }
            targetStep = Mathf.Max(0, step);
        }
    }

    /// <summary>Starts the scene's sequence at step 0 and moves PanoplyCore.interpolatedStep toward the target step:
    /// at gestureRate / 5 steps a second when linear, else easing in, gestureRate times the remaining distance a second.</summary>
    public class PanoplyController : MonoBehaviour
    {
        public float gestureRate = 5f;
        bool m_Linear;

        public void setLinearProgression(bool linear) { m_Linear = linear; }

        void Awake()
        {
            int count = 0;
            foreach (Panel p in FindObjectsOfType<Panel>()) count = Mathf.Max(count, p.frameStateScript.Count);
            foreach (Caption c in FindObjectsOfType<Caption>()) count = Mathf.Max(count, c.stateScript.Count);
            foreach (Artwork a in FindObjectsOfType<Artwork>()) count = Mathf.Max(count, a.stateScript.Count);
            PanoplyCore.stepCount = count;
            PanoplyCore.targetStep = 0;
            PanoplyCore.interpolatedStep = 0f;
            PanoplyCore.sequenceEnded = false;
        }

        void Update()
        {
            float target = PanoplyCore.targetStep, step = PanoplyCore.interpolatedStep;
            if (m_Linear) step = Mathf.MoveTowards(step, target, gestureRate / 5f * Time.deltaTime);
            else step += (target - step) * Mathf.Min(1f, gestureRate * Time.deltaTime);
            PanoplyCore.interpolatedStep = Mathf.Abs(target - step) < 0.01f ? target : step;
        }
    }

    /// <summary>A comic panel: its frame state per step ("Hold" keeps the previous one).</summary>
    public class Panel : MonoBehaviour
    {
        public List<string> frameStateScript = new List<string>();
    }

    /// <summary>A caption: its state per step.</summary>
    public class Caption : MonoBehaviour
    {
        public List<string> stateScript = new List<string>();
    }

    /// <summary>A piece of artwork: its state per step.</summary>
    public class Artwork : MonoBehaviour
    {
        public List<string> stateScript = new List<string>();
    }

    /// <summary>The scene's sequencer object.</summary>
    public class PanoplySequencer : MonoBehaviour { }

    /// <summary>The scene's root object.</summary>
    public class PanoplyScene : MonoBehaviour { }
}
