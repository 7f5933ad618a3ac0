/*
 * Scene-persistent UI hub whose state lives in static fields, so any code can open windows and
 * popups through static calls. Each scene load looks up the tagged menu, window layer and popup
 * layer, hides both layers and forgets the active window and popup; a layer missing from a scene
 * is instantiated from its prefab when first needed. Showing a window or popup activates its layer
 * and makes it the single tracked active one. Escape closes the message box first, otherwise
 * offers the back press to the menu before closing the popup or window. It also offers a shared
 * message box with a per-message close callback, lazily created shared panels, resource loaders,
 * text formatters, display names and Android immersive mode.
 */
using ObvoTo.GoogleSDK;
using ObvoTo.UI;
using UnityEngine;
using UnityEngine.Events;

sealed class UIManager : MonoBehaviour {
    const string TAG_MENU = "Menu";
    const string TAG_WINDOW = "WindowLayer";
    const string TAG_POPUP = "Popup";
    static GameObject eventSystem;
    static GameObject windowLayer;
    static Transform windowLayerTransform;
    static GameObject popupLayer;
    static Transform popupLayerTransform;
    /// <summary>
    /// Only the last shown window and popup are tracked; each Show call overwrites them.
    /// </summary>
    static ORWindow activeWindow;
    static ORWindow activePopup;
    /// <summary>
    /// Single shared message box, created on first use.
    /// </summary>
    static ORMessageWindow messageWindow;
    static ChatManager chatManager;
    static CrystalCoinPanel crystalCoinPanel;
    ORMenu menu;
    /// <summary>
    /// Close callback attached for the message currently shown, kept so it can be detached if
    /// another message replaces it before it closes.
    /// </summary>
    static UnityAction lastOnMessageClosed;
    static readonly string[] itemTextureNames = {"strawberry", "carrot", "banana", "melon", "peach", "candy", "stick_icecream", "lollipop"};
    static readonly string[] boxTextureNames = {"mystery_box", "silver_mystery_box", "golden_mystery_box"};

    /**************************************
     * Properties
     **************************************/
    public static bool AnyVisibleWindow {
        // True while a popup or a window is tracked as shown.
        get { return activePopup != null || activeWindow != null; }
    }

    /**************************************
     * MonoBehaviour Methods
     **************************************/
    void Awake() {
        // Keeps this object across scenes; the static references it fills survive too and are
        // refreshed on every scene load.
        DontDestroyOnLoad(gameObject);
        // The store screens find it with FindObjectOfType, so it lives on this persistent object.
        gameObject.AddComponent<IAPProvider>();

        eventSystem = transform.Find("EventSystem").gameObject;
        // Runs the scene-load handler directly so the starting scene's menu and layers are found,
        // then applies immersive mode as on a resume.
        OnLevelWasLoaded(Application.loadedLevel);
        OnApplicationPause(false);
    }

    /// <summary>
    /// Clears the static layer and window references so they do not point at destroyed objects.
    /// </summary>
    void OnDestroy() {
        windowLayer = null;
        windowLayerTransform = null;
        popupLayer = null;
        popupLayerTransform = null;
        activeWindow = null;
        activePopup = null;
    }

    /// <summary>
    /// Called after each scene load; a missing tag leaves the matching reference null, to be
    /// created later by the Register or Get methods.
    /// </summary>
    void OnLevelWasLoaded(int lv) {
        var menuObj = GameObject.FindGameObjectWithTag(TAG_MENU);
        if (menuObj == null) {
            menu = null;
        }
        else {
            menu = menuObj.GetComponent<ORMenu>();
        }

        windowLayer = GameObject.FindGameObjectWithTag(TAG_WINDOW); // WindowLayer Canvas
        if (windowLayer != null) {
            windowLayerTransform = windowLayer.transform;
            // Layers start hidden until a Show call activates them.
            windowLayer.SetActive(false);
        } else {
            windowLayerTransform = null;
        }

        popupLayer = GameObject.FindGameObjectWithTag(TAG_POPUP);
        if (popupLayer != null) // PopupLayer Canvas
        {
            popupLayerTransform = popupLayer.transform;
            popupLayer.SetActive(false);
        } else {
            popupLayerTransform = null;
        }

        // Window Management
        activeWindow = null;
        activePopup = null;
    }

    void Update() {
        // An open message box always closes first; otherwise the menu may consume the press, and
        // if it does not, the popup closes before the window.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (activePopup != null && activePopup == messageWindow)
                activePopup.Close();
            else if (menu == null || menu.OnBackPressed() == false) {
                if (activePopup != null) activePopup.Close();
                else if (activeWindow != null) activeWindow.Close();
            }
        }
    }

    /**************************************
     * Public Methods
     **************************************/
    public static void ShowWindow(ORWindow window) {
        // Throws when no window layer was found in the scene or created by registration.
        if (windowLayer == null)
            throw new UnassignedReferenceException("No window has been registered!");

        if (!windowLayer.activeSelf)
            windowLayer.SetActive(true);

        // A previously shown window is not hidden here; only the active reference moves to the new
        // one.
        window.SetVisible(true);
        activeWindow = window;
    }

    public static void ShowPopupWindow(ORWindow popupWindow) {
        if (popupLayer == null) throw new UnassignedReferenceException("No popup layer found!");

        if (!popupLayer.activeSelf)
            popupLayer.SetActive(true);

        popupWindow.SetVisible(true);
        activePopup = popupWindow;
    }

    /// <summary>
    /// Hides the active popup, then deactivates the popup layer and forgets the popup.
    /// </summary>
    public static void HidePopup() {
        if (activePopup != null) {
            activePopup.SetVisible(false);
        }
        ClosePopup();
    }

    public static void HideWindow() {
        if (activeWindow != null) {
            activeWindow.SetVisible(false);
        }
        CloseWindow();
    }

    /// <summary>
    /// Deactivates the whole window layer without calling SetVisible on the window itself.
    /// </summary>
    public static void CloseWindow() {
        if (windowLayer != null && windowLayer.activeSelf) {
            activeWindow = null;
            windowLayer.SetActive(false);
        }
    }

    /// <summary>
    /// Also attached as a close listener on every registered popup, so closing any popup hides the
    /// popup layer; it expects that layer to exist.
    /// </summary>
    static void ClosePopup() {
        if (popupLayer.activeSelf) {
            activePopup = null;
            popupLayer.SetActive(false);
        }
    }

    /// <summary>
    /// Creates the window layer from its prefab the first time a window is registered in a scene
    /// that lacks one, then parents the window under it.
    /// </summary>
    public static void RegisterWindow(ORWindow window) {
        if (windowLayer == null) {
            windowLayer = CreateUI("Window/WindowLayer");
            windowLayerTransform = windowLayer.transform;
            windowLayer.SetActive(false);
        }
        window.SetParent(windowLayerTransform);
    }

    public static void RegisterPopupWindow(ORWindow popupWindow) {
        if (popupLayer == null) {
            popupLayer = CreateUI("Window/PopupLayer");
            popupLayerTransform = popupLayer.transform;
            popupLayer.SetActive(false);
        }
        // Closing this popup will then deactivate the popup layer.
        popupWindow.AddWindowClosedListener(ClosePopup);
        popupWindow.SetParent(popupLayerTransform);
    }

    public static void ShowMessage(string title, string message, UnityAction OnMessageClosed = null) {
        ShowMessageWindow(title, message, OnMessageClosed);
    }

    public static void ShowMessage(string message, UnityAction OnMessageClosed = null) {
        ShowMessageWindow(null, message, OnMessageClosed);
    }

    /// <summary>
    /// Creates and registers the message box on first use, sets its title (Message when none is
    /// given) and text, swaps in the new close callback and shows it as the active popup.
    /// </summary>
    private static void ShowMessageWindow(string title, string message, UnityAction OnMessageClosed) {
        if (messageWindow == null) {
            messageWindow = CreateUI("Window/MessageWindow").GetComponent<ORMessageWindow>();
            RegisterPopupWindow(messageWindow);
        }

        messageWindow.Title = title == null ? "Message" : title;
        messageWindow.Message = message;
        // Detaches a callback left from a message that was replaced before being closed, so it
        // never fires for a later message.
        if (lastOnMessageClosed != null) {
            messageWindow.RemoveWindowClosedListener(lastOnMessageClosed);
            lastOnMessageClosed = null;
        }
        if (OnMessageClosed != null) {
            messageWindow.AddWindowClosedListener(OnMessageClosed);
            // After the first close this removes the caller's callback, so it runs only once.
            messageWindow.AddWindowClosedListener(() => {
                messageWindow.RemoveWindowClosedListener(OnMessageClosed);
                lastOnMessageClosed = null;
            });
            lastOnMessageClosed = OnMessageClosed;
        }
        ShowPopupWindow(messageWindow);
    }

    /// <summary>
    /// Switches the window layer canvas to camera-space rendering at the given distance, creating
    /// the layer first if needed.
    /// </summary>
    public static void SetCameraSpaceWindow(Camera worldCamera, float planeDistance) {
        if (windowLayer == null) {
            windowLayer = CreateUI("Window/WindowLayer");
            windowLayerTransform = windowLayer.transform;
            windowLayer.SetActive(false);
        }
        var canvas = windowLayer.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = worldCamera;
        canvas.planeDistance = planeDistance;
    }

    /// <summary>
    /// Instantiated on first request and reused afterwards.
    /// </summary>
    public static ChatManager GetChatManager() {
        if (chatManager == null) {
            var chatManagerObj = CreateUI("ChatManager");
            chatManager = chatManagerObj.GetComponent<ChatManager>();
        }
        return chatManager;
    }

    /// <summary>
    /// Created once under the window layer, so it appears and hides with that layer.
    /// </summary>
    public static CrystalCoinPanel GetCrystalCoinPanel() {
        if (crystalCoinPanel == null) {
            if (windowLayer == null) {
                windowLayer = CreateUI("Window/WindowLayer");
                windowLayerTransform = windowLayer.transform;
                windowLayer.SetActive(false);
            }
            var ccpObj = CreateUI("CrystalCoinPanel");
            ccpObj.transform.SetParent(windowLayerTransform, false);
            crystalCoinPanel = ccpObj.GetComponent<CrystalCoinPanel>();
        }
        return crystalCoinPanel;
    }

    /// <summary>
    /// Sprites and textures load from Textures/UI, UI prefabs from Prefabs/uGUI and display prefabs
    /// from Prefabs/Display, all inside Resources; Load returns null for a missing path.
    /// </summary>
    public static Sprite LoadUISprite(string path) {
        return Resources.Load<Sprite>("Textures/UI/" + path);
    }

    public static Texture LoadUITexture(string path) {
        return Resources.Load<Texture>("Textures/UI/" + path);
    }

    public static GameObject LoadUI(string prefabPath) {
        return Resources.Load<GameObject>("Prefabs/uGUI/" + prefabPath);
    }

    public static GameObject CreateUI(string prefabPath) {
        return (GameObject) Instantiate(Resources.Load("Prefabs/uGUI/" + prefabPath));
    }

    public static GameObject CreateDisplay(string prefabPath) {
        return (GameObject) Instantiate(Resources.Load("Prefabs/Display/" + prefabPath));
    }

    public static string FormatNumber(int n) {
        // N0 adds group separators and drops decimals, so 1234567 gives 1,234,567 under a culture
        // that uses commas.
        return n.ToString("N0");
    }

    /// <summary>
    /// Scores of one million or more are divided by 1000 with integer division and suffixed with K,
    /// so 2,345,678 becomes 2345 K; smaller scores print unchanged.
    /// </summary>
    public static string FormatScore(int score)
    {
      string unit = string.Empty;
      if (score >= 1000 * 1000)
      {
        score = score / 1000;
        unit = " K";
      }

      return score + unit;
    }

    /// <summary>
    /// Pads minutes and seconds to two digits: 125 gives 02:05, and 6000 gives 100:00 because
    /// minutes are not capped.
    /// </summary>
    public static string FormatTime(int seconds) {
        int min = seconds / 60;
        int sec = seconds - (min * 60);
        string m = (min > 9 ? string.Empty : "0") + min.ToString();
        string s = (sec > 9 ? string.Empty : "0") + sec.ToString();
        return m + ":" + s;
    }

    /// <summary>
    /// Activating or deactivating the EventSystem object turns all UI input on or off.
    /// </summary>
    public static void EnableInput(bool enable) {
        eventSystem.SetActive(enable);
    }

    public static string GetBoredomName(EnemyType type) {
        return AlmanacMenu.GetBoredomName(type);
    }

    public static string GetStageName(StageType stageType) {
        // Only DeepSea gets a spaced name; other stages use the enum name unchanged.
        switch (stageType) {
        case StageType.DeepSea:
            return "Deep Sea";
        }
        return stageType.ToString();
    }

    public static string GetStageBossName(StageType stageType) {
        // Relies on the boss enemy types following Zack in the same order as the StageType values.
        return GetBoredomName(EnemyType.Zack + (int)stageType);
    }

    public static string GetRangerName(RangerType type) {
        return AlmanacMenu.GetRangerName(type);
    }

    public static string GetRangerModeName(RangerType type) {
        return AlmanacMenu.GetRangerModeName(type);
    }

    /// <summary>
    /// Returns the shared static array itself, so a caller that changes its entries changes them
    /// for everyone.
    /// </summary>
    public static string[] GetItemTextureNames() {
        return itemTextureNames;
    }

    public static string[] GetBoxTextureNames() {
        return boxTextureNames;
    }

    public static string GetItemName(ItemType itemType) {
        // Item types not listed fall back to their enum name.
        switch (itemType) {
        case ItemType.LBall:
            return "HP Ball(L)";
        case ItemType.MBall:
            return "HP Ball(M)";
        case ItemType.SBall:
            return "HP Ball(S)";
        case ItemType.IceCream:
            return "Ice Cream";
        case ItemType.MysteryBox:
            return "Box";
        case ItemType.SilverMysteryBox:
            return "Silver Box";
        case ItemType.GoldenMysteryBox:
            return "Golden Box";
        default:
            return itemType.ToString();
        }
    }

    void OnApplicationPause(bool paused) {
        Debug.Log("paused: " + paused);
        // Reapplies immersive mode whenever the app resumes.
        if (paused == false) TryImmersive();
    }

    /// <summary>
    /// Android view changes must run on the activity's UI thread, so the work is posted there
    /// through runOnUiThread.
    /// </summary>
    public static void TryImmersive() {
        using(AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using(AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
            currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(Immersive));
        }
    }

    /// <summary>
    /// Combines the layout-stable, hide-navigation, fullscreen and immersive-sticky system UI flags
    /// and applies them to the decor view; a Java exception is swallowed, leaving the system bars
    /// as they were.
    /// </summary>
    static void Immersive() {
        try {
            using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using(AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
                AndroidJavaClass jclassView = new AndroidJavaClass("android.view.View");
                AndroidJavaObject window = currentActivity.Call<AndroidJavaObject>("getWindow");
                AndroidJavaObject decorView = window.Call<AndroidJavaObject>("getDecorView");
                var flagLayoutStable = jclassView.GetStatic<int>("SYSTEM_UI_FLAG_LAYOUT_STABLE");
                var flagLayoutHideNavigation = jclassView.GetStatic<int>("SYSTEM_UI_FLAG_LAYOUT_HIDE_NAVIGATION");
                var flagLayoutFullscreen = jclassView.GetStatic<int>("SYSTEM_UI_FLAG_LAYOUT_FULLSCREEN");
                var flagHideNavigation = jclassView.GetStatic<int>("SYSTEM_UI_FLAG_HIDE_NAVIGATION");
                var flagFullscreen = jclassView.GetStatic<int>("SYSTEM_UI_FLAG_FULLSCREEN");
                var flagImmersiveSticky = jclassView.GetStatic<int>("SYSTEM_UI_FLAG_IMMERSIVE_STICKY");
                var flag = flagLayoutStable | flagLayoutHideNavigation | flagLayoutFullscreen | flagHideNavigation | flagFullscreen | flagImmersiveSticky;
                decorView.Call("setSystemUiVisibility", flag);
            }
        } catch (AndroidJavaException) {
        }
    }
}
