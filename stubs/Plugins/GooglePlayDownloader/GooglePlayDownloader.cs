// Stand-in for the Google Play OBB Downloader plugin that Patcher uses. This build runs as Android; the expansion
// folder lies under the data folder that OBVOTO_DATA names (default: PlayerPrefs' folder), and FetchOBB, the
// store's download, places a blank main OBB there, as the art isn't in the sources.
using System;
using System.IO;

public static class GooglePlayDownloader
{
    const string package = "com.examplestudio.supersquad";
    const string mainOBB = "main.1." + package + ".obb";

    public static bool RunningOnAndroid() { return true; }

    public static string GetExpansionFilePath()
    {
        string data = Environment.GetEnvironmentVariable("OBVOTO_DATA") ?? Environment.GetEnvironmentVariable("OBVOTO_PREFS")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".obvoto");
        return Path.Combine(data, "Android", "obb", package);
    }

    /// <summary>The main OBB's path, or null while it isn't there.</summary>
    public static string GetMainOBBPath(string expansionFilePath)
    {
        string path = Path.Combine(expansionFilePath, mainOBB);
        return File.Exists(path) ? path : null;
    }

    public static void FetchOBB()
    {
        string dir = GetExpansionFilePath();
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, mainOBB), new byte[0]);
    }
}
