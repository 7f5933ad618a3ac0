/// <summary>
/// Starting the app (J1): Patcher's OBB gate, then AppLimiter in build index 1 routing on or, at its 48 h limit,
/// thanking the player and quitting. Its helpers build, bare, what every later scene relies on; the menu tests use them.
/// </summary>
public class StartTests : EngineTest
{
    const int limitSeconds = 48 * 60 * 60;

    [Fact]
    public void AFreshProfileStartsTheTutorialAndAFinishedOneTheMainMenu()
    {
        Assert.Equal("Tutorial", Boot());
        Assert.True(GameManager.Tutorial);

        GameManager.Tutorial = false;
        GameSettings.TutorialFinished = true;
        GameSettings.Save();
        Restart();
        Assert.Equal("MainMenu", Boot());
        Assert.False(GameManager.Tutorial);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void AtTheLimitTheGameNeverLoadsAndClosingTheThankYouQuits()
    {
        PlayerPrefs.SetInt("TIME", limitSeconds);
        string later = null;
        Assert.Null(Boot(name => later = name));
        Assert.Equal("Thank You!", Message().Title);
        Assert.False(EngineLoop.quit);

        Click(Message().transform, "CloseButton");
        EngineLoop.Run(60);
        Assert.True(EngineLoop.quit);
        Assert.Null(later);
        Restart();
        Assert.Equal(limitSeconds, PlayerPrefs.GetInt("TIME", 0));
        Assert.Empty(EngineLoop.errors);
    }

    /// <summary>
    /// Runs the app from scene 0 (Patcher) until a scene past the start loads or a window shows, and returns that
    /// scene; build, if given, makes the objects of the scenes past the start.
    /// </summary>
    internal static string Boot(System.Action<string> build = null)
    {
        string reached = null;
        Scenes((index, name) =>
        {
            if (index == 1)
            {
                Basics();
                new GameObject("AppLimiter").AddComponent<AppLimiter>();
                return;
            }
            reached = name;
            if (build != null) build(name);
        });
        new GameObject("Patcher").AddComponent<Patcher>();
        EngineLoop.Run(600, () => reached != null || UIManager.AnyVisibleWindow);
        return reached;
    }

    /// <summary>The build's scene list, and the hook that makes each scene's objects as it loads.</summary>
    internal static void Scenes(System.Action<int, string> sceneLoading)
    {
        EngineLoop.scenes.Clear();
        EngineLoop.scenes.AddRange(new[] { "Patcher", "Start", "MainMenu", "SquadRoom", "ShopMenu", "Tutorial", "AlmanacMenu" });
        EngineLoop.sceneLoading = sceneLoading;
    }

    /// <summary>
    /// What each scene relies on, bare: a UIHelper; once, UIManager with its EventSystem and the LoadingGate, which is
    /// kept across scenes with it (the gate's coroutine goes on after the load), SoundManager, and the window prefabs.
    /// </summary>
    internal static void Basics()
    {
        new GameObject("UIHelper").AddComponent<UIHelper>();
        if (Object.FindObjectOfType<UIManager>() != null) return;
        var ui = new GameObject("UIManager");
        ui.SetActive(false);
        At<Transform>(ui, "EventSystem");
        At<HorizontalAnimator>(ui, "LoadingGate/GateLeft").gameObject.SetActive(false);
        At<HorizontalAnimator>(ui, "LoadingGate/GateRight").gameObject.SetActive(false);
        At<Text>(ui, "LoadingGate/MonitorPanel/TitleText", "LoadingGate/MonitorPanel/ContentText");
        At<Transform>(ui, "LoadingGate/MonitorPanel/TaptoContinue").gameObject.SetActive(false);
        At<VerticalAnimator>(ui, "LoadingGate/MonitorPanel");
        At<Image>(ui, "LoadingGate").gameObject.AddComponent<LoadingGate>();
        ui.AddComponent<UIManager>();
        ui.SetActive(true);
        new GameObject("SoundManager").AddComponent<SoundManager>();
        Window<ORMessageWindow>("MessageWindow");
    }

    /// <summary>A window prefab at Prefabs/uGUI/Window/NAME with what ORWindow and Window look up.</summary>
    internal static GameObject Window(string name)
    {
        GameObject prefab = Prefab("Prefabs/uGUI/Window/" + name);
        At<Button>(prefab, "CloseButton");
        At<Text>(prefab, "TitleText");
        At<Transform>(prefab, "Content");
        return prefab;
    }

    /// <summary>A window prefab with its T and the buttons given, and the window and popup layers and message window it
    /// shows on.</summary>
    internal static GameObject Window<T>(string name, params string[] buttons) where T : ORWindow
    {
        if (typeof(T) != typeof(ORMessageWindow)) Window<ORMessageWindow>("MessageWindow");
        Prefab("Prefabs/uGUI/Window/WindowLayer");
        Prefab("Prefabs/uGUI/Window/PopupLayer");
        GameObject w = Window(name);
        At<Button>(w, buttons);
        if (typeof(T) == typeof(ORMessageWindow)) { At<Text>(w, "Content/MessageText"); w.AddComponent<MessageWindow>(); }
        w.AddComponent<T>();
        return w;
    }

    /// <summary>The message window UIManager shows.</summary>
    internal static ORMessageWindow Message() { return Object.FindObjectOfType<ORMessageWindow>(); }

    /// <summary>The text of the message window.</summary>
    internal static string MessageText() { return Text(Message().transform, "Content/MessageText"); }

    /// <summary>Takes the scene list and hook away again, so that the tests after this one load no scene's objects.</summary>
    internal static void ForgetScenes()
    {
        EngineLoop.sceneLoading = null;
        EngineLoop.scenes.Clear();
    }

    public override void Dispose()
    {
        ForgetScenes();
        base.Dispose();
    }
}
