// Stand-in for the Unity engine: legacy Animation. Nothing is drawn; a played clip's state runs its time on with
// the frames until it is stopped or another clip is played, and a clip is 0 s long unless a test or scene gives it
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
        Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        /// <summary>The clip played last, whose time runs on; null once stopped.</summary>
        AnimationState current;

        public AnimationState this[string name] { get { if (!states.TryGetValue(name, out AnimationState s)) states[name] = s = new AnimationState(); return s; } }
        public bool isPlaying => current != null && current.time < current.length;
        public bool IsPlaying(string name) => isPlaying && current == this[name];
        /// <summary>Starts the clip at time 0 and stops the others; a clip still playing goes on, as in Unity.</summary>
        public bool Play(string animation)
        {
            if (IsPlaying(animation)) return true;
            Stop();
            current = this[animation];
            if (!EngineLoop.animations.Contains(this)) EngineLoop.animations.Add(this);
            return true;
        }
        public void CrossFade(string animation) { Play(animation); }
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public AnimationState CrossFadeQueued(string animation) => this[animation];
        public AnimationState CrossFadeQueued(string animation, float fadeLength) => this[animation];
        /// <summary>Stops every clip and rewinds it, as Unity does.</summary>
        public void Stop() { foreach (AnimationState s in states.Values) s.time = 0; current = null; }

        /// <summary>The player loop's step: the played clip's time runs on by the frame's time at its speed.</summary>
        internal void Advance()
        {
            if (current != null && enabled && gameObject.activeInHierarchy) current.time += Time.deltaTime * current.speed;
        }

        /// <summary>A clone's own states, with the lengths of its original's clips and nothing playing.</summary>
        internal void CloneStates()
        {
            var own = new Dictionary<string, AnimationState>();
            foreach (KeyValuePair<string, AnimationState> s in states) own[s.Key] = new AnimationState { length = s.Value.length, speed = s.Value.speed };
            states = own;
            current = null;
        }
    }
}
