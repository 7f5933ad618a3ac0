/*
 * Runs the Bluetooth setup for a two-device versus match. One device becomes discoverable and
 * waits as server, while the other scans, lists the devices it finds as buttons and connects as
 * client by list position. Bluetooth events arrive as strings at whichever method was last named
 * through SetCallbackName: OnMessage while enabling and discovering, then OnConnectionMessage once
 * a connection starts. After connecting, the server sends a one-character role, both sides swap
 * '#'-separated ranger data checked against VERSION, and each player accepts in a challenge
 * window. When both are ready the versus level loads, and each side sends "open gate|" plus its
 * device ID, which sets the static READY and deviceUniqueID on the peer.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using ObvoTo.Networking.Bluetooth;
using ObvoTo;
using System;
using ObvoTo.GoogleSDK;

public class VersusMenu : MonoBehaviour
{
	// UUID used for connecting between devices
	private const string UUID = "d505d9fd-3605-47e6-99ed-e5c7a19473ce";
	// Hard code the uuid string by splitting the uuid by 2 separated string, since C# doesn't support 128-bits number (uuid)
	private const string mostSigBits = "d505d9fd360547e6";
	private const string leastSigBits = "99ede5c7a19473ce";

    // Version definition for handshaking
    private const int VERSION = 2;
	
	private Transform devicePanelTransform;
	
	private BluetoothManager btManager;

    // Indicate this client is the player1 (the one who can create a bluetooth server for connection to the peer) or the player2
    private bool isPlayer1 = false;
	
	/// <summary>
	/// True only on the device that called StartConnectionAsServer; it decides who sends the role
	/// byte and who answers "ready".
	/// </summary>
	private bool isServer = false;

    private ORWindow challengeWindow;

    public static string deviceUniqueID;
    /// <summary>
    /// Set true when the peer's "open gate" message arrives, and reset to false each time this side
    /// starts waiting to send its own.
    /// </summary>
    public static bool FinishBattle;

    public static bool READY = false;

    void Awake()
    {
        btManager = GameObject.FindObjectOfType<BluetoothManager>();
    }

	void Start()
	{
        btManager.SetUUID(mostSigBits, leastSigBits);
	}

	/// <summary>
	/// Destroy only removes objects at the end of the frame, so DetachChildren is what drops
	/// childCount to zero at once; AddDevice numbers rows from childCount.
	/// </summary>
	void ClearBluetoothDevices()
	{
		if (devicePanelTransform != null)
		{
			foreach (Transform t in devicePanelTransform)
				Destroy(t.gameObject);
			devicePanelTransform.DetachChildren();
		}
	}
	
	/// <summary>
	/// Stop discoverable (if it is), stop connection (if it is), stop scanning (if it is), clear current bluetooth devices panel,
	/// and start scanning other bluetooth devices.
	/// </summary>
	public void ScanBluetoothDevices()
	{
		if (btManager.IsDiscoverable)
		{
			btManager.StopDiscoverable();
			btManager.StopConnection();
		}
		
		Debug.Log("Start scanning...");
		btManager.StopScanDevices();
		ClearBluetoothDevices();
		
		btManager.SetCallbackName(gameObject.name, "OnMessage");
		StartCoroutine(CScanBluetoothDevices());
	}
	
	IEnumerator CScanBluetoothDevices()
	{
		// If Bluetooth is off, enablingBluetooth holds this coroutine until OnMessage gets
		// "enabled" or "disabled". isServer2 is false, so the "enabled" reply does not go on to
		// discoverable mode.
		if (!btManager.IsEnabled)
		{
			enablingBluetooth = true;
			isServer2 = false;
			btManager.EnableBluetooth();
			while (enablingBluetooth)
				yield return null;
			yield return null;
		}
		// Clears again because rows may have been added while waiting for Bluetooth to turn on.
		ClearBluetoothDevices();
		btManager.StartScanDevices();
	}
	
	/// <summary>
	/// Stop scanning (if it is), clear current bluetooth devices panel,
	/// and start discoverable (if it not is).
	/// </summary>
	public void StartDiscoverable()
	{
		btManager.StopScanDevices();
		ClearBluetoothDevices();
		
		if (btManager.IsDiscoverable)
		{
			OnMessage("discoverable_success");
		}
		else if (btManager.IsEnabled)
		{
			btManager.SetCallbackName(gameObject.name,"OnMessage");
			btManager.StartDiscoverable();
		}
		else
		{
			// With Bluetooth off, isServer2 tells the later "enabled" callback to go on and
			// request discoverable mode.
			isServer2 = true;
			btManager.SetCallbackName(gameObject.name, "OnMessage");
			btManager.EnableBluetooth();
		}
	}
	
	void OnMessage(string msg)
	{
		if (msg.Equals("enabled"))
		{
			Debug.Log("Bluetooth enabled.");
			// Only the StartDiscoverable path goes on from here. The scan path just clears
			// enablingBluetooth so its coroutine resumes.
			if (isServer2)
			{
				if (btManager.IsDiscoverable)
				{
					OnMessage("discoverable_success");
				}
				else
				{
					btManager.SetCallbackName(gameObject.name,"OnMessage");
					btManager.StartDiscoverable();
				}
			}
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
			// The device panel is looked up by hierarchy path the first time it is needed, so the
			// friends list window must already exist under WindowLayer.
			if (devicePanelTransform == null)
			{
				Transform uiRoot = GameObject.Find("WindowLayer").transform;
				devicePanelTransform = uiRoot.Find("FriendsListWindow(Clone)").Find("Content").Find("ScrollRect").Find("Content");
			}
			if (devicePanelTransform.childCount == 0)
				UIManager.ShowMessage("Can't find any device.\nPlease try again later.", null);
		}
		else
		{
			// Any message that is not one of the known status strings is taken as the name of a
			// found device.
			AddDevice(msg);
		}
	}
	
	// Add a found bluetooth device to the panel of bluetooth devices list window
	void AddDevice(string deviceName)
	{
		if (devicePanelTransform == null)
		{
			Transform uiRoot = GameObject.Find("WindowLayer").transform;
			uiRoot = uiRoot.Find("FriendsListWindow(Clone)").transform;
			uiRoot = uiRoot.Find("Content").transform;
			devicePanelTransform = uiRoot.Find("ScrollRect").Find("Content").transform;
		}

		// The row count before adding is the new device's index. For example, the third device
		// gets index 2, the panel grows to 225 high, and the row sits at y = -150.
		int deviceIdx = devicePanelTransform.childCount;
		Debug.Log(deviceIdx);

		Vector2 devicepanelSize = devicePanelTransform.gameObject.GetComponent<RectTransform>().sizeDelta;
		devicepanelSize.y = (deviceIdx + 1) * 75;
		devicePanelTransform.gameObject.GetComponent<RectTransform>().sizeDelta = devicepanelSize;
		
		GameObject cloneUI = (GameObject)Instantiate(Resources.Load("PanelHP"));
		Transform cloneTransform = cloneUI.transform;
		cloneTransform.position = new Vector3(0,deviceIdx * -75,0);
		cloneTransform.Find("DeviceName").GetComponent<Text>().text = deviceName;
		// The lambda captures this row's index and name, so the row's position in the list is the
		// index passed to StartConnectionAsClient.
		cloneTransform.Find("Button").GetComponent<Button>().onClick.AddListener(()=>Connect(deviceIdx, deviceName));
		
		cloneTransform.SetParent(devicePanelTransform, false);
	}
	
	void WaitConnection()
	{
		isServer = true;
		isPlayer1 = true;
		// From here on, connection events go to OnConnectionMessage instead of OnMessage.
		btManager.SetCallbackName(gameObject.name, "OnConnectionMessage");
		btManager.StartConnectionAsServer();
	}
	
	void Connect(int deviceIdx, string deviceName)
	{
		isServer = false;
		isPlayer1 = false;
		UIManager.ShowMessage("Waiting for " + deviceName + "...", null);
		Debug.Log("Connecting to " + deviceName + "...");
		btManager.SetCallbackName(gameObject.name, "OnConnectionMessage");
		btManager.StartConnectionAsClient(deviceIdx);
	}

    public int NumOfChild()
    {
        // Returns 0 until the device panel has been found by a discovery or add event.
        if (devicePanelTransform == null)
        {
            return 0;
        }
        return devicePanelTransform.childCount;
    }
	
	void OnConnectionMessage(string msg)
	{
		if (msg.Equals("connected"))
		{
			Debug.Log("Connection established!");
			
			if (isServer)
			{
                // The server's "1" reaches the client's length-1 branch, which sets the client's
                // isPlayer1 to false and makes it send its ranger data first.
                btManager.Send("1");
			}
            GA.LogEvent("Bluetooth", "Success Connect", 1L);
		}
		else if (msg.Equals("not_connected"))
		{
			Debug.Log("Connection failed!");
			UIManager.ShowMessage("Error", "Connection failed!\nPlease try again later.", null);
            GA.LogEvent("Bluetooth", "Failed Connect", 1L);
		}
        else if (msg.Length > 9 && msg.Substring(0, 9).Equals("open gate"))
        {
            deviceUniqueID = msg.Substring(10);
            READY = true;
            GA.LogEvent("Bluetooth", "Begin Battle", 1L);
        }
        else if (msg.Equals("ready"))
        {
            opponentReady = true;
            // Both flags are needed: the server, having accepted first, answers the client's
            // "ready" with its own, and on the client that reply starts loading.
            if (ready)
            {
                if (isServer)
                {
                    btManager.Send("ready");
                }
                LoadVersusLevel();
                StartCoroutine(CBukaGerbang());
            }
        }
        else if (!isServer && msg.Length == 1)
        {
            isPlayer1 = msg.Equals("0");
            SyncRangerData();
        }
        else
        {
            // Everything else must be the seven-field ranger record: version, ranger, level, chara
            // point, ranger point, gun and auto-aim. A message like "Scared" splits into one field
            // and ends up in the connection-error branch.
            string[] parameter = msg.Split('#');
            if (parameter.Length == 7)
            {
                int version;
                if (int.TryParse(parameter[0], out version) && version == VERSION)
                {
                    try
                    {
                        // A field that is not an integer throws here, and the catch stops the
                        // connection.
                        opponentRanger = (RangerType)int.Parse(parameter[1]);
                        GameManager.OpponentCharaLevel = int.Parse(parameter[2]);
                        GameManager.OpponentCharaPoint = int.Parse(parameter[3]);
                        GameManager.OpponentRangerPoint = int.Parse(parameter[4]);
                        GameManager.OpponentRangerGun = (GunType)int.Parse(parameter[5]);
                        GameManager.OpponentAutoAim = int.Parse(parameter[6]) > 0;

                        GameObject tempWindow = UIManager.CreateUI("Window/ChallengeWindow");

                        challengeWindow = tempWindow.GetComponent<ORWindow>();
                        challengeWindow.AddWindowClosedListener(UIManager.CloseWindow);

                        challengeWindow.transform.FindChild("Content/MessageText").GetComponent<Text>().text =
                            "Do you want to fight against "+opponentRanger+" Lv. "+GameManager.OpponentCharaLevel;
                        challengeWindow.transform.FindChild("Content/YesButton").GetComponent<Button>().onClick.
                            AddListener(YesClicked);
                        challengeWindow.transform.FindChild("Content/CancelButton").GetComponent<Button>().onClick.
                            AddListener(CancelClicked);

                        UIManager.RegisterWindow(challengeWindow);
                        UIManager.HideWindow();
                        UIManager.HidePopup();
                        // Other windows and popups are hidden first so the challenge window is the
                        // only one shown.
                        UIManager.ShowWindow(challengeWindow);
                    }
                    catch
                    {
                        btManager.StopConnection();
                        UIManager.ShowMessage("Connection Error!", null);
                        Debug.Log("Message Received: "+msg);
                    }
                }
                else
                {
                    btManager.StopConnection();
                    UIManager.ShowMessage("Error!", "Can't connect!\nPlease use the same game version on the other device.", null);
                    Debug.Log("Message Received: "+msg);
                }
            }
            else
            {
                btManager.StopConnection();
                UIManager.ShowMessage("Connection Error!", null);
                Debug.Log("Message Received: "+msg);
            }
        }
	}

    void CancelClicked()
    {
        // The peer reads "Scared" as a malformed record, so it stops its side of the connection
        // too.
        btManager.Send("Scared");
        btManager.StopConnection();
    }

    void YesClicked()
    {
        // The server sends its own data only after accepting, so the client sees its challenge
        // window second. The client's acceptance instead sends "ready" to the server.
        ready = true;
        if (isServer)
        {
            SyncRangerData();
            UIManager.ShowMessage("Waiting for your friends", null);
        }
        else
        {
            btManager.Send("ready");
            UIManager.ShowMessage("Setting Up", null); 
        }
    }

    void DisableBluetooth()
    {
        btManager.StopScanDevices();
        btManager.StopConnection();

        if (btManager.IsEnabled)
        {
            btManager.DisableBluetooth();
        }
    }

    RangerType myRanger;
    /// <summary>
    /// Write-only. It must be set before the ranger data is sent or the level loads, because both
    /// read myRanger.
    /// </summary>
    public RangerType MyRanger
    {
        set
        {
            myRanger = value;
        }
    }

    bool enablingBluetooth;
    bool isServer2;

    bool ready;
    bool opponentReady;

    RangerType opponentRanger;

    void SyncRangerData()
    {
        StartCoroutine(CSendRangerData());
    }

    NMainMenu mainMenu;

    /// <summary>
    /// Waits one frame, then sends the record that OnConnectionMessage parses. For example, VERSION
    /// 2, ranger id 3 and level 10 start the string "2#3#10#".
    /// </summary>
    IEnumerator CSendRangerData()
    {
        yield return null;
        PersonalManager manager = PersonalManager.Instance;
        int rangerId = (int)myRanger;
        int gunId = (int)manager.GetGun(myRanger);
       btManager.Send(VERSION + "#" + rangerId + "#" + manager.GetLevel((RangerType)rangerId) + "#" +
           manager.GetCharaPoint(myRanger) + "#" + manager.GetRangerPoint(myRanger) + "#" + gunId + "#" +
           (GameSettings.AutoAim ? 1 : 0));
    }

    public void setMainMenu(NMainMenu mainMenu)
    {
        this.mainMenu = mainMenu;
    }

    /// <summary>
    /// Rangers are passed as this player's first and the opponent's second, with the role flags set
    /// through SetVersusGame.
    /// </summary>
    public void LoadVersusLevel()
    {
        GameManager.SetVersusGame(isPlayer1, isServer);
        GameManager.SetRangers(new RangerType[] { myRanger, opponentRanger });

        UIManager.HidePopup();
        UIManager.HideWindow();

        GA.LogEvent("Bluetooth", "TotBattle", PersonalManager.Instance.TotBattleBluetooth);

        StartCoroutine(CBukaGerbang());
        StartCoroutine(CLoad("VersusLevel"));
    }

    /// <summary>
    /// mainMenu must have been set through setMainMenu beforehand. The battle counter is
    /// incremented only once any running load has finished, just before the level loads.
    /// </summary>
    IEnumerator CLoad(string levelName)
    {
        yield return StartCoroutine(mainMenu.CStartLevel(myRanger));
        while (LoadingGate.IsLoading)     
            yield return null;
        PersonalManager.Instance.TotBattleBluetooth++;
        LoadingGate.Load(levelName);
    }

    /// <summary>
    /// Sends its device ID to the peer only after LoadingGate.waitGate clears, so the peer's READY
    /// shows that this side has passed its loading gate.
    /// </summary>
    IEnumerator CBukaGerbang()
    {
        READY = false;
        yield return null;
        while (LoadingGate.waitGate)
            yield return null;
        btManager.Send("open gate|" + SystemInfo.deviceUniqueIdentifier);
    }
}
