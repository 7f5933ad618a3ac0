// Stand-in for the Unity engine: GameObject, its components, active state (with the OnEnable/OnDisable and Awake
// messages it drives), tags and the static Find functions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, where a new GameObject has a plain Transform, each object here gets a
    /// RectTransform as its first component, and the tag setter stores any string without the check
    /// Unity makes that the tag is defined.
    /// </summary>
    public sealed class GameObject : Object
    {
        static readonly List<GameObject> all = new List<GameObject>();
        internal static GameObject[] AllLive { get { return all.ToArray(); } }

        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        bool active = true;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true, null) { }
        internal GameObject(string name, bool activeSelf, Transform copyFrom)
        {
            this.name = name;
            active = activeSelf;
            var t = new RectTransform { go = this };
            if (copyFrom != null) t.CopyLocal(copyFrom);
            components.Add(t);
            all.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { for (Transform t = transform; t != null; t = t.parent) if (!t.gameObject.active) return false; return true; }
        }
        public bool CompareTag(string tag) { return this.tag == tag; }

        public void SetActive(bool value)
        {
            if (active != value) ChangeHierarchy(transform, () => active = value);
        }

        /// <summary>Runs a change to the hierarchy, then sends the activation messages to every object whose
        /// activeInHierarchy it changed.</summary>
        internal static void ChangeHierarchy(Transform top, Action change)
        {
            var subtree = top.gameObject.Subtree().ToList();
            var before = subtree.Select(g => g.activeInHierarchy).ToList();
            change();
            for (int i = 0; i < subtree.Count; i++)
                if (subtree[i].activeInHierarchy != before[i]) subtree[i].ActivationChanged(!before[i]);
        }

        internal IEnumerable<GameObject> Subtree()
        {
            yield return this;
            foreach (Transform c in transform.children.ToArray())
                foreach (GameObject g in c.gameObject.Subtree()) yield return g;
        }

        void ActivationChanged(bool nowActive)
        {
            foreach (var mb in components.OfType<MonoBehaviour>().ToArray())
                if (nowActive) mb.Activate(); else mb.Deactivate(true);
        }

        /// <summary>Awake and OnEnable for the active objects of a hierarchy that was just made.</summary>
        internal void Wake()
        {
            foreach (GameObject g in Subtree().ToArray())
                if (g.activeInHierarchy) g.ActivationChanged(true);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        internal Component AddComponent(Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return transform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Activate();
            return c;
        }

        internal Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            return Subtree().Where(g => includeInactive || g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<T>()).Where(c => !c.destroyed).ToArray();
        }

        public Animation animation { get { return GetComponent<Animation>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Light light { get { return GetComponent<Light>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

        /// <summary>Calls the method of that name on every MonoBehaviour of this object, as Unity's
        /// SendMessage does.</summary>
        public void SendMessage(string methodName, object value)
        {
            // A message that no component takes is dropped silently here, where Unity's default
            // SendMessage option logs an error that the message has no receiver.
            foreach (var mb in components.OfType<MonoBehaviour>().ToArray())
                mb.Send(methodName, value);
        }

        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour mb) mb.Deactivate(false);
            c.destroyed = true;
            components.Remove(c);
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            transform.SetParent(null, true);
            foreach (GameObject g in Subtree().ToArray())
            {
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray()) mb.Deactivate(false);
                foreach (Component c in g.components) c.destroyed = true;
                g.destroyed = true;
                all.Remove(g);
            }
        }

        public static GameObject Find(string name)
        {
            string[] parts = name.Split(new[] { '/' }, 2);
            foreach (GameObject g in all.ToArray())
                if (g.name == parts[0] && g.activeInHierarchy && (parts.Length == 1 || g.transform.parent == null))
                {
                    if (parts.Length == 1) return g;
                    Transform t = g.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An undefined tag gives an empty array here, where Unity throws for a tag that is not
            // defined.
            return all.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }
    }
}
