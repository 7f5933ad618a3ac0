// Stand-in for the Unity engine: the base of every engine object, with Unity's null semantics for destroyed
// objects, Instantiate (a deep clone of a GameObject hierarchy), Destroy and FindObjectOfType.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;
        /// <summary>A component's name is its game object's, as in Unity.</summary>
        public string name
        {
            get { return this is Component c ? c.gameObject.name : objectName; }
            set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
        }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
        public static bool operator ==(Object x, Object y)
        {
            if (IsNull(x) || IsNull(y)) return IsNull(x) && IsNull(y);
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }
        public override bool Equals(object other) { return other is Object o ? this == o : IsNull(this) && other == null; }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// Returns the name alone; Unity's ToString also adds the type in parentheses after the
        /// name.
        /// </summary>
        public override string ToString() { return name; }

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject g) return Clone(g);
            if (original is Component c) return Clone(c.gameObject).components[c.gameObject.components.IndexOf(c)];
            return (Object)original.MemberwiseClone();
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        /// <summary>Clones the hierarchy, points the clones' references to objects inside it at their clones,
        /// then wakes the clones as Unity does.</summary>
        static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(original, null, map);
            root.name = original.name + "(Clone)";
            foreach (Object o in map.Values)
            {
                if (!(o is Component comp) || comp is Transform) continue;
                for (Type t = comp.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(comp) is Object v && map.TryGetValue(v, out Object nv))
                            f.SetValue(comp, nv);
                        // Listeners added at run time are not copied, as in Unity: each clone gets its own event.
                        else if (f.GetValue(comp) is Events.UnityEventBase e)
                            f.SetValue(comp, Activator.CreateInstance(e.GetType(), true));
            }
            root.Wake();
            return root;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.activeSelf, src.transform);
            go.tag = src.tag; go.layer = src.layer;
            map[src] = go; map[src.transform] = go.transform;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var nc = (Component)c.MemberwiseClone();
                nc.go = go; nc.destroyed = false;
                if (nc is MonoBehaviour mb) mb.ResetLifecycle();
                else if (nc is Animation a) a.CloneStates();
                go.components.Add(nc);
                map[c] = nc;
            }
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Transform child in src.transform.children) CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        public static void Destroy(Object obj) { if (!IsNull(obj)) EngineLoop.toDestroy.Add(obj); }
        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject g) g.DestroyNow();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.gameObject;
            // Given a child object, this stub keeps its whole root hierarchy across loads; Unity
            // accepts only root objects and logs a warning for a child.
            if (g != null) g.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject g in GameObject.AllLive)
                if (g.activeInHierarchy)
                    foreach (Component c in g.components)
                        if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
    }
}
