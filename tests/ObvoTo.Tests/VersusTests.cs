using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ObvoTo.Networking.Bluetooth;

/// <summary>
/// Battle Lab (J8, J9): the main menu's Battle Lab hosts the versus through the game's VersusMenu and
/// BluetoothManager; the test plays the other phone over the Bluetooth stand-in's loopback socket.
/// </summary>
public class VersusTests : LevelScene
{
    readonly string btFolder = Path.Combine(Path.GetTempPath(), "obvoto-tests", "bt" + Guid.NewGuid().ToString("N"));
    NMainMenu menu;
    TcpClient peer;
    StreamReader fromGame;
    StreamWriter toGame;

    /// <summary>Makes the missing objects of the path, bare (a Button, Text or Image by its name), and adds the
    /// given components to the last.</summary>
    static GameObject Bare(GameObject root, string path, params Type[] components)
    {
        Transform t = root.transform;
        foreach (string name in path.Split('/'))
        {
            Transform c = t.Find(name);
            if (c == null)
            {
                var o = new GameObject(name);
                if (name.EndsWith("Button")) o.AddComponent<Button>();
                else if (name.EndsWith("Text") || name == "Value" || name == "Keterangan" || name == "Label") o.AddComponent<Text>();
                else if (name.EndsWith("Icon") || name.EndsWith("Image")) o.AddComponent<Image>();
                c = o.transform;
                c.SetParent(t, false);
            }
            t = c;
        }
        foreach (Type type in components) t.gameObject.AddComponent(type);
        return t.gameObject;
    }

    /// <summary>A window prefab: TitleText, CloseButton and Content with the given children.</summary>
    static GameObject Window<T>(string name, params string[] content) where T : ORWindow
    {
        GameObject w = Prefab("Prefabs/uGUI/Window/" + name);
        Bare(w, "TitleText");
        Bare(w, "CloseButton");
        foreach (string c in content) Bare(w, "Content/" + c);
        w.AddComponent<T>();
        return w;
    }

    /// <summary>Gift boxes, each a Button with an Icon and a Text.</summary>
    static void Boxes(GameObject window, string group, int count)
    {
        for (int i = 0; i < count; i++)
            foreach (string part in new[] { "/Icon", "/Text" }) Bare(window, "Content/" + group + "/Box" + i + "Button" + part);
    }

    /// <summary>The persistent managers, the loading gate and the prefabs the Battle Lab and gift windows load, then
    /// the MainMenu scene, loaded as the game loads it; runs until the menu has entered.</summary>
    void MainMenu()
    {
        LoadingGate.waitGate = false; // statics: no load is under way in a fresh app, nor a return from a level
        NMainMenu.BackToLevel = false;
        EngineLoop.sceneLoading = Load;
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>(); // the starting scene's, for LevelWindow's Awake
        Window<ORMessageWindow>("MessageWindow", "MessageText");
        Window<ORWindow>("ChallengeWindow", "MessageText", "YesButton", "CancelButton");
        Window<ORWindow>("BluetoothWindow", "ServerButton", "ClientButton");
        Window<ORWindow>("FriendsListWindow", "ScrollRect/Content");
        Window<LevelWindow>("LevelWindow", "MissionPanel/MissionText", "RecordPanel/ScoreText", "RecordPanel/Label", "RangerPanel/NameImage",
            "RangerPanel/LevelText", "RangerPanel/ChangeButton/LockImage", "GoButton", "InventoryPanel");
        GameObject slot = Prefab("Prefabs/uGUI/Button/MenuInventoryButton");
        slot.AddComponent<Button>();
        foreach (string part in new[] { "DefaultIcon", "Icon", "CountPanel/CountText" }) Bare(slot, part);
        Prefab("Prefabs/uGUI/Button/AddInventoryButton").AddComponent<Button>();
        foreach (RangerType r in Enum.GetValues(typeof(RangerType))) Prefab("Prefabs/Plain" + r);
        Bare(Prefab("Prefabs/RoomTako"), "FaceTako", typeof(MeshRenderer)).transform.parent.gameObject.AddComponent<CharacterController>().gameObject.AddComponent<Animation>();
        GameObject gifts = Window<DailyGiftWindow>("DailyGiftWindow", "ClaimButton", "RewardButton/Overlay");
        Boxes(gifts, "NormalGift", 20);
        Boxes(gifts, "SpecialGift", 4);
        GameObject win = Window<ORWindow>("BluetoothWinWindow", "Keterangan");
        Boxes(win, "NormalGift", 8);
        Boxes(win, "SpecialGift", 2);

        var ui = Bare(new GameObject("UIManager"), "EventSystem").transform.parent.gameObject;
        ui.AddComponent<UIManager>();
        foreach (string part in new[] { "GateLeft", "GateRight" }) Bare(ui, "LoadingGate/" + part, typeof(HorizontalAnimator)).SetActive(false);
        Bare(ui, "LoadingGate/MonitorPanel/TitleText");
        Bare(ui, "LoadingGate/MonitorPanel/ContentText");
        Bare(ui, "LoadingGate/MonitorPanel/TaptoContinue");
        Bare(ui, "LoadingGate/MonitorPanel", typeof(VerticalAnimator));
        Bare(ui, "LoadingGate", typeof(Image), typeof(LoadingGate));
        new GameObject("SoundManager").AddComponent<SoundManager>();
        Application.LoadLevel("MainMenu");
        EngineLoop.Run(90);
    }

    /// <summary>The scene the game loads, bare: the VersusLevel (a level with the two rangers' spawn points) or the
    /// MainMenu, with its BluetoothManager (kept on loads, until a battle's end destroys it).</summary>
    void Load(int index, string name)
    {
        if ((loaded = name) == "VersusLevel")
        {
            LevelObjects(Vector3.zero, 2);
            return;
        }
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        new GameObject("WindowLayer") { tag = "WindowLayer" };
        new GameObject("PopupLayer") { tag = "Popup" };
        new GameObject("UIHelper").AddComponent<UIHelper>();
        new GameObject("BluetoothManager").AddComponent<BluetoothManager>();
        var scene = new GameObject("Menu") { tag = "Menu" };
        Bare(scene, "TitlePanel/Text");
        Bare(scene, "TitlePanel", typeof(TitlePanel));
        for (int i = 0; i < 4; i++)
        {
            foreach (string part in new[] { "Score/Value", "Level/Value", "Stars/Value", "Progress/Value", "Completed" })
                Bare(scene, "StageSelection/StageView/Content/Stage" + i + "/" + part);
            Bare(scene, "StageSelection/StageView/Content/Stage" + i, typeof(StagePanel));
        }
        Bare(scene, "StageSelection/StageView", typeof(ScrollRect), typeof(StageView));
        foreach (string b in new[] { "Squad", "Shop", "Achievement", "Almanac", "Gift" })
            Bare(scene, "StageSelection/NavigationPanel/ButtonPanel/" + b + "Button/Overlay");
        Bare(scene, "StageSelection/NavigationPanel/ButtonPanel", typeof(HorizontalAnimator));
        Bare(scene, "StageSelection/NavigationPanel", typeof(NavigationPanel));
        Bare(scene, "LevelSelection/Content", typeof(LevelSelection));
        Bare(scene, "BottomLeftPanel/Settings/SettingsButton");
        Bare(scene, "BottomLeftPanel/Settings/CloseButton");
        Bare(scene, "BottomLeftPanel/Settings", typeof(HorizontalAnimator));
        Bare(scene, "BottomLeftPanel/BackButton", typeof(HorizontalAnimator));
        Bare(scene, "BottomLeftPanel", typeof(HorizontalAnimator));
        var room = new GameObject("RangerBase") { tag = "SpecialLevel" };
        Bare(room, "Beacon").transform.position = new Vector3(0, 0, 4);
        Bare(room, "TakoRoom/Hatch", typeof(Animation));
        room.AddComponent<RangerBaseRoom>();
        scene.AddComponent<VersusMenu>();
        scene.AddComponent<GraphicRaycaster>();
        menu = scene.AddComponent<NMainMenu>();
    }

    static Transform Content(string window, string path)
    {
        return GameObject.Find(window + "(Clone)").transform.Find("Content/" + path);
    }

    static void Click(string window, string button)
    {
        Content(window, button).GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>Battle Lab, Go, Server: the game goes discoverable and the peer connects to the advertised port.</summary>
    void Host()
    {
        Environment.SetEnvironmentVariable("OBVOTO_BT_DIR", btFolder);
        MainMenu();
        menu.ToBattleLab();
        Click("LevelWindow", "GoButton");
        Click("BluetoothWindow", "ServerButton");
        string[] adverts = Directory.GetFiles(btFolder, "*.bt");
        Assert.Single(adverts);
        peer = new TcpClient("127.0.0.1", int.Parse(File.ReadAllLines(adverts[0])[1]));
        fromGame = new StreamReader(peer.GetStream());
        toGame = new StreamWriter(peer.GetStream()) { NewLine = "\n", AutoFlush = true };
    }

    /// <summary>Runs frames, in real time as the socket's threads need, until the condition holds.</summary>
    static void RunUntil(Func<bool> done)
    {
        DateTime deadline = DateTime.Now.AddSeconds(10);
        EngineLoop.Run(100000, () => { Thread.Sleep(2); return done() || DateTime.Now > deadline; });
    }

    string Receive()
    {
        Task<string> line = fromGame.ReadLineAsync();
        RunUntil(() => line.IsCompleted);
        return line.IsCompleted ? line.Result : "(nothing)";
    }

    static string Message()
    {
        return GameObject.Find("MessageWindow(Clone)").transform.Find("Content/MessageText").GetComponent<Text>().text;
    }

    /// <summary>Battle Lab host and peer: role, ranger data both ways, ready and the gates, into the VersusLevel until it
    /// starts; returns the peer's ranger there.</summary>
    Transform Fight()
    {
        Host();
        Assert.Equal("1", Receive());
        toGame.WriteLine("2#" + (int)RangerType.Tako + "#7#3#2#1#1");
        RunUntil(() => GameObject.Find("ChallengeWindow(Clone)") != null);
        Assert.Equal("Do you want to fight against Tako Lv. 7", Content("ChallengeWindow", "MessageText").GetComponent<Text>().text);
        Assert.Equal(GunType.Gun2, GameManager.OpponentRangerGun);

        Click("ChallengeWindow", "YesButton");
        Assert.StartsWith("2#" + (int)RangerType.Tako + "#1#0#0#0#", Receive());
        toGame.WriteLine("ready");
        Assert.Equal("ready", Receive());
        Assert.Equal("open gate|" + SystemInfo.deviceUniqueIdentifier, Receive());
        // The VersusLevel's prefabs.
        LevelAssets();
        Window<ORWindow>("BluetoothLoseWindow", "OKButton");
        toGame.WriteLine("open gate|peer-1");
        RunUntil(() => loaded != "MainMenu");
        Assert.Equal("VersusLevel", loaded);
        Assert.True(GameManager.Versus && GameManager.IsServer && GameManager.IsPlayer1);
        Assert.Equal(PersonalManager.Instance.WinBattleBluetooth + 1, PersonalManager.Instance.TotBattleBluetooth); // all earlier ones won
        Assert.Empty(EngineLoop.errors);
        RunUntil(() => Time.timeScale > 0 && GameManager.Instance.enabled && GameManager.Instance.Character.enabled);
        return Array.Find(GameObject.Find("Rangers").GetComponentsInChildren<OwnRanger>(false), r => r != GameManager.Instance.Character).transform;
    }

    /// <summary>Fights until the peer, having moved its ranger, reports its health at 0: the victory window's Continue
    /// goes back to the menu, which opens the battle reward window; returns its first slot.</summary>
    Transform Win()
    {
        Transform opponent = Fight();
        toGame.WriteLine("1#0;0"); // a part whose rest never comes
        toGame.WriteLine("1#0;0;9|0;0;0|0;0;-1");
        RunUntil(() => opponent.position != new Vector3(0, 0, 10));
        Assert.Equal(new Vector3(0, 0, 9), opponent.position);
        toGame.WriteLine("8#1|0|0");
        Transform next = null;
        RunUntil(() => (next = UnityEngine.Object.FindObjectOfType<VictoryWindow>()?.transform.Find("Content/ContinueButton")) != null
            && next.gameObject.activeInHierarchy);
        Assert.Empty(EngineLoop.errors);
        next.GetComponent<Button>().onClick.Invoke();
        RunUntil(() => GameObject.Find("BluetoothWinWindow(Clone)") != null);
        Assert.Equal("MainMenu", loaded);
        return Content("BluetoothWinWindow", "NormalGift/Box0Button");
    }

    [Fact]
    public void BattleLabWinOverANewFriendGoesFromTheVictoryWindowToItsRewardSlotCreditedOnceAndTheSameFriendAddsNone()
    {
        Transform slot = Win();
        Assert.Equal((1, 1), (PersonalManager.Instance.WinBattleBluetooth, PersonalManager.Instance.countEnemy()));
        Text label = slot.Find("Text").GetComponent<Text>();
        Assert.Equal("CLAIM", label.text);
        Assert.Equal("2 WIN", Content("BluetoothWinWindow", "NormalGift/Box1Button/Text").GetComponent<Text>().text);

        slot.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("Congratulations! You got Strawberry", Message());
        Assert.Equal("CLAIMED", label.text);
        Assert.False(slot.GetComponent<Button>().interactable);
        Item food = Assert.Single(PersonalManager.Instance.GetStorageItems());
        Assert.Equal((ItemType.Strawberry, 1), (food.Type, food.Quantity));
        Assert.Empty(EngineLoop.errors);
        PersonalManager.Instance.Save();

        // After a restart, a second win over the same friend.
        Restart();
        peer.Close();
        slot = Win();
        Assert.Equal((2, 1), (PersonalManager.Instance.WinBattleBluetooth, PersonalManager.Instance.countEnemy()));
        slot.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("CLAIMED", slot.Find("Text").GetComponent<Text>().text);
        Assert.Equal("2 WIN", Content("BluetoothWinWindow", "NormalGift/Box1Button/Text").GetComponent<Text>().text);
        Assert.Equal(1, Assert.Single(PersonalManager.Instance.GetStorageItems()).Quantity);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void ThePeerBringingTheHostToZeroShowsTheLoseWindowThatGoesBackToTheMenu()
    {
        Fight();
        toGame.WriteLine("8#0|0|0");
        RunUntil(() => GameObject.Find("BluetoothLoseWindow(Clone)") != null);
        Click("BluetoothLoseWindow", "OKButton");
        RunUntil(() => loaded == "MainMenu");
        Assert.Equal("MainMenu", loaded);
        Assert.Equal(0, PersonalManager.Instance.WinBattleBluetooth);
        Assert.Equal(0, PersonalManager.Instance.countEnemy());
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void APeerOfAnotherVersionIsRefused()
    {
        Host();
        Assert.Equal("1", Receive());
        toGame.WriteLine("1#0#7#3#2#1#1");
        Assert.Null(Receive());
        Assert.Equal("Can't connect!\nPlease use the same game version on the other device.", Message());
        Assert.Null(GameObject.Find("ChallengeWindow(Clone)"));
    }

    public override void Dispose()
    {
        peer?.Close();
        EngineLoop.sceneLoading = null;
        Environment.SetEnvironmentVariable("OBVOTO_BT_DIR", null);
        VersusMenu.FinishBattle = false;
        GameManager.SetNormalGame(StageType.Park, 0);
        GameManager.BattleLab = false;
        base.Dispose();
        if (Directory.Exists(btFolder)) Directory.Delete(btFolder, true);
    }
}
