// Engine stand-in: Animator and the animation types scripts name. Nothing is animated: an Animator keeps the
// parameters and the state the game sets (Play, triggers) so callers can read them back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        internal float m_NormalizedTime;
        public int fullPathHash { get { return m_Hash; } }
        public int shortNameHash { get { return m_Hash; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return 1f; } }
        public bool IsName(string name) { return Animator.StringToHash(name) == m_Hash; }
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
        int m_State;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode(); }
        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { m_State = StringToHash(stateName); }
        public void Play(int stateNameHash) { m_State = stateNameHash; }
        public void SetTrigger(string name) { m_Parameters[StringToHash(name)] = true; }
        public void ResetTrigger(string name) { m_Parameters.Remove(StringToHash(name)); }
        public void SetBool(string name, bool value) { m_Parameters[StringToHash(name)] = value; }
        public bool GetBool(string name) { object v; return m_Parameters.TryGetValue(StringToHash(name), out v) && (bool)v; }
        public void SetInteger(string name, int value) { m_Parameters[StringToHash(name)] = value; }
        public int GetInteger(string name) { object v; return m_Parameters.TryGetValue(StringToHash(name), out v) ? (int)v : 0; }
        public void SetFloat(string name, float value) { m_Parameters[StringToHash(name)] = value; }
        public float GetFloat(string name) { object v; return m_Parameters.TryGetValue(StringToHash(name), out v) ? (float)v : 0f; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { m_Hash = m_State, m_NormalizedTime = 1f }; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Piecewise-linear between keys.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) { return new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1)); }
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) { return Linear(t0, v0, t1, v1); }
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, time));
            return keys[keys.Length - 1].value;
        }
    }
}
