using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Claiming a coupon code (J24) through ClaimCouponWindow and its CouponValidator, against the stand-in coupon
/// server (stubs/CouponServer, built with this project) that the game's WWW reaches through http_proxy.
/// </summary>
public class CouponTests : EngineTest
{
    /// <summary>
    /// HttpClient reads http_proxy once per process, so it names one free port for the whole run: the server
    /// comes and goes on it, and with no server nothing listens there.
    /// </summary>
    static readonly int port;
    Process server;
    InputField field;
    Button claimButton;

    static CouponTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
    }

    [Fact]
    public void ACodeInTheTableCreditsItsRewardOnce()
    {
        StartServer();
        Open();
        Assert.Equal("Code Redeemed", Claim("WELCOME"));
        Assert.Equal("Code Redeemed", Claim("COINS50"));
        Assert.Equal("Code Redeemed", Claim("ENERGY5"));
        Assert.Equal("Code Redeemed", Claim("DUMMY"));
        var pm = PersonalManager.Instance;
        Assert.Equal(100 + 1000, pm.Crystals);
        Assert.Equal(50 + 10, pm.Coins);
        Assert.Equal(5 + 5, pm.Energy);
        // The energy app's pool got the 5 too: after using one it is still over its size, so no regeneration.
        EnergyManager.UseEnergy();
        Assert.Equal(0, EnergyManager.Seconds);
    }

    [Fact]
    public void AClaimedCodeIsRefusedAfterARestartBeforeTheServerIsAsked()
    {
        StartServer();
        Open();
        Assert.Equal("Code Redeemed", Claim("WELCOME"));
        StopServer();
        Restart();
        Open();
        Assert.Equal("Code Expired", Claim("WELCOME"));
        Assert.Equal(100, PersonalManager.Instance.Crystals);
    }

    [Fact]
    public void AnUnknownCodeIsInvalidAndCreditsNothing()
    {
        StartServer();
        Open();
        Assert.Equal("Code Invalid", Claim("NOSUCHCODE"));
        Assert.Equal(0, PersonalManager.Instance.Crystals);
        Assert.Equal(0, PersonalManager.Instance.Coins);
    }

    [Fact]
    public void NoServerCantConnectAndTheCodeCanBeClaimedLater()
    {
        Open();
        Assert.Equal("Can't connect", Claim("WELCOME"));
        Assert.Equal(0, PersonalManager.Instance.Crystals);
        StartServer();
        Assert.Equal("Code Redeemed", Claim("WELCOME"));
        Assert.Equal(100, PersonalManager.Instance.Crystals);
    }

    /// <summary>
    /// Opens the claim window as DailyGiftWindow does, from prefabs holding what the windows look up.
    /// </summary>
    void Open()
    {
        Prefab("Prefabs/uGUI/Window/WindowLayer");
        Prefab("Prefabs/uGUI/Window/PopupLayer");
        var message = WindowPrefab("MessageWindow");
        Child(message.transform.Find("Content").gameObject, "MessageText").AddComponent<Text>();
        message.AddComponent<MessageWindow>();
        message.AddComponent<ORMessageWindow>();
        var claim = WindowPrefab("ClaimCouponWindow");
        Child(claim.transform.Find("Content").gameObject, "ClaimButton").AddComponent<Button>();
        Child(claim.transform.Find("Content").gameObject, "CouponField").AddComponent<CouponValidator>();
        claim.AddComponent<ObvoTo.UI.Window>();
        claim.AddComponent<ClaimCouponWindow>();

        var window = UIManager.CreateUI("Window/ClaimCouponWindow").GetComponent<ORWindow>();
        UIManager.RegisterWindow(window);
        UIManager.ShowWindow(window);
        field = window.transform.Find("Content/CouponField").GetComponent<InputField>();
        claimButton = window.transform.Find("Content/ClaimButton").GetComponent<Button>();
    }

    /// <summary>
    /// Types the code and presses Claim, then runs frames until "Waiting..." gives way to the result; returns
    /// the result message's title.
    /// </summary>
    string Claim(string code)
    {
        field.text = code;
        claimButton.onClick.Invoke();
        var message = UnityEngine.Object.FindObjectOfType<ORMessageWindow>();
        EngineLoop.Run(2000, () => { Thread.Sleep(5); return message.IsVisible && message.Title != "Message"; });
        Assert.Empty(EngineLoop.errors);
        return message.Title;
    }

    static GameObject WindowPrefab(string name)
    {
        var prefab = Prefab("Prefabs/uGUI/Window/" + name);
        Child(prefab, "CloseButton").AddComponent<Button>();
        Child(prefab, "TitleText").AddComponent<Text>();
        Child(prefab, "Content");
        return prefab;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    void StartServer()
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "CouponServer.dll"));
        start.ArgumentList.Add(port.ToString());
        server = Process.Start(start);
        Assert.Equal("listening on 127.0.0.1:" + port, server.StandardOutput.ReadLine());
    }

    /// <summary>The server stops when its stdin closes.</summary>
    void StopServer()
    {
        server.StandardInput.Close();
        server.WaitForExit();
        server = null;
    }

    public override void Dispose()
    {
        if (server != null) StopServer();
        base.Dispose();
    }
}
