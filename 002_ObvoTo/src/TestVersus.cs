/*
 * Runs a two-device Bluetooth lobby: one device becomes discoverable and waits as server, while
 * the other scans, lists the devices it finds as buttons and connects as client. Native callbacks
 * arrive as strings. They go first to OnMessage while Bluetooth is being enabled, scanned or made
 * discoverable, then to OnConnectionMessage once connecting begins. After connecting, the server
 * sends a player number, the client replies with its ranger data, the server answers with its own,
 * and a "ready" exchange follows. The shared flags ready and opponentReady decide when both sides
 * have the opponent's data, and only then is the versus scene loaded with both rangers.
 */
using System;
using System.Collections;
using ObvoTo.Networking.Bluetooth;
using UnityEngine;
using UnityEngine.UI;

public class TestVersus : ORMenu
{
    private const string UUID = "d505d9fd-3605-47e6-99ed-e5c7a19473ce";
    /// <summary>
    /// Sent as the first field of the ranger data; a peer whose first field differs has its
    /// connection stopped and gets a version error message.
    /// </summary>
    private const int VERSION = 1;

    private Transform devicePanelTransform;
    private Button[] rangerButtons;

    private BluetoothManager btManager;
    /// <summary>
    /// Set by WaitConnection or Connect: the server marks itself as player 1, and the client takes
    /// its number from the server's first message.
    /// </summary>
    private bool isPlayer1;
    private bool isServer;
    private bool enablingBluetooth;

    /// <summary>
    /// ready means the opponent's ranger data was parsed, and opponentReady means a "ready" message
    /// arrived. The level loads only once both are true, whichever comes first.
    /// </summary>
    private bool ready;
    private bool opponentReady;

    /// <summary>
    /// Starts at the enum's zero value, which matches the ranger button disabled at the end of
    /// Awake.
    /// </summary>
    private RangerType myRanger;
    private RangerType opponentRanger;

    private void Awake()
    {
        btManager = FindObjectOfType<BluetoothManager>();

        Transform canvas = GameObject.Find("Canvas").transform;

        // Device Panel
        devicePanelTransform = canvas.Find("DevicePanel");

        // Start Buttons
        canvas.Find("ServerButton").GetComponent<Button>().onClick.AddListener(StartDiscoverable);
        canvas.Find("ClientButton").GetComponent<Button>().onClick.AddListener(ScanBluetoothDevices);

        // Ranger Panel
        Transform rangerPanel = canvas.Find("RangerPanel");
        rangerButtons = new Button[rangerPanel.childCount];
        int i = 0;
        foreach (Transform child in rangerPanel)
        {
            // Copy of the loop counter, so each click handler keeps its own button index rather
            // than the final value of i.
            int idx = i;
            Button button = child.GetComponent<Button>();
            button.onClick.AddListener(() =>
            {
                // Re-enables the previously chosen ranger's button, then disables the new one, so
                // only the selected ranger is non-interactable. Button order in RangerPanel must
                // follow the RangerType values.
                rangerButtons[(int) myRanger].interactable = true;
                myRanger = (RangerType) idx;
                rangerButtons[idx].interactable = false;
            });
            rangerButtons[i] = button;
            ++i;
        }
        rangerButtons[(int) myRanger].interactable = false;
    }

    private void Start()
    {
        btManager.SetUUID(UUID);
    }

    private void ClearBluetoothDevices()
    {
        foreach (Transform child in devicePanelTransform)
        {
            Destroy(child.gameObject);
        }
    }

    public void ScanBluetoothDevices()
    {
        // A device that was acting as server stops advertising and drops its connection before
        // taking the client role.
        if (btManager.IsDiscoverable)
        {
            btManager.StopDiscoverable();
            btManager.StopConnection();
        }

        Debug.Log("Start scanning...");

        btManager.StopScanDevices();
        ClearBluetoothDevices();
        // Routes the manager's string callbacks to OnMessage on this object, which handles enable
        // results, discovery events and device names.
        btManager.SetCallbackName(gameObject.name, "OnMessage");
        StartCoroutine(CScanBluetoothDevices());
    }

    private IEnumerator CScanBluetoothDevices()
    {
        // When Bluetooth is off, waits until OnMessage reports "enabled" or "disabled" and clears
        // the flag, then one more frame. Scanning starts in either case.
        if (!btManager.IsEnabled)
        {
            enablingBluetooth = true;
            btManager.EnableBluetooth();

            while (enablingBluetooth)
            {
                yield return null;
            }

            yield return null;
        }

        btManager.StartScanDevices();
    }

    public void StartDiscoverable()
    {
        btManager.StopScanDevices();
        ClearBluetoothDevices();
        // If the device is already discoverable, the success branch is called directly, so
        // WaitConnection runs without asking the manager again.
        if (btManager.IsDiscoverable)
        {
            OnMessage("discoverable_success");
            return;
        }

        btManager.SetCallbackName(gameObject.name, "OnMessage");
        btManager.StartDiscoverable();
    }

    private void OnMessage(string msg)
    {
        // Any string that matches none of the status keywords is taken as a found device name and
        // gets a button.
        if (msg.Equals("enabled"))
        {
            Debug.Log("Bluetooth enabled.");
            enablingBluetooth = false;
        }
        else if (msg.Equals("disabled"))
        {
            Debug.Log("Bluetooth disabled.");
            enablingBluetooth = false;
        }
        else if (msg.Equals("discoverable_failed"))
        {
            Debug.Log("Discoverable failed.");
        }
        else if (msg.Equals("discoverable_success"))
        {
            Debug.Log("Discoverable success.");
            WaitConnection();
        }
        else if (msg.Equals("discovery_finished"))
        {
            Debug.Log("Discovery finished.");

            if (devicePanelTransform.childCount==0)
            {
                UIManager.ShowMessage("Can't find any device.\nPlease try again later.", null);
            }
        }
        else
        {
            AddDevice(msg);
        }
    }

    private void AddDevice(string deviceName)
    {
        // The index equals the button's position among the panel's children, so devices are
        // numbered in the order they were reported. StartConnectionAsClient receives this index.
        int deviceIdx = devicePanelTransform.childCount;

        GameObject obj = (GameObject) Instantiate(Resources.Load("Button"));
        Transform transform = obj.transform;
        
        transform.SetParent(devicePanelTransform, false);

        // Set Text
        transform.Find("Text").GetComponent<Text>().text = deviceName;

        // Set OnClick
        obj.GetComponent<Button>().onClick.AddListener(() => Connect(deviceIdx, deviceName));
    }

    internal override bool OnBackPressed()
    {
        DisableBluetooth();
        Application.Quit();
        return true;
    }

    // For Server
    private void WaitConnection()
    {
        isServer = true;
        isPlayer1 = true;
        // From here on, callbacks go to OnConnectionMessage, so OnMessage no longer receives
        // discovery events.
        btManager.SetCallbackName(gameObject.name, "OnConnectionMessage");
        btManager.StartConnectionAsServer();
    }

    // For Client
    private void Connect(int deviceIdx, string deviceName)
    {
        isServer = false;
        isPlayer1 = false;
        Debug.Log("Connecting to " + deviceName + "...");
        btManager.SetCallbackName(gameObject.name, "OnConnectionMessage");
        btManager.StartConnectionAsClient(deviceIdx);
    }

    private void OnConnectionMessage(string msg)
    {
        if (msg.Equals("connected"))
        {
            Debug.Log("Connection established!");

            // Only the server speaks first, sending "1"; the client receives it in the
            // single-character branch below.
            if (isServer)
            {
                // Send the player number "1":
                btManager.Send("1");
            }
        }
        else if (msg.Equals("not_connected"))
        {
            Debug.Log("Connection failed!");
            UIManager.ShowMessage("Error", "Connection failed!\nPlease try again later.", null);
        }
        else if (msg.Equals("ready"))
        {
            // Example: the server gets the client's "ready" after it has parsed the client's data,
            // so ready is already true. It echoes "ready" back and loads. The client, also ready,
            // loads on that echo without replying.
            opponentReady = true;
            if (ready)
            {
                if (isServer)
                {
                    btManager.Send("ready");
                }
                LoadVersusLevel();
            }
        }
        else if (!isServer && msg.Length == 1)
        {
            // Player number sent by server
            isPlayer1 = msg.Equals("0");

            // The server sends "1", so isPlayer1 becomes false here. The client then sends its
            // ranger data first, which starts the exchange.
            SyncRangerData();
        }
        else
        {
            // Ranger data has six '#'-separated fields. For example, "1#2#10#5#3#1" gives version
            // 1, ranger 2, chara points 10, ranger points 5, gun 3, and auto-aim on because 1 > 0.
            string[] messages = msg.Split('#');
            if (messages.Length == 6)
            {
                int value;
                if (int.TryParse(messages[0], out value) && value == VERSION)
                {
                    // Received opponent ranger data

                    try
                    {
                        // int.Parse throws on non-numeric or out-of-range fields. The catch then
                        // drops the connection and leaves ready unchanged.
                        opponentRanger = (RangerType) int.Parse(messages[1]);
                        GameManager.OpponentCharaPoint = (int) int.Parse(messages[2]);
                        GameManager.OpponentRangerPoint = (int) int.Parse(messages[3]);
                        GameManager.OpponentRangerGun = (GunType) int.Parse(messages[4]);
                        GameManager.OpponentAutoAim = int.Parse(messages[5]) > 0;
                    }
                    catch
                    {
                        btManager.StopConnection();
                        UIManager.ShowMessage("Connection Error!", null);
                        Debug.Log("Message Received: " + msg);
                        return;
                    }

                    ready = true;

                    // The server answers the client's data with its own; the client, which sent
                    // its data first, signals "ready" instead.
                    if (isServer)
                    {
                        SyncRangerData();
                    }
                    else
                    {
                        btManager.Send("ready");
                    }

                    // Covers the case where "ready" arrived before this data was parsed.
                    if (opponentReady)
                    {
                        LoadVersusLevel();
                    }
                }
                else
                {
                    btManager.StopConnection();
                    UIManager.ShowMessage("Error!", "Can't connect!\nPlease use the same game version on the other device.", null);
                    Debug.Log("Message Received: " + msg);
                }
            }
            else
            {
                btManager.StopConnection();
                UIManager.ShowMessage("Connection Error!", null);
                Debug.Log("Message Received: " + msg);
            }
        }
    }

    private void DisableBluetooth()
    {
        // Stops scanning and any connection first, and calls DisableBluetooth only when Bluetooth
        // is on.
        btManager.StopScanDevices();
        btManager.StopConnection();
        if (btManager.IsEnabled)
        {
            btManager.DisableBluetooth();
        }
    }

    private void SyncRangerData()
    {
        StartCoroutine(CSendRangerData());
    }

    private IEnumerator CSendRangerData()
    {
        // The send is put off until one frame after SyncRangerData is called.
        yield return null;
        PersonalManager personalManager = PersonalManager.Instance;
        int rangerId = (int) myRanger;
        int gunId = (int) personalManager.GetGun(myRanger);
        // The field order must match the parsing in OnConnectionMessage: version, ranger, chara
        // points, ranger points, gun, and auto-aim as 1 or 0.
        btManager.Send(VERSION + "#" + rangerId + "#" + personalManager.GetCharaPoint(myRanger) + "#" + personalManager.GetRangerPoint(myRanger) + "#" + gunId + "#" + (GameSettings.AutoAim ? 1:0));
    }

    private void LoadVersusLevel()
    {
        GameManager.SetVersusGame(isPlayer1, isServer);
        // Each device lists its own ranger first and the opponent's second; isPlayer1 and isServer
        // are passed separately through SetVersusGame.
        GameManager.SetRangers(new[]{myRanger,opponentRanger});
        StartCoroutine(CLoad("VersusLevel"));
    }

    private IEnumerator CLoad(string levelName)
    {
        // Waits for any load already in progress through LoadingGate to finish before requesting
        // this one.
        while (LoadingGate.IsLoading)
        {
            yield return null;
        }

        LoadingGate.Load(levelName);
    }
}
