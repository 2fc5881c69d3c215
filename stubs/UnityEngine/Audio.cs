// Engine stand-in: audio. Nothing is heard: an AudioSource keeps its clip, an AudioMixer keeps its exposed parameters,
// and each Play is written to the log.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public void Play()
        {
            if (clip == null) return;
            Debug.Log("AudioSource.Play " + clip.name);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { m_Parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return m_Parameters.TryGetValue(name, out value); }
    }
}
