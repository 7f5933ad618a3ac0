// The start: does Unity's part for the game's first scenes and no more. It creates scene 0's component
// (Patcher), runs the player loop and prints each scene the game loads. Scenes are engine data that isn't
// written; for build index 1, which the game routes through AppLimiter, it creates AppLimiter and, bare,
// the objects AppLimiter's path looks up by name. It stops at Application.Quit, when the game reaches a
// scene past the start, or after a frame budget.
using System;
using ObvoTo.UI;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    static int Main(string[] args)
    {
        int budget = args.Length > 0 ? int.Parse(args[0]) : 3000;
        string reached = null;
        // The build settings' scene list, in the order of the game's Level build indices.
        EngineLoop.scenes.AddRange(new[] { "Patcher", "Start", "MainMenu", "SquadRoom", "ShopMenu", "Tutorial" });
        EngineLoop.sceneLoading = (index, name) =>
        {
            Console.WriteLine("scene " + index + " " + name);
            if (index == 1) CreateStartScene();
            else reached = name;
        };

        Console.WriteLine("scene 0 Patcher");
        new GameObject("Patcher").AddComponent<Patcher>();
        int frames = EngineLoop.Run(budget, () => reached != null);
        if (reached == null && UIManager.AnyVisibleWindow) Console.WriteLine("message shown: " + Message());
        Console.WriteLine(EngineLoop.quit ? "quit" : reached != null ? "reached " + reached : "stopped after " + frames + " frames");
        return EngineLoop.errors.Count == 0 ? 0 : 1;
    }

    /// <summary>Build index 1: AppLimiter and what its path finds by name, with no art or layout.</summary>
    static void CreateStartScene()
    {
        new GameObject("UIHelper").AddComponent<UIHelper>();
        // LoadingGate lives under the persistent UIManager, so its load outlives the scene it leaves.
        Transform ui = Bare<Transform>("UIManager", null);
        Bare<Transform>("EventSystem", ui);
        ui.gameObject.AddComponent<UIManager>();
        new GameObject("SoundManager").AddComponent<SoundManager>();
        var gate = Bare<Image>("LoadingGate", ui);
        // The gate starts open: its halves are hidden until a load closes it.
        Bare<HorizontalAnimator>("GateLeft", gate).gameObject.SetActive(false);
        Bare<HorizontalAnimator>("GateRight", gate).gameObject.SetActive(false);
        var panel = Bare<VerticalAnimator>("MonitorPanel", gate);
        Bare<Text>("TitleText", panel);
        Bare<Text>("ContentText", panel);
        Bare<Transform>("TaptoContinue", panel);
        gate.gameObject.AddComponent<LoadingGate>();
        new GameObject("AppLimiter").AddComponent<AppLimiter>();

        // The message window and popup layer UIManager makes from prefabs, for AppLimiter's message.
        var assets = new GameObject("Assets");
        assets.SetActive(false);
        Transform popupLayer = Bare<Transform>("PopupLayer", assets.transform), window = Bare<Transform>("MessageWindow", assets.transform);
        Bare<Button>("CloseButton", window);
        Bare<Text>("TitleText", window);
        Bare<Text>("MessageText", Bare<Transform>("Content", window));
        window.gameObject.AddComponent<ORMessageWindow>();
        Resources.assets["Prefabs/uGUI/Window/PopupLayer"] = popupLayer.gameObject;
        Resources.assets["Prefabs/uGUI/Window/MessageWindow"] = window.gameObject;
    }

    static Transform Bare<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.AddComponent<T>();
        return go.transform;
    }

    static string Message()
    {
        Transform window = UnityEngine.Object.FindObjectOfType<MessageWindow>().transform;
        return window.Find("TitleText").GetComponent<Text>().text + " " + window.Find("Content/MessageText").GetComponent<Text>().text;
    }
}
