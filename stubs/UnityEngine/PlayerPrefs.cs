// Stand-in for the Unity engine: PlayerPrefs, kept in a file in the folder that the environment variable
// OBVOTO_PREFS names (default ~/.obvoto), so that tests and runs can each use their own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("OBVOTO_PREFS")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".obvoto");
                return Path.Combine(dir, "playerprefs.txt");
            }
        }

        /// <summary>The saved values, read back from the file the first time after a restart or a new folder.</summary>
        static Dictionary<string, string> Values
        {
            get
            {
                string path = FilePath;
                if (values != null && loadedFrom == path) return values;
                loadedFrom = path;
                values = !File.Exists(path) ? new Dictionary<string, string>() : File.ReadAllLines(path)
                    .Select(l => l.Split('\t')).ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1]));
                return values;
            }
        }

        /// <summary>Drops what was not saved, as when the app is restarted.</summary>
        internal static void Forget() { values = null; }

        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
        }
        public static void SetInt(string key, int value) { Values[key] = value.ToString(); }

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out string v) ? v : defaultValue;
        }
        public static void SetString(string key, string value) { Values[key] = value; }

        public static void Save()
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }
    }
}
