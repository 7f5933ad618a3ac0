using System.Collections.Generic;
using ObvoTo.Networking.Bluetooth;

/// <summary>
/// The developer-only scenes' components (the preview build's menus, the standalone versus lobby and its launcher):
/// each starts in a bare scene of what it looks up and does what it is for. (A LevelScene for its scene helpers.)
/// </summary>
public class DevToolsTests : LevelScene
{
    [Fact]
    public void DevToolsStart()
    {
        var loaded = new List<string>();
        EngineLoop.sceneLoading = (index, name) => loaded.Add(index == 0 ? "scene 0" : name);

        new GameObject("Launcher").AddComponent<VersusLauncher>();
        EngineLoop.Run(3);
        Assert.Equal(new[] { "VersusMenu" }, loaded);

        // The preview build: its main menu quits on Back, the enemy and ranger previews go back to it (scene 0).
        Next();
        new GameObject("Preview").AddComponent<PreviewMainMenu>();
        EngineLoop.Run(3);
        Back();
        Assert.True(EngineLoop.quit);

        Next();
        for (int i = 0; i < 4; i++) new GameObject("Enemy" + i);
        new GameObject("Preview").AddComponent<PreviewEnemyMenu>();
        EngineLoop.Run(3);
        Assert.Equal(new[] { true, false, false }, new[] { "Enemy0", "Enemy1", "Enemy3" }.Select(n => GameObject.Find(n) != null));
        Assert.True(GameObject.Find("Enemy0").transform.eulerAngles.y > 0f); // it spins
        Back();
        Add(new GameObject("Ranger"), ".", typeof(Animation), typeof(Rigidbody)).tag = "Player";
        new GameObject("Preview").AddComponent<PreviewRangerMenu>();
        EngineLoop.Run(3);
        Back();

        // The standalone versus lobby: the first ranger is chosen, and Back quits, as on the PC build's menu.
        Next();
        new GameObject("Bluetooth").AddComponent<BluetoothManager>();
        Transform canvas = Add(new GameObject("Canvas"), "DevicePanel", "ServerButton", typeof(Button), "ClientButton", typeof(Button),
            "RangerPanel/Tako", typeof(Button), "RangerPanel/Pinat", typeof(Button)).transform;
        TestVersus lobby = new GameObject("TestVersus").AddComponent<TestVersus>();
        EngineLoop.Run(3);
        Assert.Equal(new[] { false, true }, new[] { canvas.Find("RangerPanel/Tako").GetComponent<Button>().interactable,
            canvas.Find("RangerPanel/Pinat").GetComponent<Button>().interactable });
        lobby.OnBackPressed();
        Assert.True(EngineLoop.quit);
        Next();
        new GameObject("PCVersus").AddComponent<PCVersus>().OnBackPressed();
        Assert.True(EngineLoop.quit);

        Assert.Equal(new[] { "VersusMenu", "scene 0", "scene 0" }, loaded);
        Assert.Empty(EngineLoop.errors);
    }

    /// <summary>Checks the last tool threw nothing, and starts the next afresh.</summary>
    static void Next()
    {
        Assert.Empty(EngineLoop.errors);
        Restart();
    }
}
