global using UnityEngine;
global using UnityEngine.UI;
global using ObvoTo.UI;
global using Xunit;
global using System.Linq;
using System;
using System.IO;
using System.Reflection;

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

    /// <summary>
    /// The objects at the paths under root, made bare where missing, each with a T added unless it has one; returns
    /// the last one's T.
    /// </summary>
    protected static T At<T>(GameObject root, params string[] paths) where T : Component
    {
        T found = null;
        foreach (string path in paths)
        {
            Transform t = root.transform;
            foreach (string part in path.Split('/'))
            {
                Transform c = t.Find(part);
                if (c == null) { c = new GameObject(part).transform; c.SetParent(t, false); }
                t = c;
            }
            found = t.GetComponent<T>() ?? t.gameObject.AddComponent<T>();
        }
        return found;
    }

    /// <summary>The text, or a click on the button, at path under root.</summary>
    protected static string Text(Component root, string path) { return root.transform.Find(path).GetComponent<Text>().text; }

    protected static string Text(GameObject root, string path) { return Text(root.transform, path); }

    protected static void Click(Component root, string path) { root.transform.Find(path).GetComponent<Button>().onClick.Invoke(); }

    protected static void Click(GameObject root, string path) { Click(root.transform, path); }

    /// <summary>The crystal and coin panel on go, as a menu holds it or loads it.</summary>
    protected static CrystalCoinPanel CoinPanel(GameObject go)
    {
        At<Text>(go, "CrystalLabel/Text", "CoinLabel/Text");
        At<Button>(go, "BuyCrystalButton", "BuyCoinButton");
        go.AddComponent<HorizontalAnimator>();
        return go.AddComponent<CrystalCoinPanel>();
    }

    /// <summary>
    /// A private field: a serialized one as the scene or prefab holds it (the inspector's value), or, given a type,
    /// a static the game sets once per run and a restart of the app would clear. The one reflection here.
    /// </summary>
    protected static void Serialized(object target, string field, object value)
    {
        (target as Type ?? target.GetType()).GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).SetValue(target is Type ? null : target, value);
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        if (Directory.Exists(prefsFolder)) Directory.Delete(prefsFolder, true);
    }
}
