// Stand-in for the Unity engine: Resources. Art (sprites, textures, materials, sounds, meshes) is not in the
// sources, so it loads as a blank placeholder; prefabs and scenes are engine data that isn't written, so a
// prefab path gives null, as Unity does for a missing path.
using System;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) { return null; }
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(GameObject) || typeof(Component).IsAssignableFrom(typeof(T))) return null;
            var art = (T)Activator.CreateInstance(typeof(T), true);
            art.name = path;
            return art;
        }
    }
}
