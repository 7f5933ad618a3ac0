// Stand-in for the Unity engine: audio clips and sources; nothing is heard.
namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying => false;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float pitch { get; set; } = 1f;
        public float time { get; set; }
        public float volume { get; set; } = 1f;
        public void Play() { }
        public void Pause() { }
        public void Stop() { }
    }
}
