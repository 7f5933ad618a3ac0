// Stand-in for the Unity engine: legacy Animation; nothing plays, and a clip is 0 s long unless a test gives it
// the length its asset has.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationState
    {
        public float length { get; internal set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name] { get { if (!states.TryGetValue(name, out AnimationState s)) states[name] = s = new AnimationState(); return s; } }
        public bool isPlaying => false;
        public bool IsPlaying(string name) => false;
        public bool Play(string animation) => true;
        public void CrossFade(string animation) { }
        public void CrossFade(string animation, float fadeLength) { }
        public AnimationState CrossFadeQueued(string animation) => this[animation];
        public AnimationState CrossFadeQueued(string animation, float fadeLength) => this[animation];
        public void Stop() { }
    }
}
