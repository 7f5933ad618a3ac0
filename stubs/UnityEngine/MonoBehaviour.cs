// Stand-in for the Unity engine: MonoBehaviour, its messages (found by name, as Unity finds them) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Messages are found by name and argument count through reflection and cached per type, and
    /// StartCoroutine runs a routine to its first yield, then queues it in EngineLoop's list, which
    /// the frame loop steps after FixedUpdate or Update according to what it yielded.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal bool awoken, started;
        bool enableSent;

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            if (methods.TryGetValue((type, name, argCount), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount);
            return methods[(type, name, argCount)] = m;
        }

        /// <summary>Calls a message method by name with one argument, or with none if it takes none; an exception
        /// it throws is logged and the loop goes on, as in Unity.</summary>
        internal object Send(string name, object arg)
        {
            MethodInfo m = FindMethod(GetType(), name, 1);
            object[] args = { arg };
            if (m == null) { m = FindMethod(GetType(), name, 0); args = null; }
            if (m == null || destroyed) return null;
            try { return m.Invoke(this, args); }
            catch (TargetInvocationException e) { EngineLoop.Fail(GetType().Name + "." + name, e.InnerException); return null; }
        }
        internal void Message(string name) { if (FindMethod(GetType(), name, 0) != null) Send(name, null); }

        internal void ResetLifecycle() { awoken = started = enableSent = false; }
        internal void Activate()
        {
            if (!awoken) { awoken = true; EngineLoop.behaviours.Add(this); Message("Awake"); }
            if (enabled && !enableSent && !destroyed && gameObject.activeInHierarchy) { enableSent = true; Message("OnEnable"); }
        }
        internal void Deactivate(bool keep)
        {
            if (enableSent) { enableSent = false; Message("OnDisable"); }
            StopAllCoroutines();
            if (keep) return;
            if (awoken) Message("OnDestroy");
            EngineLoop.behaviours.Remove(this);
        }
        internal override void EnabledChanged()
        {
            if (!awoken || !gameObject.activeInHierarchy) return;
            if (enabled) Activate();
            else if (enableSent) { enableSent = false; Message("OnDisable"); }
        }
        internal bool Running { get { return !destroyed && enabled && gameObject.activeInHierarchy; } }

        public Coroutine StartCoroutine(IEnumerator routine) { return Start(routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            return Start(Send(methodName, value) as IEnumerator, methodName);
        }
        Coroutine Start(IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!gameObject.activeInHierarchy)
            {
                Debug.Log("Coroutine couldn't be started because the game object '" + gameObject.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = this, routine = routine, methodName = methodName };
            EngineLoop.coroutines.Add(co);
            co.Step();
            return co;
        }
        public void StopCoroutine(IEnumerator routine) { Stop(c => c.routine == routine); }
        public void StopCoroutine(string methodName) { Stop(c => c.methodName == methodName); }
        public void StopAllCoroutines() { Stop(c => true); }
        void Stop(Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in EngineLoop.coroutines.Where(c => c.owner == this && which(c)).ToArray()) c.done = true;
        }
    }

    /// <summary>A running coroutine: what it waits for, and when it is resumed.</summary>
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        object wait;
        float until;
        int steppedFrame = -1;

        internal bool WaitsForFixedUpdate { get { return wait is WaitForFixedUpdate; } }
        internal bool WaitsForIO { get { return !done && wait is IPendingYield p && !p.isDone; } }
        internal bool Ready
        {
            get
            {
                if (done || steppedFrame == EngineLoop.frameCount) return false;
                if (wait is WaitForSeconds) return Time.time >= until;
                if (wait is Coroutine c) return c.done;
                if (wait is IPendingYield p) return p.isDone;
                return true;
            }
        }

        internal void Step()
        {
            if (owner.destroyed) done = true;
            if (done) return;
            steppedFrame = EngineLoop.frameCount;
            try { if (!routine.MoveNext()) { done = true; return; } }
            catch (Exception e) { done = true; EngineLoop.Fail(owner.GetType().Name + " coroutine", e); return; }
            wait = routine.Current;
            if (wait is WaitForSeconds w) until = Time.time + w.seconds;
            else if (wait is IEnumerator nested) wait = owner.StartCoroutine(nested);
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate { }

    /// <summary>Something a coroutine can yield and wait on until it is done, as Unity's WWW.</summary>
    internal interface IPendingYield { bool isDone { get; } }
}
