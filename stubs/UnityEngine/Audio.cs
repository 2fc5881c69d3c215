// Engine stand-in: audio. Nothing is heard: an AudioSource keeps its clip and whether it plays (for the clip's length),
// an AudioMixer keeps its exposed parameters, and each Play is written to the log.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        float m_StartTime = float.NegativeInfinity;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying
        {
            get { return clip != null && isActiveAndEnabled && (loop ? m_StartTime > float.NegativeInfinity : Time.time - m_StartTime < clip.length); }
        }
        public void Play()
        {
            if (clip == null) return;
            m_StartTime = Time.time;
            Debug.Log("AudioSource.Play " + clip.name);
        }
        public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1f); }
        public void PlayOneShot(AudioClip c, float volumeScale) { if (c != null) Debug.Log("AudioSource.PlayOneShot " + c.name); }
        public void Stop() { m_StartTime = float.NegativeInfinity; }
        public void Pause() { Stop(); }
        public void UnPause() { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { public AudioMixer audioMixer { get; internal set; } }
    public class AudioMixerSnapshot : Object { public void TransitionTo(float timeToReach) { } }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool SetFloat(string name, float value) { m_Parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return m_Parameters.TryGetValue(name, out value); }
        public bool ClearFloat(string name) { return m_Parameters.Remove(name); }
        public AudioMixerSnapshot FindSnapshot(string name) { return new AudioMixerSnapshot { name = name }; }
    }
}
