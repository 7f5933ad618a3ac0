/*
 * Builds and drives the level-selection screen for one stage: pages of level buttons in grid
 * panels that a horizontal snap scroller moves between, with a boss button placed on the first
 * panels. UpdatePanel(StageType) loads the stage's level and boss states and, on the first call or
 * a stage change, rebuilds the panels; the Init coroutine then fills the buttons, numbers them,
 * sets their stars and lays the panels out 800 units apart. A level or boss click opens a shared
 * LevelWindow, which can hand off to a ChangeRangerWindow priced from the rent tables. Go spends
 * crystals and energy and calls the registered go handler. Negative level values stand for bosses
 * (-1 first, -2 second and hard mode), and in Training Ground or Battle Lab the grid is skipped
 * and only the level window is used.
 */
using ObvoTo.GoogleSDK;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using ObvoTo.UI;

internal class LevelSelection : MonoBehaviour
{
    /// <summary>
    /// Boss buttons are parented into panel i at this x, beside that panel's level grid.
    /// </summary>
    private const float BOSS_BUTTON_X = 580.0f;
    /// <summary>
    /// X of the first panel; each later panel sits one 800-unit page further right.
    /// </summary>
    private const float GRID_START_X = 46.0f;

    private RectTransform rectTransform;
    /// <summary>
    /// Zero-based index of the level whose window is open, within the stage; reset to -1 when the
    /// level window closes. A non-negative value indexes rentPrices and sends Go to the level
    /// handler, and a negative one sends it to the boss handler.
    /// </summary>
    private int selectedLevel = -1;

    /// <summary>
    /// Buttons indexed [panel][slot], filled in Init from each GridPanel's buttons.
    /// </summary>
    private LevelButton[][] levelButtons;
    /// <summary>
    /// Last button of the last panel; set in Init only when newLevel is positive, and animated by
    /// CFocus.
    /// </summary>
    private LevelButton lastLevelButton;
    /// <summary>
    /// Boss button created last in Init; CFocus animates it when newLevel is negative.
    /// </summary>
    private BossButton lastBossButton;

    /// <summary>
    /// Length of levelStates; together with buttonCount it decides how many panels are built.
    /// </summary>
    private int levelCount;
    [SerializeField]
    private int buttonCount;
    private GridPanel[] panels;
    /// <summary>
    /// hAnimators[i] is the animator on panels[i]; UpdatePanel(int) rebuilds both arrays together.
    /// </summary>
    private HorizontalAnimator[] hAnimators;

    /// <summary>
    /// Found on or added to the parent in the first Init and reused on later rebuilds.
    /// </summary>
    private SnapScroller scroller;

    /// <summary>
    /// Parent of this panel; activated on entry and deactivated by CExit once the exit animation
    /// ends.
    /// </summary>
    private GameObject levelSelectionObj;
    [SerializeField]
    private GridPanel gridPanelPrefab;

    /// <summary>
    /// Display number of the stage's first level, 1 + stage index * 20, so stage index 2 starts at
    /// 41.
    /// </summary>
    private int startLevel;
    private StageType selectedStage;
    private PersonalManager personalManager;
    /// <summary>
    /// Star values per level; UpdateLevelStar shows negative values as zero stars.
    /// </summary>
    private int[] levelStates;
    /// <summary>
    /// Star value per boss; values below -1 mean Init creates no button for that boss.
    /// </summary>
    private int[] bossStates;

    /// <summary>
    /// Indexed [stage][level index], each row holding five prices that go whole to
    /// ChangeRangerWindow.SetRentPrices. There are three stages of twenty rows, so the stage index
    /// must stay within 0 to 2 and the level index within 0 to 19.
    /// </summary>
    private readonly int[][][] rentPrices = new int[][][] {
        new int[][] {
            new int[] { 100, 200, 300, 400, 500 },
            new int[] { 200, 400, 600, 800, 1000 },
            new int[] { 100, 200, 300, 400, 500 },
            new int[] { 100, 200, 300, 400, 500 },
            new int[] { 100, 200, 300, 400, 500 },
            new int[] { 200, 100, 100, 200, 300 },
            new int[] { 300, 400, 300, 500, 400 },
            new int[] { 300, 300, 200, 400, 500 },
            new int[] { 300, 400, 300, 500, 500 },
            new int[] { 300, 200, 300, 300, 400 },
            new int[] { 300, 300, 400, 200, 500 },
            new int[] { 300, 300, 400, 200, 500 },
            new int[] { 100, 300, 200, 500, 400 },
            new int[] { 100, 200, 300, 400, 500 },
            new int[] { 300, 300, 400, 200, 500 },
            new int[] { 300, 300, 300, 300, 300 },
            new int[] { 300, 300, 300, 300, 300 },
            new int[] { 100, 400, 300, 400, 500 },
            new int[] { 400, 400, 300, 400, 500 },
            new int[] { 300, 200, 200, 500, 200 }
        },
        new int[][] {
            new int[] { 500, 500, 500, 500, 500 },
            new int[] { 500, 500, 400, 500, 500 },
            new int[] { 100, 200, 300, 400, 500 },
            new int[] { 500, 600, 600, 500, 500 },
            new int[] { 300, 500, 500, 300, 500 },
            new int[] { 500, 500, 400, 400, 700 },
            new int[] { 500, 500, 500, 500, 500 },
            new int[] { 500, 700, 700, 500, 700 },
            new int[] { 500, 500, 500, 500, 500 },
            new int[] { 500, 700, 700, 500, 700 },
            new int[] { 500, 500, 500, 500, 500 },
            new int[] { 500, 500, 500, 500, 500 },
            new int[] { 400, 400, 500, 700, 600 },
            new int[] { 500, 700, 500, 700, 600 },
            new int[] { 400, 500, 400, 500, 600 },
            new int[] { 500, 700, 300, 400, 800 },
            new int[] { 500, 800, 500, 500, 700 },
            new int[] { 500, 700, 500, 600, 500 },
            new int[] { 600, 800, 500, 800, 700 },
            new int[] { 500, 500, 500, 600, 700 }
        },
        new int[][] {
            new int[] { 500, 500, 500, 500, 500 },
            new int[] { 500, 500, 400, 500, 500 },
            new int[] { 100, 200, 300, 400, 500 },
            new int[] { 500, 600, 600, 500, 500 },
            new int[] { 300, 500, 500, 300, 500 },
            new int[] { 500, 500, 400, 400, 700 },
            new int[] { 500, 500, 500, 500, 500 },
            new int[] { 500, 700, 700, 500, 700 },
            new int[] { 500, 500, 500, 500, 500 },
            new int[] { 500, 700, 700, 500, 700 },
            new int[] { 500, 500, 500, 500, 500 },
            new int[] { 500, 500, 500, 500, 500 },
            new int[] { 400, 400, 500, 700, 600 },
            new int[] { 500, 700, 500, 700, 600 },
            new int[] { 400, 500, 400, 500, 600 },
            new int[] { 500, 700, 300, 400, 800 },
            new int[] { 500, 800, 500, 500, 700 },
            new int[] { 500, 700, 500, 600, 500 },
            new int[] { 600, 800, 500, 800, 700 },
            new int[] { 500, 500, 500, 600, 700 }
        }
    };

    /// <summary>
    /// Indexed [stage][boss]: row 0 is used when selectedLevel is -1 and row 1 when it is -2.
    /// </summary>
    private readonly int[][][] bossRentPrices = new int[][][] {
        new int[][] {
            new int[] { 100, 300, 1000, 500, 700 },
            new int[] { 100, 300, 1000, 500, 700 }
        },
        new int[][] {
            new int[] { 500, 300, 2000, 750, 1000 },
            new int[] { 500, 300, 2000, 750, 1000 }
        },
        new int[][] {
            new int[] { 500, 300, 2000, 750, 1000 },
            new int[] { 500, 300, 2000, 750, 1000 }
        }
    };

    /// <summary>
    /// Created on first use by ShowLevelWindow and kept for later openings.
    /// </summary>
    private LevelWindow levelWindow;
    private ChangeRangerWindow changeRangerWindow;
    /// <summary>
    /// One inactive plain ranger object and one name sprite per RangerType value, in enum order,
    /// built once with the level window and shared with both windows.
    /// </summary>
    private GameObject[] rangerObjects;
    private Sprite[] nameSprites;

    /// <summary>
    /// Ranger suggested by the current level's info, or Tako outside normal stages; Go reports to
    /// GA whether the player kept it.
    /// </summary>
    private RangerType defaultRanger;
    /// <summary>
    /// Static, so the choice outlives this instance; a click made while LevelWindow.ShopClicked is
    /// set keeps it instead of resetting it to the default.
    /// </summary>
    private static RangerType selectedRanger;

    /// <summary>
    /// Single callbacks set by the Set...Handler methods; each is called only when set.
    /// </summary>
    private UnityAction<int> onLevelClickedHandler;
    private UnityAction<bool> onBossLevelClickedHandler;
    private UnityAction<RangerType> onLevelGoHandler;
    private UnityAction<RangerType> onBossGoHandler;

    /// <summary>
    /// Reveals a newly reached level or boss after Enter. If its panel is not the one showing, it
    /// waits half a second, scrolls there and gives the scroll a second; otherwise it hides the
    /// button instantly and animates it back in. enterScrolling stays true the whole time, so
    /// Animating reports busy.
    /// </summary>
    private System.Collections.IEnumerator CFocus(int newLevel) {
        enterScrolling = true;

        int grid = GetGrid(newLevel);
        if(scroller.Grid != grid) {
            yield return new WaitForSeconds(0.5f);

            scroller.ScrollTo(grid);

            yield return new WaitForSeconds(1.0f);
        } else {
            // hAnimator activating before animating, so can't get the reference with hAnimators[grid] here
            HorizontalAnimator hAnimator;
            if(newLevel < 0) {
                // A negative newLevel means a boss, whose animator Init added to lastBossButton.
                hAnimator = lastBossButton.GetComponent<HorizontalAnimator>();
            } else {
                hAnimator = lastLevelButton.GetComponent<HorizontalAnimator>();
            }

            hAnimator.ExitNoAnim();
            yield return new WaitForSeconds(0.5f);

            hAnimator.Enter();
            yield return new WaitForSeconds(0.5f);
        }

        enterScrolling = false;
    }

    public Vector2 Position {
        set { rectTransform.anchoredPosition = value; }
    }

    /// <summary>
    /// Caches references and starts hidden; UpdatePanel reactivates the object later.
    /// PersonalManager.Instance must already exist at this point.
    /// </summary>
    private void Awake() {
        rectTransform = GetComponent<RectTransform>();
        levelSelectionObj = rectTransform.parent.gameObject;
        personalManager = PersonalManager.Instance;

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs over three frames. It first moves the panel off-screen so the build is not seen, waits
    /// a frame for the GridPanel layouts to settle, and then disables each GridLayoutGroup so the
    /// laid-out buttons keep their positions while boss buttons and animators are added.
    /// </summary>
    private System.Collections.IEnumerator Init(int[] stars, int[] bossStars, int newLevel) {
        float screenXMod = UIHelper.ScreenWidthMod;
        Vector2 panelPos = rectTransform.anchoredPosition;
        float xPanel = panelPos.x;
        panelPos.x = UIHelper.GetExitX(rectTransform, screenXMod, true);
        rectTransform.anchoredPosition = panelPos;

        yield return null;

        for(int i = 0; i < panels.Length; i++) {
            panels[i].GetComponent<GridLayoutGroup>().enabled = false;
        }

        // boss
        int nBoss = bossStars.Length;
        // Boss i is placed on panel i, so there are never more bosses than panels.
        if(nBoss > panels.Length)
            nBoss = panels.Length;

        for(int i = 0; i < nBoss; i++) {
            int star = bossStars[i];
            // A value of -1 still gets a button, passed on as star -1; anything lower leaves that
            // boss without a button.
            if(star < -1)
                continue;

            GameObject o = (GameObject)Instantiate(Resources.Load("Prefabs/uGUI/Button/BossButton"));
            BossButton bossButton = o.GetComponent<BossButton>();
            bossButton.SetStar(star);
            bossButton.LevelText = "Boss " + (i + 1);
            // The second boss (i == 1) opens in hard mode, matching level -2 in Enter.
            if(i == 1) {
                bossButton.AddListener(() => OnBossLevelClicked(true));
            } else {
                bossButton.AddListener(() => OnBossLevelClicked(false));
            }

            Sprite bossSprite = UIManager.LoadUISprite("Menu/Stage/img_StageBoss" + selectedStage + (i + 1));
            bossButton.LevelImage = bossSprite;

            RectTransform rt = o.GetComponent<RectTransform>();
            rt.SetParent(panels[i].transform, false);
            rt.anchoredPosition = new Vector2(BOSS_BUTTON_X, 0.0f);

            lastBossButton = bossButton;
        }

        // levels
        levelButtons = new LevelButton[panels.Length][];
        // Numbers run on across panels: with startLevel 21 and 10 buttons per panel, panel 1
        // starts at 31.
        int lv = startLevel;
        for(int i = 0; i < levelButtons.Length; i++) {
            levelButtons[i] = System.Array.ConvertAll(panels[i].GetButtons(), (b) => (LevelButton)b);

            foreach(LevelButton b in levelButtons[i])
                b.Level = lv++;
        }

        // The HorizontalAnimator added here, set to exit to the right, is the one CFocus uses; a
        // positive newLevel treats the last button of the last panel as the new level.
        if(newLevel < 0) {
            HorizontalAnimator animator = lastBossButton.gameObject.AddComponent<HorizontalAnimator>();
            animator.ExitToRight = true;
            animator.UpdatePosition();
        } else if(newLevel > 0) {
            int lastPanelIdx = panels.Length - 1;
            int lastButtonIdx = levelButtons[lastPanelIdx].Length - 1;
            lastLevelButton = levelButtons[lastPanelIdx][lastButtonIdx];
            HorizontalAnimator animator = lastLevelButton.gameObject.AddComponent<HorizontalAnimator>();
            animator.ExitToRight = true;
            animator.UpdatePosition();
        }

        if(stars != null)
            UpdateLevelStar(stars);

        // One more frame passes before the panel's real position is restored and the panels are
        // moved into place.
        yield return null;

        panelPos.x = xPanel;
        rectTransform.anchoredPosition = panelPos;

        // Panels become children of this transform at 46 + 800 * index, e.g. 46, 846, 1646.
        Vector2 gridPos = new Vector2(GRID_START_X, 0.0f);
        const int screenWidth = 800;
        foreach(GridPanel p in panels) {
            p.Parent = rectTransform;
            p.AnchoredPosition = gridPos;

            gridPos.x += screenWidth;
        }

        // The scroller is set up once; later rebuilds only refresh its content size for the new
        // panel count.
        if(scroller == null) {
            GameObject parentObj = rectTransform.parent.gameObject;
            scroller = parentObj.GetComponent<SnapScroller>();
            if(scroller == null) {
                scroller = parentObj.AddComponent<SnapScroller>();
                scroller.GridSize = screenWidth;
                scroller.Horizontal = true;
            }
        } else {
            scroller.UpdateContentSize();
        }
    }

    /// <summary>
    /// Walks the buttons in panel order, then slot order, matching stars[] by a running index. It
    /// stops once stars run out, so extra buttons keep their current star state.
    /// </summary>
    private void UpdateLevelStar(int[] stars) {
        int idx = 0;
        foreach(LevelButton[] b in levelButtons) {
            foreach(LevelButton lb in b) {
                int star = stars[idx++];
                if(star < 0)
                    star = 0;

                lb.SetStar(star);

                if(idx == stars.Length)
                    return;
            }
        }
    }

    /// <summary>
    /// Panel index of a level: bosses -1 and -2 map to panels 0 and 1, where Init put them, and
    /// level index 25 with 10 buttons per panel gives 2.
    /// </summary>
    private int GetGrid(int level) {
        if(level < 0)
            return level == -1 ? 0 : 1;

        return level / buttonCount;
    }

    /// <summary>
    /// Shows the screen already on the panel of level, without sliding. It then either reveals
    /// newLevel with CFocus or, when returning from the shop, reopens the window for level.
    /// </summary>
    public void Enter(int level, int newLevel) {
        if(!levelSelectionObj.activeSelf)
            levelSelectionObj.SetActive(true);

        int grid = GetGrid(level);
        hAnimators[grid].EnterNoAnim();
        // Panel 0 is shown as well when another panel is the target.
        if(grid > 0) {
            hAnimators[0].EnterNoAnim();
        }

        // The content offset is minus one page per panel, e.g. -1600 for panel 2 on 800-unit
        // pages.
        scroller.SetScroll(new Vector2(-grid * scroller.GridSize, 0.0f));

        if(newLevel != 0) {
            StartCoroutine(CFocus(newLevel));
        } else {
            if(LevelWindow.ShopClicked) {
                if(level < 0) {
                    // -2 is the second boss, opened in hard mode.
                    OnBossLevelClicked(level == -2);
                } else {
                    OnLevelClicked(level);
                }
            }
        }
    }

    /// <summary>
    /// In normal stages the screen slides in from panel 0. Training Ground and Battle Lab have no
    /// grid, so this opens the level window directly with Tako as both the default and the selected
    /// ranger.
    /// </summary>
    public void Enter() {
        if(!GameManager.TrainingGround && !GameManager.BattleLab) {
            if(!levelSelectionObj.activeSelf)
                levelSelectionObj.SetActive(true);

            int grid = scroller.Grid;
            // When left on a later panel, that panel is shown at once and panel 0 hidden at once,
            // so the scroll reset followed by Enter on panel 0 animates it in.
            if(grid > 0) {
                hAnimators[grid].EnterNoAnim();
                hAnimators[0].ExitNoAnim();
            }
            scroller.ResetScroll();

            HorizontalAnimator hAnimator = hAnimators[0];
            hAnimator.Enter();
        } else {
            ShowLevelWindow();
            if(GameManager.TrainingGround) {
                levelWindow.SetStageInfoTrainingGround(personalManager.HighScoreTrainingGround);
            } else {
                levelWindow.SetStageInfoBattleLab(personalManager.WinBattleBluetooth, personalManager.TotBattleBluetooth);
            }
            defaultRanger = RangerType.Tako;
            selectedRanger = defaultRanger;
            int ws = personalManager.GetLevel(selectedRanger);
            levelWindow.SetRanger(selectedRanger, ws);
        }
    }

    /// <summary>
    /// Stops scrolling, animates only the visible panel out and hides the rest at once; CExit
    /// deactivates the parent when that animation ends. Nothing happens in Training Ground or
    /// Battle Lab.
    /// </summary>
    public void Exit() {
        if(!GameManager.TrainingGround && !GameManager.BattleLab) {
            scroller.StopScrolling();

            int grid = scroller.Grid;
            HorizontalAnimator hAnimator = hAnimators[grid];
            hAnimator.Exit();
            for(int i = 0; i < hAnimators.Length; i++) {
                if(i == grid)
                    continue;

                hAnimators[i].gameObject.SetActive(false);
            }

            StartCoroutine(CExit(hAnimator));
        }
    }

    private System.Collections.IEnumerator CExit(HorizontalAnimator hAnimator) {
        while(hAnimator.Animating)
            yield return null;

        levelSelectionObj.SetActive(false);
    }

    /// <summary>
    /// True while CFocus runs, so callers wait for the reveal to finish.
    /// </summary>
    private bool enterScrolling;

    /// <summary>
    /// Always false in Training Ground or Battle Lab, where no panels are used.
    /// </summary>
    public bool Animating {
        get {
            if(GameManager.TrainingGround || GameManager.BattleLab) {
                return false;
            }
            return (hAnimators[scroller.Grid].Animating || enterScrolling);
        }
    }

    /// <summary>
    /// Loads the stage data and rebuilds the panels on the first call or on a stage change.
    /// Otherwise it keeps the panels, ignores newLevel and reactivates panels from index 1 on,
    /// which Exit may have hidden.
    /// </summary>
    public void UpdatePanel(StageType stageType, int newLevel = 0) {
        if(panels == null) {
            selectedStage = stageType;
            startLevel = 1 + ((int)selectedStage * 20);

            levelStates = personalManager.GetUnlockedLevelStates(selectedStage);
            bossStates = personalManager.GetBossStates(selectedStage);
            levelCount = levelStates.Length;
            UpdatePanel(newLevel);
        } else {
            if(stageType != selectedStage) {
                selectedStage = stageType;
                startLevel = 1 + ((int)selectedStage * 20);

                levelStates = personalManager.GetUnlockedLevelStates(selectedStage);
                bossStates = personalManager.GetBossStates(selectedStage);
                levelCount = levelStates.Length;
                UpdatePanel(newLevel);
            }

            for(int i = 1; i < panels.Length; i++)
                panels[i].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Destroys any old panels and builds ceil(levelCount / buttonCount) new ones; 23 levels at 10
    /// per panel give 3 panels of 10, 10 and 3 buttons. The objects are activated before Init
    /// starts because a coroutine cannot start on an inactive object.
    /// </summary>
    private void UpdatePanel(int newLevel) {
        if(panels != null) {
            for(int i = 0; i < panels.Length; i++)
                Destroy(panels[i].gameObject);

            panels = null;
        }

        int nPanel = Mathf.CeilToInt((float)levelCount / buttonCount);
        panels = new GridPanel[nPanel];
        hAnimators = new HorizontalAnimator[nPanel];

        int levelElements = levelCount;
        int startIndex = 0;
        for(int i = 0; i < nPanel; i++) {
            GridPanel panel = (GridPanel)Instantiate(gridPanelPrefab);
            int nButtons = Mathf.Min(levelElements, buttonCount);
            levelElements -= nButtons;
            panel.ButtonCount = nButtons;
            // Panels stay detached until Init parents them to this transform.
            panel.transform.SetParent(null, false);

            // Copied on each pass so every panel's handler adds its own first index: slot 2 of
            // panel 1 at 10 per panel becomes level index 12.
            int pStartIdx = startIndex;
            panel.GridClicked += (idx) => OnLevelClicked(pStartIdx + idx);

            startIndex += buttonCount;

            hAnimators[i] = panel.GetComponent<HorizontalAnimator>();

            panels[i] = panel;
        }

        if(!levelSelectionObj.activeSelf) {
            levelSelectionObj.SetActive(true);
        }
        gameObject.SetActive(true);

        foreach(HorizontalAnimator hAnimator in hAnimators) {
            hAnimator.AnimateChildren = true;
            hAnimator.DelayedStart = true;
        }
        hAnimators[0].HideOnStart = true;

        StartCoroutine(Init(levelStates, bossStates, newLevel));
    }

    public string LevelTitle {
        get { return levelWindow.Title; }
    }

    public string LevelMission {
        get { return levelWindow.MissionText; }
    }

    private GameObject CreatePlainRanger(RangerType rangerType) {
        return (GameObject)Instantiate(Resources.Load("Prefabs/Plain" + rangerType));
    }

    /// <summary>
    /// Creates the LevelWindow once, with its listeners and ranger previews. Every call then
    /// updates the best-score label and the ranger-change permission and shows the window.
    /// </summary>
    private void ShowLevelWindow() {
        if(levelWindow == null) {
            GameObject o = UIManager.CreateUI("Window/LevelWindow");
            levelWindow = o.GetComponent<LevelWindow>();

            // Closing clears the selection and any pending crystal cost from a ranger change.
            levelWindow.AddWindowClosedListener(() => {
                selectedLevel = -1;
                ChangeRangerWindow.ResetCrystalCost();
                UIManager.CloseWindow();
            });
            // The change-ranger window's close listener shows this window again.
            levelWindow.AddOnChangeRangerListener(() => {
                UIManager.HideWindow();
                ShowChangeRangerWindow();
            });
            // Go needs energy above zero. The crystal cost of a chosen ranger is charged first,
            // and if UseCrystals fails it returns before any energy is used. Energy is used only
            // in normal stages, and the call is then routed to the level or boss go handler.
            levelWindow.AddOnGoListener(() => {
                if(personalManager.Energy > 0) {
                    int crystalCost = ChangeRangerWindow.CrystalCost;
                    if(crystalCost > 0 && !personalManager.UseCrystals(crystalCost)) {
                        UIManager.ShowMessage("You don't have enough crystals to use " + UIManager.GetRangerName(selectedRanger) + ".");
                        return;
                    }

                    if(!GameManager.TrainingGround && !GameManager.BattleLab) {
                        personalManager.UseEnergy();
                        EnergyManager.UseEnergy();
                    }

                    levelWindow.Close();

                    GA.OnGo(selectedRanger == defaultRanger);

                    if(GameManager.TrainingGround || GameManager.BattleLab) {
                        if(onLevelGoHandler != null)
                            onLevelGoHandler(selectedRanger);
                    } else if(selectedLevel >= 0) {
                        if(onLevelGoHandler != null)
                            onLevelGoHandler(selectedRanger);
                    } else {
                        if(onBossGoHandler != null)
                            onBossGoHandler(selectedRanger);
                    }
                } else {
                    UIManager.ShowMessage("You don't have enough energy.");
                }
            });

            UIManager.RegisterWindow(levelWindow);

            // Both arrays follow enum order, so index i matches the i-th RangerType value.
            System.Array rangerTypes = System.Enum.GetValues(typeof(RangerType));
            rangerObjects = new GameObject[rangerTypes.Length];
            nameSprites = new Sprite[rangerTypes.Length];
            int i = 0;
            foreach(RangerType t in rangerTypes) {
                GameObject plainRanger = CreatePlainRanger(t);
                plainRanger.SetActive(false);
                rangerObjects[i] = plainRanger;

                nameSprites[i] = UIManager.LoadUISprite("Menu/SquadRoom/Nama" + t);

                i++;
            }
            levelWindow.SetRangerObjects(rangerObjects, nameSprites);
        }

        if(GameManager.BattleLab) {
            levelWindow.SetBestText("Win/Bat");
        } else {
            levelWindow.SetBestText("Best:");
        }

        // Ranger change is locked only for the first five levels of the Park stage (selectedLevel
        // 0 to 4). Training Ground and any negative selectedLevel always allow it.
        levelWindow.AllowChangeRanger =
            GameManager.TrainingGround || selectedStage != StageType.Park || selectedLevel >= 5 || selectedLevel < 0;
        UIManager.ShowWindow(levelWindow);
    }

    /// <summary>
    /// When this window closes, its chosen ranger becomes selectedRanger, the level window shows
    /// that ranger's level and is shown again. Prices are all zero outside normal stages, come from
    /// bossRentPrices for -1 and -2, and otherwise from the level's row in rentPrices.
    /// </summary>
    private void ShowChangeRangerWindow() {
        if(changeRangerWindow == null) {
            GameObject o = UIManager.CreateUI("Window/ChangeRangerWindow");
            changeRangerWindow = o.GetComponent<ChangeRangerWindow>();
            changeRangerWindow.AddWindowClosedListener(() => {
                selectedRanger = changeRangerWindow.SelectedRanger;
                int ws = personalManager.GetLevel(selectedRanger);
                levelWindow.SetRanger(selectedRanger, ws);

                ShowLevelWindow();
            });
            UIManager.RegisterWindow(changeRangerWindow);

            changeRangerWindow.SetRangerObjects(rangerObjects, nameSprites);
        }

        changeRangerWindow.DefaultRanger = defaultRanger;
        changeRangerWindow.SelectedRanger = selectedRanger;

        // This local shadows the field, so the table is reached through this.rentPrices.
        int[] rentPrices;
        int idx = (int)selectedStage;
        if(GameManager.TrainingGround || GameManager.BattleLab) {
            rentPrices = new int[] { 0, 0, 0, 0, 0 };
        } else if(selectedLevel == -1) {
            rentPrices = bossRentPrices[idx][0];
        } else if(selectedLevel == -2) {
            rentPrices = bossRentPrices[idx][1];
        } else {
            rentPrices = this.rentPrices[idx][selectedLevel];
        }
        changeRangerWindow.SetRentPrices(rentPrices);

        UIManager.ShowWindow(changeRangerWindow);
    }

    /// <summary>
    /// The window is refilled only for a different level; clicking the same level again just
    /// reshows it with the current ranger. The shown number is startLevel + index, so index 4 in
    /// stage index 1 shows 25. The ranger is reset to the level default unless the click comes back
    /// from the shop.
    /// </summary>
    private void OnLevelClicked(int level) {
        if(selectedLevel != level) {
            bool shopClicked = LevelWindow.ShopClicked;

            selectedLevel = level;

            ShowLevelWindow();
            LevelInfo levelInfo = GameLevel.GetNormalLevelInfo(selectedStage, selectedLevel);
            levelWindow.SetStageInfo(selectedStage, startLevel + selectedLevel,
                levelInfo.Mission, personalManager.GetLevelBestScore(selectedStage, selectedLevel)
                );
            defaultRanger = levelInfo.DefaultRanger;

            if(!shopClicked) {
                selectedRanger = defaultRanger;
            }
        } else {
            ShowLevelWindow();
        }

        int ws = personalManager.GetLevel(selectedRanger);
        levelWindow.SetRanger(selectedRanger, ws);

        if(onLevelClickedHandler != null)
            onLevelClickedHandler(selectedLevel);
    }

    /// <summary>
    /// Unlike level clicks, every boss click refills the window; the best score is looked up with
    /// !hardMode.
    /// </summary>
    private void OnBossLevelClicked(bool hardMode) {
        bool shopClicked = LevelWindow.ShopClicked;

        ShowLevelWindow();

        LevelInfo levelInfo = GameLevel.GetNormalBossInfo(selectedStage);
        levelWindow.SetStageInfo(selectedStage, hardMode,
            levelInfo.Mission, personalManager.GetBossBestScore(selectedStage, !hardMode)
            );
        defaultRanger = levelInfo.DefaultRanger;

        if(!shopClicked) {
            selectedRanger = defaultRanger;
        }

        int ws = personalManager.GetLevel(selectedRanger);
        levelWindow.SetRanger(selectedRanger, ws);

        if(onBossLevelClickedHandler != null)
            onBossLevelClickedHandler(hardMode);
    }

    public void SetOnLevelClickedHandler(UnityAction<int> handler) {
        onLevelClickedHandler = handler;
    }

    public void SetOnBossLevelClickedHandler(UnityAction<bool> handler) {
        onBossLevelClickedHandler = handler;
    }

    public void SetOnLevelGoHandler(UnityAction<RangerType> handler) {
        onLevelGoHandler = handler;
    }

    public void SetOnBossGoHandler(UnityAction<RangerType> handler) {
        onBossGoHandler = handler;
    }

    /// <summary>
    /// The change-ranger window is checked first. It returns false when neither window is visible,
    /// leaving the back press to the caller.
    /// </summary>
    public bool OnBackPressed() {
        if(changeRangerWindow != null && changeRangerWindow.IsVisible) {
            changeRangerWindow.OnBackPressed();
        } else if(levelWindow != null && levelWindow.IsVisible) {
            levelWindow.OnBackPressed();
        } else {
            return false;
        }

        return true;
    }
}
