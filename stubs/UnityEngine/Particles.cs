// Engine stand-in: ParticleSystem keeps whether it plays; a played system is alive for its duration (no particles
// are simulated); on an inactive object Play does nothing, as in Unity. ParticleSystemRenderer keeps its scales.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        float m_StartTime = float.NegativeInfinity;
        bool m_Playing;
        public float duration { get; set; } = 1f;
        public bool loop { get; set; }
        [System.Obsolete] public float startSize { get; set; } = 1f;
        public bool isPlaying { get { return m_Playing && (loop || Time.time - m_StartTime < duration); } }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { if (!gameObject.activeInHierarchy) return; m_Playing = true; m_StartTime = Time.time; }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { m_Playing = false; }
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren) { return isPlaying; }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
    }
}
