using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: the engine starts afresh for each test, with PlayerPrefs in a new folder.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string prefsFolder = Path.Combine(Path.GetTempPath(), "obvoto-tests", Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        Environment.SetEnvironmentVariable("OBVOTO_PREFS", prefsFolder);
        EngineLoop.Reset();
        // A game static a fresh start has at its default, which a test that stops mid-flow leaves set.
        ChangeRangerWindow.ResetCrystalCost();
    }

    /// <summary>
    /// Puts a bare prefab at a Resources path, held under an inactive object so that, like an asset,
    /// it gets no messages, no Find reaches it and no scene load unloads it; Instantiate makes live copies.
    /// </summary>
    protected static GameObject Prefab(string path, string name = null)
    {
        var holder = new GameObject("Assets");
        holder.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(holder);
        var prefab = new GameObject(name ?? path.Substring(path.LastIndexOf('/') + 1));
        prefab.transform.SetParent(holder.transform, false);
        Resources.assets[path] = prefab;
        return prefab;
    }

    /// <summary>Restarts the app: what was saved stays, everything else is gone.</summary>
    protected static void Restart() { EngineLoop.Reset(); }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        if (Directory.Exists(prefsFolder)) Directory.Delete(prefsFolder, true);
    }
}
