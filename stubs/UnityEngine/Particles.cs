// Stand-in for the Unity engine: particle systems and the legacy particle emitter; nothing is simulated.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 velocity { get; set; }
            public float lifetime { get; set; }
        }

        /// <summary>
        /// Fixed values: nothing ever plays or holds particles here, so Play and Emit change
        /// nothing, unlike Unity.
        /// </summary>
        public bool isPlaying => false;
        public float duration => 0f;
        public float time { get; set; }
        public float startSpeed { get; set; }
        public int maxParticles { get; set; } = 1000;
        public int particleCount => 0;
        public void Play() { }
        public void Stop() { }
        public void Clear() { }
        public void Emit(int count) { }
        public void Simulate(float t) { }
        public void Simulate(float t, bool withChildren) { }
        public int GetParticles(Particle[] particles) => 0;
        public void SetParticles(Particle[] particles, int size) { }
    }

    public struct Particle
    {
        public Vector3 position { get; set; }
        public Vector3 velocity { get; set; }
        public float energy { get; set; }
    }

    public class ParticleEmitter : Component
    {
        public bool emit { get; set; }
        public Particle[] particles { get; set; } = new Particle[0];
        public void Simulate(float deltaTime) { }
    }
}
