/*
 * Runs the main menu: the stage view, the level list, the navigation buttons and the settings,
 * gift, exit and Bluetooth windows. Awake looks up the child panels and wires the buttons. Start
 * fills the stage view from PersonalManager and picks an entry path. On a return from a level,
 * static progress values saved before play are compared with the current ones to choose between
 * reopening the level list, replaying the stage entrance or showing the thank-you popup. Panel
 * changes run as coroutines that turn off the component and its GraphicRaycaster until the
 * animations end. Level buttons store the choice in the static stage and level, and the Go
 * handlers build a scene name and load it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using ObvoTo.UI;
using ObvoTo.GoogleSDK;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

public class NMainMenu : ORMenu
{
    private const StageType finalStage = StageType.DeepSea;
    private TitlePanel titlePanel;
    private StageView stageView;
    private NavigationPanel navPanel;
    private LevelSelection levelPanel;
    private HorizontalAnimator bottomLeftAnimator;
    private HorizontalAnimator settingsAnimator;
    private HorizontalAnimator backAnimator;
    private Button backButton;
    private UnityAction backHandler;
    private RangerBaseRoom rangerBase;
    private GraphicRaycaster gRaycaster;

    private PersonalManager personalManager;
    /// <summary>
    /// Set from outside before this scene loads again; Start reads it once and clears it, so only
    /// the next menu load returns straight to the level list.
    /// </summary>
    internal static bool BackToLevel { private get; set; }
    /// <summary>
    /// The value -3 marks "not yet recorded". Start and ToLevelSelection test for it to know the
    /// unlock values must be read fresh, and static storage keeps them across scene loads so
    /// progress before and after a level can be compared.
    /// </summary>
    private static int lastUnlockedLevel = -3;
    private static int lastUnlockedBoss = -3;
    private static StageType stage;
    /// <summary>
    /// A value of 0 or more is a level index; -1 is the normal boss and -2 the hard boss, as set by
    /// OnBossLevelClicked and read by OnBossGo.
    /// </summary>
    private static int level;
    private static StageType lastUnlockedStage;
    /// <summary>
    /// Records whether the DeepSea normal boss was already beaten, so the thank-you popup shows
    /// only the first time it becomes beaten.
    /// </summary>
    private static bool lastBossCompleted = false;

    private ORWindow settingsWindow;
	private ORWindow dailyGiftWindow;
	private GameObject giftWindowObject;
	private ORWindow bluetoothWindow;
	private VersusMenu versusMenu;
	private ORWindow friendListWindow;
    private ORWindow thankYouWindow;
    private ORWindow exitWindow;

    #region Unity Callback
    private void Awake()
    {
        Transform tMain = transform;
        titlePanel = tMain.Find("TitlePanel").GetComponent<TitlePanel>();
        // Config stage panel's elements.
        stageView = tMain.Find("StageSelection/StageView").GetComponent<StageView>();
        navPanel = tMain.Find("StageSelection/NavigationPanel").GetComponent<NavigationPanel>();

        // Config level panel's elements.
        levelPanel = tMain.Find("LevelSelection/Content").GetComponent<LevelSelection>();

        // Config bottom left panel's elements.
        Transform bottomLeftPanel = tMain.Find("BottomLeftPanel");
        bottomLeftAnimator = bottomLeftPanel.GetComponent<HorizontalAnimator>();
        Transform settings = bottomLeftPanel.Find("Settings");
        settingsAnimator = settings.GetComponent<HorizontalAnimator>();
        backAnimator = bottomLeftPanel.Find("BackButton").GetComponent<HorizontalAnimator>();
        backButton = backAnimator.GetComponent<Button>();
        // The lambda reads backHandler when the button is clicked, so whatever handler is assigned
        // later is the one that runs.
        backButton.onClick.AddListener(() => backHandler()); ;

        // Needs an object tagged SpecialLevel in the scene with a RangerBaseRoom; CStartLevel
        // plays its animation before any level loads.
        rangerBase = GameObject.FindWithTag("SpecialLevel").GetComponent<RangerBaseRoom>();

        // Config navigation panel's elements.
        Transform buttonPanel = navPanel.transform.Find("ButtonPanel");
        buttonPanel.Find("SquadButton").GetComponent<Button>().onClick.AddListener(() => LoadingGate.Load("SquadRoom"));
        buttonPanel.Find("ShopButton").GetComponent<Button>().onClick.AddListener(() => LoadingGate.Load("ShopMenu"));
        buttonPanel.Find("AchievementButton").GetComponent<Button>().onClick.AddListener(() => LoadingGate.Load("AchievementMenu"));
        buttonPanel.Find("AlmanacButton").GetComponent<Button>().onClick.AddListener(() => LoadingGate.Load("AlmanacMenu"));
        buttonPanel.Find("GiftButton").GetComponent<Button>().onClick.AddListener(() => ShowDailyGift());

        // Config setting panel's elements.
        settings.Find("SettingsButton").GetComponent<Button>().onClick.AddListener(ShowSettings);
        settings.Find("CloseButton").GetComponent<Button>().onClick.AddListener(TryExit);

        versusMenu = GameObject.Find("Menu").GetComponent<VersusMenu>();

        // The gift window object is made here, but its handler is wired and the window registered
        // only on first show in ShowDailyGift.
        giftWindowObject = UIManager.CreateUI("Window/DailyGiftWindow");
    }

    /// <summary>
    /// Makes the settings window on first use, registers it with UIManager and reuses it on later
    /// calls.
    /// </summary>
    private void ShowSettings()
    {
        if (settingsWindow == null)
        {
            GameObject settingsWindowObj = UIManager.CreateUI("Window/SettingsWindow");
            settingsWindow = settingsWindowObj.GetComponent<ORWindow>();
            settingsWindow.AddWindowClosedListener(UIManager.CloseWindow);
            UIManager.RegisterWindow(settingsWindow);
        }

        UIManager.ShowWindow(settingsWindow);
    }	

    /// <summary>
    /// Wires CheckGiftState as the claim handler, so the gift button overlay refreshes after each
    /// claim.
    /// </summary>
    private void ShowDailyGift() {
		if (dailyGiftWindow == null) {

			DailyGiftWindow tempDailyGiftWindow = giftWindowObject.GetComponent<DailyGiftWindow>();
			tempDailyGiftWindow.SetOnGiftClaimedHandler(CheckGiftState);

			dailyGiftWindow = tempDailyGiftWindow;
			dailyGiftWindow.AddWindowClosedListener(UIManager.CloseWindow);
			UIManager.RegisterWindow(dailyGiftWindow);
		}

		UIManager.ShowWindow(dailyGiftWindow);
	}

    /// <summary>
    /// Turns the gift button overlay on when any gift needs attention and off otherwise; it is
    /// rechecked after claims and when the menu becomes ready.
    /// </summary>
    private void CheckGiftState()
    {
        PersonalManager pm = PersonalManager.Instance;
        int dailyDay = pm.DailyDay;
        bool showOverlay = false;
        int[] states = pm.GetNormalGiftStates();
        for (int i = 0; i < states.Length; i++)
        {
            // A normal gift counts only if it is in the Notified state and sits at today's index;
            // for example, with DailyDay 2 only states[2] is checked.
            if (states[i] == (int)GiftState.Notified && i == dailyDay)
            {
                showOverlay = true;
                break;
            }
        }
        if (!showOverlay)
        {
            // Special gifts are checked only if no normal gift matched, and any Claimable entry is
            // enough.
            states = pm.GetSpecialGiftStates();
            for (int i = 0; i < states.Length; i++)
            {
                if (states[i] == (int)GiftState.Claimable)
                {
                    showOverlay = true;
                    break;
                }
            }
        }

        if (pm.countEnemy() > 0)
        {
            int[] states2 = pm.ClaimedBluetooth;
            // Loops over countEnemy() entries, so ClaimedBluetooth must hold at least that many
            // values.
            for (int i = 0; i < pm.countEnemy(); i++)
            {
                if (states2[i] == (int)GiftState.Claimable)
                {
                    // Claimable Bluetooth rewards are moved to Notified in the returned array, so
                    // the check below treats both states as needing the overlay.
                    states2[i] = (int)GiftState.Notified;
                }
                
                if (states2[i] == (int)GiftState.Notified)
                {
                    showOverlay = true;
                }
            }
        }
        
        if (showOverlay)
        {
            ShowNavigationButtonOverlay("GiftButton");
        }
        else
        {
            ShowNavigationButtonOverlay("GiftButton", false);
        }
    }

    /// <summary>
    /// Returns true when the back press was handled here. It returns false, leaving it to other
    /// handlers, when the main screen has a UI window open.
    /// </summary>
    internal override bool OnBackPressed()
    {
        // The level list gets the back press first, so it can close its own inner state before the
        // screen changes.
        if (levelPanel.gameObject.activeSelf && levelPanel.OnBackPressed())
            return true;

        // The back button is only shown on the level list, so this case means returning to stage
        // selection.
        if (backButton.gameObject.activeSelf)
        {
            if (backHandler != null)
                backHandler();
        }
        else
        {
            bool someUIVisible = UIManager.AnyVisibleWindow;
            if (someUIVisible)
                return false;
            TryExit();
        }
        return true;
    }

    private void ExitGame()
    {
        Application.Quit();
    }

    private void Start()
    {
        personalManager = PersonalManager.Instance;
        SoundManager.PlayBGM("OtherMenu", true);

        // Runs only on the first menu load, recording the stage and boss progress that later
        // returns are compared against.
        if (lastUnlockedLevel == -3)
        {
            lastUnlockedStage = personalManager.GetLastUnlockedStage();
            lastBossCompleted = (personalManager.GetBossStates(StageType.DeepSea)[(int)BossType.Normal] >= 0);
        }

        // Shows stage view and passes stage's info to it.
        StageType lus = personalManager.GetLastUnlockedStage();
        int lusLength = (int)lus;
        // One entry for each stage up to the last unlocked one; if lus has value 2, stages 0, 1
        // and 2 are passed.
        StageInfo[] stageInfos = new StageInfo[lusLength + 1];
        for (int i = 0; i <= lusLength; i++)
            stageInfos[i] = personalManager.GetStageInfo((StageType)i);
        // The first StageInfo is built here, with 100 as its last value when the tutorial is
        // finished and 0 otherwise.
        stageView.Init(new StageInfo(0, 0, 0, 0, 0, GameSettings.TutorialFinished ? 100 : 0), stageInfos);

        // Set handler for level panel.
        levelPanel.SetOnLevelClickedHandler(OnLevelClicked);
        levelPanel.SetOnBossLevelClickedHandler(OnBossLevelClicked);
        levelPanel.SetOnLevelGoHandler(OnLevelGo);
        levelPanel.SetOnBossGoHandler(OnBossGo);

        gRaycaster = GetComponent<GraphicRaycaster>();

        // Returning from a level: checks what changed, in order, and shows only the first change
        // found.
        if (BackToLevel)
        {
            BackToLevel = false;
            int ll = personalManager.GetLastUnlockedLevel(stage);

            // A new level unlocked in the stage; the level list opens with ll, the new level's
            // index, as its highlight value.
            if (lastUnlockedLevel < ll)
            {
                lastUnlockedLevel = ll;
            }
            else
            {
                ll = personalManager.GetLastUnlockedBoss(stage);
                // If the stored boss value is greater than the current one, it is lowered to match
                // and the current value is passed on as ll.
                if (lastUnlockedBoss > ll)
                {
                    lastUnlockedBoss = ll;
                }
                else
                {
                    // No level or boss change, so the level list opens with 0 unless a stage-wide
                    // change is found below.
                    ll = 0;
                    if (lastUnlockedStage < lus)
                    {
                        lastUnlockedStage = lus;
                        // A new stage unlocked: the menu returns to the stage view and plays its
                        // entrance with delay index 1 + stage, skipping the level list.
                        StartCoroutine(CWaitMainMenu(1 + (int)lastUnlockedStage));
                        return;
                    }
                    else if (!lastBossCompleted && personalManager.GetBossStates(StageType.DeepSea)[(int)BossType.Normal] >= 0)
                    {
                        // The DeepSea normal boss was beaten for the first time; delay index 4
                        // makes CWaitMainMenu open the thank-you popup after the entrance.
                        lastBossCompleted = true;
                        StartCoroutine(CWaitMainMenu(4));
                        return;
                    }
                }
            }
            // Reached when no early return happened; reopens the level list of the stage that was
            // last played.
            levelPanel.UpdatePanel(stage, ll);
            StartCoroutine(CStartLevelSelection(ll));
        }
        else
        {
            StartCoroutine(CWaitMainMenu());
        }
    }

    /// <summary>
    /// Blocks input while the stage view plays its entrance. Any delayIdx of 4, including one
    /// computed as 1 + stage, shows the thank-you popup once the animation ends.
    /// </summary>
    private IEnumerator CWaitMainMenu(int delayIdx = -1)
    {
        gRaycaster.enabled = false;
        yield return null;

        stageView.StartEnter(delayIdx);
        // Waits for the animation to start before waiting for it to end; without this first loop
        // the second could see Animating still false and finish at once.
        while (!stageView.Animating)
            yield return null;
        while (stageView.Animating)
            yield return null;

        if (delayIdx == 4)
        {
            OnFinishedAllLevels();
        }

        gRaycaster.enabled = true;

        OnMainMenuReady();
    }

    /// <summary>
    /// Only acts while the component is enabled; transition coroutines turn it off, so clicks
    /// during an animation do nothing.
    /// </summary>
    public void ToLevelSelection(int stageId)
    {
        if (GameManager.TrainingGround)
            GameManager.TrainingGround = false;
        if (GameManager.BattleLab)
            GameManager.BattleLab = false;

        if (enabled)
        {
            StageType selectedStageType = (StageType)stageId;
            // Unlock values are read again only when the stage changes or are still unrecorded, so
            // returning to the same stage keeps the stored values that Start compares against.
            if (selectedStageType != stage || lastUnlockedLevel == -3)
            {
                stage = selectedStageType;
                lastUnlockedLevel = personalManager.GetLastUnlockedLevel(selectedStageType);
				lastUnlockedBoss = personalManager.GetLastUnlockedBoss(selectedStageType);
            }
            levelPanel.UpdatePanel(stage);
            // In the LevelSelection Content Panel, press BACK to stage selection screen.
            backHandler = LevelToStageSelection;

            StartCoroutine(CToLevelSelection());
        }
    }

    /// <summary>
    /// Turns off the menu and its raycaster before loading, so no further clicks reach it during
    /// the load.
    /// </summary>
    public void ToTutorial()
    {
        if (GameManager.TrainingGround)
            GameManager.TrainingGround = false;
        if (GameManager.BattleLab)
            GameManager.BattleLab = false;

        enabled = false;
        gRaycaster.enabled = false;

        GameManager.Tutorial = true;
        LoadingGate.Load("Tutorial");
    }

    /// <summary>
    /// Hides the stage-selection elements. It is needed when the level list was opened for training
    /// or battle lab, since those paths call levelPanel.Enter without hiding them.
    /// </summary>
    private IEnumerator CWaitStage()
    {
        enabled = false;
        gRaycaster.enabled = false;
        settingsAnimator.Exit();
        navPanel.Exit();
        stageView.Exit();
        while (stageView.Animating)
            yield return null;
        enabled = true;
        gRaycaster.enabled = true;
    }

    /// <summary>
    /// Opens the level list over the stage view without the usual transition; CStartLevel later
    /// hides the stage view with CWaitStage.
    /// </summary>
    public void ToTrainingGround()
    {
        if (GameManager.BattleLab)
            GameManager.BattleLab = false;
        GameManager.TrainingGround = true;
        levelPanel.Enter();
    }

    public void ToBattleLab()
    {
        if (GameManager.TrainingGround)
            GameManager.TrainingGround = false;
        GameManager.BattleLab = true;
        levelPanel.Enter();
    }

    /// <summary>
    /// Clears backHandler before the transition, so a second back press while it runs does nothing.
    /// </summary>
    private void LevelToStageSelection()
    {
        if (enabled)
        {
            backHandler = null;
            StartCoroutine(CLevelToStageSelection());
        }
    }

    /// <summary>
    /// Hides the stage-selection elements first, then shows the level list and back button, and
    /// turns input back on only when the level list stops animating.
    /// </summary>
    private IEnumerator CToLevelSelection()
    {
        enabled = false;
        gRaycaster.enabled = false;
        settingsAnimator.Exit();
        navPanel.Exit();
        stageView.Exit();
        while (stageView.Animating)
            yield return null;
        titlePanel.SetTitle("Level Selection");
        backAnimator.Enter();
        levelPanel.Enter();
        while (levelPanel.Animating)
            yield return null;
        gRaycaster.enabled = true;
        enabled = true;
    }

    /// <summary>
    /// Reverses CToLevelSelection: the level list leaves first, then the stage view, navigation and
    /// settings return.
    /// </summary>
    private IEnumerator CLevelToStageSelection()
    {
        enabled = false;
        gRaycaster.enabled = false;
        backAnimator.Exit();
        levelPanel.Exit();
        while (levelPanel.Animating)
            yield return null;
        settingsAnimator.Enter();
        navPanel.Enter();
        stageView.Enter();
        titlePanel.SetTitle("Stage Selection");
        while (stageView.Animating)
            yield return null;
        gRaycaster.enabled = true;
        enabled = true;
    }

    private void OnLevelClicked(int selectedLevel)
    {
        level = selectedLevel;
    }

    private void OnBossLevelClicked(bool hardMode)
    {
        // Encodes the boss choice in the shared level field: -2 for hard mode, -1 for normal.
        level = hardMode ? -2 : -1;
    }

	private void chooseServer()
	{
		versusMenu.StartDiscoverable();
		UIManager.ShowMessage("Waiting for Player 2...");
	}
	private void chooseClient()
	{
		versusMenu.ScanBluetoothDevices();
		UIManager.ShowMessage("Searching for Player 1...");
		// The friend list window is shown only once the versus menu has at least one child entry.
		StartCoroutine(CDisplayList());
	}

	/// <summary>
	/// Polls every frame until the versus menu has a child entry, then swaps the waiting popup and
	/// window for the friend list window.
	/// </summary>
	private IEnumerator CDisplayList()
	{
		while(versusMenu.NumOfChild()==0)
			yield return null;

		UIManager.HidePopup();
		UIManager.HideWindow();
		UIManager.ShowWindow(friendListWindow);
	}

    /// <summary>
    /// In battle lab this opens the Bluetooth host/join windows, made once, for the ranger chosen this time
    /// instead of loading a level.
    /// </summary>
    private void OnLevelGo(RangerType selectedRanger)
    {
        if (GameManager.BattleLab)
        {
            if (bluetoothWindow == null)
            {
                GameObject bluetoothWindowObj = UIManager.CreateUI("Window/BluetoothWindow");
                bluetoothWindow = bluetoothWindowObj.GetComponent<ORWindow>();
                bluetoothWindow.AddWindowClosedListener(UIManager.CloseWindow);
                Transform content = bluetoothWindow.transform.FindChild("Content");
                content.FindChild("ServerButton").GetComponent<Button>().onClick.AddListener(() => chooseServer());
                content.FindChild("ClientButton").GetComponent<Button>().onClick.AddListener(() => chooseClient());
                UIManager.RegisterWindow(bluetoothWindow);
            }
            // The ranger is stored on the versus menu each time, even when the windows already
            // exist.
            versusMenu.MyRanger = selectedRanger;

            if (friendListWindow == null)
            {
                GameObject friendListWindowObj = UIManager.CreateUI("Window/FriendsListWindow");
                friendListWindow = friendListWindowObj.GetComponent<ORWindow>();
                friendListWindow.AddWindowClosedListener(UIManager.CloseWindow);
                UIManager.RegisterWindow(friendListWindow);
            }

            UIManager.HideWindow();
            UIManager.ShowWindow(bluetoothWindow);
            // Gives the versus menu a reference back to this menu.
            versusMenu.setMainMenu(this);
			GA.LogEvent ("Bluetooth", "Mau coba");
            return;
        }
        // Outside battle lab, the stage and level stored by the click handlers pick the level to
        // load.
        StartCoroutine(CStartNormal(stage, level, selectedRanger));
    }

    private void OnBossGo(RangerType selectedRanger)
    {
        // Level -2 is the hard boss; any other value, normally -1, starts the normal boss.
        bool hardMode = level == -2;
        StartCoroutine(CStartNormalBoss(stage, hardMode, selectedRanger));
    }

    /// <summary>
    /// Hides the bottom-left panel and level list, then waits for the ranger base animation of the
    /// chosen ranger; the callers load the scene only after this finishes.
    /// </summary>
    public IEnumerator CStartLevel(RangerType selectedRanger)
    {
        enabled = false;
        gRaycaster.enabled = false;
        bottomLeftAnimator.Exit();
        levelPanel.Exit();

        // Training and battle lab still show the stage-selection elements, so those are hidden as
        // well.
        if (GameManager.TrainingGround || GameManager.BattleLab)
            yield return StartCoroutine(CWaitStage());
        else
        {
            while (levelPanel.Animating)
                yield return null;
        }

        rangerBase.StartWith(selectedRanger);
        while (rangerBase.Animating)
            yield return null;
    }

    private IEnumerator CStartNormal(StageType selectedStage, int selectedLevel, RangerType selectedRanger)
    {
        yield return StartCoroutine(CStartLevel(selectedRanger));
        GameManager.SetRangers(new[] { selectedRanger });

        if (GameManager.TrainingGround)
        {
            // Range with int bounds leaves out the upper bound, so this picks 0 to 3: 0 loads
            // "TrainingGround" and 2 loads "TrainingGround2".
            int trainingStage = UnityEngine.Random.Range(0, 4);
            string sceneName = "TrainingGround";
            if (trainingStage != 0)
                sceneName += string.Empty + trainingStage;
            LoadingGate.Load(sceneName);
        }
        else
        {
            GameManager.SetNormalGame(selectedStage, selectedLevel);
            // The scene name is the stage's enum name, then "Level", then the one-based level
            // number; for level index 2 it ends in "Level3".
            LoadingGate.Load(string.Concat(selectedStage, "Level", selectedLevel + 1), levelPanel.LevelTitle, levelPanel.LevelMission);
        }
    }

    private IEnumerator CStartNormalBoss(StageType selectedStage, bool hardMode, RangerType selectedRanger)
    {
        yield return StartCoroutine(CStartLevel(selectedRanger));
        GameManager.SetBossGame(selectedStage, hardMode);
        GameManager.SetRangers(new[] { selectedRanger });
        // The boss scene name is "LevelBoss" plus the stage name, with "2" added in hard mode.
        LoadingGate.Load(string.Concat("LevelBoss", selectedStage, hardMode ? "2" : string.Empty), levelPanel.LevelTitle, levelPanel.LevelMission);
    }

    /// <summary>
    /// Goes straight to the level list with no exit animation for the stage view, used when
    /// returning from a level; newLevel is passed to the level list together with the stored level.
    /// </summary>
    private IEnumerator CStartLevelSelection(int newLevel)
    {
        enabled = false;
        gRaycaster.enabled = false;

        // Waits three frames with input off before the panels are switched.
        yield return null;
        yield return null;
        yield return null;

        stageView.ExitNoAnim();
        navPanel.ExitNoAnim();
        settingsAnimator.ExitNoAnim();
        titlePanel.SetTitle("Level Selection");
        backAnimator.Enter();
        levelPanel.Enter(level, newLevel);
        while (levelPanel.Animating)
            yield return null;

        gRaycaster.enabled = true;
        enabled = true;

        // The back handler is set 0.1 seconds after input turns back on, not at the same time.
        yield return new WaitForSeconds(0.1f);

        // In the LevelSelection Content Panel, press BACK to stage selection screen.
        backHandler = LevelToStageSelection;

        OnMainMenuReady();
    }
    #endregion
	
    #region PopUp
    public void OnLockedButtonClicked()
    {
        PersonalManager pm = PersonalManager.Instance;
        StageType ls = pm.GetLastUnlockedStage();
        // When the last unlocked stage is Canyon, pressing a locked stage shows the thank-you
        // popup instead of the locked message.
        if (ls == StageType.Canyon)
        {
            OnFinishedAllLevels();
        }
        else
        {
            UIManager.ShowMessage("Stage Locked!", "Complete Stage: " + UIManager.GetStageName(ls) + " first before continuing to the next stage.");
        }
    }

    /// <summary>
    /// The popup is built once; its two buttons open a web page and the app rating, and it is
    /// registered as a popup window, not a normal window.
    /// </summary>
    private void OnFinishedAllLevels()
    {
        if (thankYouWindow == null)
        {
            GameObject twWindowObj = UIManager.CreateUI("Window/ThankYouWindow");
            thankYouWindow = twWindowObj.GetComponent<ORWindow>();
            Transform content = twWindowObj.transform.Find("Content");
            content.Find("SayHiButton").GetComponent<Button>().onClick.AddListener(() => Application.OpenURL("http://social.example/studio"));
            content.Find("RateUsButton").GetComponent<Button>().onClick.AddListener(() => SocialManager.RateApp());
            UIManager.RegisterPopupWindow(thankYouWindow);
        }

        UIManager.ShowPopupWindow(thankYouWindow);
    }
    #endregion

    private void OnMainMenuReady()
    {
        StartCoroutine(CCheckNewNotification());
    }

    /// <summary>
    /// Runs each time the menu becomes ready: it refreshes the button overlays, may show a one-time
    /// level-up message and then may open the battle reward.
    /// </summary>
    private IEnumerator CCheckNewNotification()
    {
        PersonalManager pm = PersonalManager.Instance;
        // Status points are checked only for the Tako ranger.
        RangerType rt = RangerType.Tako;
        bool anyStatusPoint = pm.GetStatusPoint(rt) > 0;
        if (anyStatusPoint)
        {
            ShowNavigationButtonOverlay("SquadButton");
        }
        if (GameSettings.NewAlmanac)
        {
            ShowNavigationButtonOverlay("AlmanacButton");
        }
        
        CheckGiftState();

        // GameSettings.ShowNewSP makes the level-up message appear only once, even if status
        // points stay unspent.
        if (anyStatusPoint && !GameSettings.ShowNewSP)
        {
            GameSettings.ShowNewSP = true;
            UIManager.ShowMessage("Power Up!", "You have just leveled up! You got " + pm.GetBonusStatusPoint(pm.GetLevel(rt))
                + " SP.\nUse it in the Squad Room to strengthen your character.");
            // Waits until the message is closed, so the battle reward below does not open on top
            // of it.
            while (UIManager.AnyVisibleWindow)
                yield return null;
        }

        if (VersusMenu.FinishBattle)
        {
            VersusMenu.FinishBattle = false;
            // ShowDailyGift runs first so dailyGiftWindow is created before it is used on the next
            // line.
            ShowDailyGift();
            dailyGiftWindow.GetComponent<DailyGiftWindow>().ShowBattleRewardWindow();
        }
    }

    /// <summary>
    /// The path requires each navigation button to have a child named Overlay; passing false hides
    /// it.
    /// </summary>
    private void ShowNavigationButtonOverlay(string buttonName, bool show = true)
    {
        transform.Find("StageSelection/NavigationPanel/ButtonPanel/" + buttonName + "/Overlay").gameObject.SetActive(show);
    }

    /// <summary>
    /// Creates the exit window once: Yes quits the application and Cancel closes the window.
    /// </summary>
    private void TryExit()
    {
        if (exitWindow == null)
        {
            GameObject exitWindowObj = UIManager.CreateUI("Window/ExitWindow");
            exitWindow = exitWindowObj.GetComponent<ORWindow>();
            exitWindow.AddWindowClosedListener(UIManager.CloseWindow);
            UIManager.RegisterWindow(exitWindow);
            Transform content = exitWindowObj.transform;
            content.Find("Content/YesButton").GetComponent<Button>().onClick.AddListener(ExitGame);
            content.Find("Content/CancelButton").GetComponent<Button>().onClick.AddListener(exitWindow.Close);
        }
        UIManager.ShowWindow(exitWindow);
    }
}
