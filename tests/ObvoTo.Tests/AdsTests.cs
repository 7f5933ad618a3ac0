/*
 * Checks that leaving a level through LoadingGate asks for an interstitial ad, gets none, and
 * still starts the next scene in time. The constructor sends console output into a StringWriter so
 * the ad code's log lines can be searched. It also hooks scene loading to record the scene's name
 * and give each scene a UIHelper. EnterLevel builds the gate hierarchy under a UIManager and loads
 * the level-start scene. Each test then calls LoadingGate.Load and runs frames until Started
 * holds.
 */
using System;
using System.IO;

/// <summary>
/// The interstitial LoadingGate asks for when a level is left (J30): no ad ever loads here.
/// </summary>
public class AdsTests : EngineTest
{
    /// <summary>
    /// Kept so Dispose can put the real console back after the test has redirected it.
    /// </summary>
    readonly TextWriter console = Console.Out;
    readonly StringWriter log = new StringWriter();
    string loaded;

    public AdsTests()
    {
        Console.SetOut(log);
        // Each scene holds its own UIHelper.
        EngineLoop.sceneLoading = (index, name) => { loaded = name; new GameObject("UIHelper").AddComponent<UIHelper>(); };
    }

    public override void Dispose()
    {
        // sceneLoading is a static on EngineLoop, so leaving the hook set would carry this test's
        // UIHelper and name recording into the next test.
        EngineLoop.sceneLoading = null;
        Console.SetOut(console);
        base.Dispose();
    }

    static GameObject Child(GameObject parent, string name, bool active = true)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>The persistent UIManager holding the gate, SoundManager, then frames up to a level left at build index 15.</summary>
    void EnterLevel()
    {
        // The gate looks up these children by name, so the names and the inactive flags on
        // GateLeft, GateRight and MonitorPanel mirror what it expects.
        var ui = new GameObject("UIManager");
        Child(ui, "EventSystem");
        ui.AddComponent<UIManager>();
        new GameObject().AddComponent<SoundManager>();
        var gate = Child(ui, "LoadingGate");
        gate.AddComponent<Image>();
        Child(gate, "GateLeft", false).AddComponent<HorizontalAnimator>();
        Child(gate, "GateRight", false).AddComponent<HorizontalAnimator>();
        var monitor = Child(gate, "MonitorPanel", false);
        monitor.AddComponent<VerticalAnimator>();
        Child(monitor, "TitleText").AddComponent<Text>();
        Child(monitor, "ContentText").AddComponent<Text>();
        Child(monitor, "TaptoContinue");
        gate.AddComponent<LoadingGate>();
        Application.LoadLevel(LoadingGate.START_LEVEL_AD);
        // Two frames let the new components run their start-up before a test calls Load.
        EngineLoop.Run(2);
    }

    /// <summary>
    /// A scene counts as started once time runs again at scale 1 and the gate has finished loading.
    /// </summary>
    static bool Started() { return Time.timeScale == 1 && !LoadingGate.IsLoading; }

    [Fact]
    public void LeavingALevelAsksForAnAdAndStartsTheNextSceneWithoutOne()
    {
        EnterLevel();
        // Drops the log of entering the level, so the ad message checked below can only come from
        // this Load.
        log.GetStringBuilder().Clear();
        LoadingGate.Load("MainMenu");
        // Load freezes time at once; it is only restored after the wait for the ad.
        Assert.Equal(0, Time.timeScale);
        int frames = EngineLoop.Run(300, Started);
        Assert.Equal("MainMenu", loaded);
        Assert.True(Started(), "the level starts after the wait");
        Assert.True(frames < 150, "waits at most 2 s for the ad: " + frames);
        Assert.Contains("Interstitial failed to load", log.ToString());
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void AdFreeAsksForNoAdAndStillStartsTheScene()
    {
        PersonalManager.Instance.AdFree = true;
        EnterLevel();
        LoadingGate.Load("MainMenu");
        EngineLoop.Run(300, Started);
        Assert.Equal("MainMenu", loaded);
        Assert.True(Started());
        // With AdFree set, no interstitial line may be logged at all, not even a failure.
        Assert.DoesNotContain("Interstitial", log.ToString());
        Assert.Empty(EngineLoop.errors);
    }
}
