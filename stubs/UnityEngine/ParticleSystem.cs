// Stand-in for the Unity engine (ParticleSystem, ParticleSystemRenderer): play state on the frame clock, no particles.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float playStart = -1f, simulated;
        bool paused;
        public float startRotation { get; set; }
        public float startLifetime { get; set; } = 5f;
        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public bool isPlaying { get { return playStart >= 0f && (loop || Time.time - playStart + simulated < duration); } }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            if (!isPlaying) { if (!paused) simulated = 0f; paused = false; playStart = Time.time; }
            if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Play(false);
        }
        public void Pause()
        {
            if (!isPlaying) return;
            simulated += Time.time - playStart;
            playStart = -1f;
            paused = true;
        }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            playStart = -1f; simulated = 0f; paused = false;
            if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Stop(false);
        }
        public void Clear() { Clear(true); }
        /// <summary>
        /// Clear ignores withChildren and does nothing, since this stub holds no particles, while
        /// Unity's Clear removes every live particle.
        /// </summary>
        public void Clear(bool withChildren) { }
        public void Simulate(float t) { Simulate(t, true, true); }
        public void Simulate(float t, bool withChildren, bool restart)
        {
            if (restart || !paused) simulated = 0f;
            simulated += t;
            playStart = -1f;
            paused = true;
            if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Simulate(t, false, restart);
        }
    }

    public sealed class ParticleSystemRenderer : Renderer { }
}
