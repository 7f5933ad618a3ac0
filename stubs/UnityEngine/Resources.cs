// Stand-in for the Unity engine: Resources. Art (sprites, textures, materials, sounds, meshes) is not in the
// sources, so it loads as a blank placeholder; prefabs and scenes are engine data that isn't written, so a
// prefab path gives null, as Unity does for a missing path, unless a test has put an asset at that path.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>Assets a test puts at a path, playing the part of the project's asset files.</summary>
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static Object Load(string path) { return assets.TryGetValue(path, out Object o) ? o : null; }
        public static T Load<T>(string path) where T : Object
        {
            if (assets.TryGetValue(path, out Object o)) return o as T ?? (o as GameObject)?.GetComponent(typeof(T)) as T;
            if (typeof(T) == typeof(GameObject) || typeof(Component).IsAssignableFrom(typeof(T))) return null;
            var art = (T)Activator.CreateInstance(typeof(T), true);
            art.name = path;
            return art;
        }
    }
}
