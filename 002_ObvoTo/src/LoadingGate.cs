/*
 * Covers scene loads with a gate animation: a static Load freezes time, closes the gates and the
 * monitor panel, and loads the scene. The gates then reopen at once, after an interstitial ad,
 * after Battle Lab players are ready, or after a tap. Awake registers the one instance that the
 * static members go through. On quit it logs the furthest level reached to GA and saves player
 * data.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;

using ObvoTo.UI;
using ObvoTo.GoogleSDK;

public class LoadingGate : MonoBehaviour, IPointerClickHandler {
    private static LoadingGate instance;

    /// <summary>
    /// A load counts as running while the left gate object is active.
    /// </summary>
    public static bool IsLoading {
        get { return instance.gateLeftAnimator.gameObject.activeSelf; }
    }

    private Image screenImage;

    private HorizontalAnimator gateLeftAnimator, gateRightAnimator;
    private VerticalAnimator monitorAnimator;
    private Text titleText, contentText;
    private GameObject tapTextObject;

    /// <summary>
    /// Set by the Load overload used: the one with title and text waits for a tap before opening.
    /// </summary>
    private static bool tapToContinue;

    public const int START_LEVEL = 8;
    /// <summary>
    /// Outside Battle Lab, ads show only when leaving a scene with an index at or above this.
    /// </summary>
    public const int START_LEVEL_AD = 15;

    private void Awake() {
        instance = this;

        screenImage = GetComponent<Image>();
        screenImage.enabled = false;

        Transform selfTransform = transform;
        gateLeftAnimator = selfTransform.Find("GateLeft").GetComponent<HorizontalAnimator>();
        gateRightAnimator = selfTransform.Find("GateRight").GetComponent<HorizontalAnimator>();
        Transform panelTransform = selfTransform.Find("MonitorPanel");
        monitorAnimator = panelTransform.GetComponent<VerticalAnimator>();
        titleText = panelTransform.Find("TitleText").GetComponent<Text>();
        contentText = panelTransform.Find("ContentText").GetComponent<Text>();
        tapTextObject = panelTransform.Find("TaptoContinue").gameObject;
    }

    private void Start() {
        AdManager.RequestInterstitial();
    }

    /// <summary>
    /// Acts only while the tap prompt is shown, then opens the gates.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData) {
        if(tapTextObject.activeSelf) {
            tapTextObject.SetActive(false);

            screenImage.enabled = false;
            StartLevel();
        }
    }

    public static void Load(string levelName) {
        tapToContinue = false;
        instance.LoadLevel(levelName, string.Empty, string.Empty);
    }

    public static void Load(string levelName, string title, string text) {
        tapToContinue = true;
        instance.LoadLevel(levelName, title, text);
    }

    public static bool waitGate = false;

    /// <summary>
    /// waitGate is set even when a load is already running, and the call then returns. A null title
    /// or text keeps the current one; the one-argument Load passes empty strings, which clear them.
    /// </summary>
    private void LoadLevel(string levelName, string title, string text) {
        waitGate = true;
        if(IsLoading)
            return;

        SoundManager.PauseBGM();

        if(title == null) {
            title = titleText.text;
        }
        if(text == null) {
            text = contentText.text;
        }

        titleText.text = title;
        contentText.text = text;

        // Time stays frozen until StartLevel sets timeScale back to 1.
        Time.timeScale = 0;
        instance.StartCoroutine(instance.CLoadLevel(levelName));
    }

    private IEnumerator CLoadLevel(string levelName) {
        // Worked out before the load, so loadedLevel is the scene being left; ad-free players
        // never see an ad.
        bool showAd
            = !PersonalManager.Instance.AdFree
            && (
                (Application.loadedLevel >= START_LEVEL_AD && !GameManager.BattleLab)
                || (GameManager.BattleLab && Application.loadedLevel != 80)
            );

        if(tapTextObject.activeSelf)
            tapTextObject.SetActive(false);

        screenImage.enabled = false;

        yield return StartCoroutine(CEnter());

        UIManager.CloseWindow();

        UIHelper.StopAllRoutines();

        Application.LoadLevel(levelName);

        // Two frames pass so the new scene is in place before the gate decides how to open.
        yield return null;
        yield return null;

        waitGate = false;

        if(tapToContinue) {
            tapTextObject.SetActive(true);
            screenImage.enabled = true;
        } else if(showAd) {
            StartCoroutine(CStartLevelAd());
        } else {
            if(GameManager.BattleLab) {
                StartCoroutine(CWaitAllPlayer());
            } else {
                StartLevel();
            }
        }
    }

    private IEnumerator CWaitAllPlayer() {
        while(!VersusMenu.READY) {
            yield return null;
        }
        StartLevel();
    }

    /// <summary>
    /// If the ad is still loading, this waits up to 2 seconds of unscaled time, since timeScale is
    /// 0, and shows it if it has loaded. While it is on screen the routine waits, then adds 2 more
    /// seconds before restoring immersive mode.
    /// </summary>
    private IEnumerator CStartLevelAd() {
        AdManager.ShowAd();
        if(AdManager.LoadingAd) {
            float t = 0.0f;
            while(t < 2.0f && AdManager.LoadingAd) {
                yield return null;

                t += Time.unscaledDeltaTime;
            }

            if(AdManager.IsLoaded()) {
                AdManager.ShowAd();
            }
        }

        if(AdManager.AdShown) {
            while(AdManager.AdShown) {
                yield return null;
            }

            yield return StartCoroutine(UIHelper.WaitFor(2.0f));
            UIManager.TryImmersive();
        }
        StartLevel();
    }

    private void StartLevel() {
        Exit();
        Time.timeScale = 1;
    }

    public void Enter() {
        StartCoroutine(CEnter());
    }

    public void Exit() {
        StartCoroutine(CExit());
    }

    /// <summary>
    /// Input is blocked while the gates close; only the right gate's animation is awaited.
    /// </summary>
    private IEnumerator CEnter() {
        UIManager.EnableInput(false);

        gateLeftAnimator.Enter();
        gateRightAnimator.Enter();

        while(gateRightAnimator.Animating) {
            yield return null;
        }

        SoundManager.PlaySFX("GateClosed");

        monitorAnimator.Enter();

        while(monitorAnimator.Animating) {
            yield return null;
        }

        UIManager.EnableInput(true);
    }

    private IEnumerator CExit() {
        SoundManager.PlaySFX("GateOpen");

        UIManager.EnableInput(false);

        monitorAnimator.Exit();

        while(monitorAnimator.Animating) {
            yield return null;
        }

        gateLeftAnimator.Exit();
        gateRightAnimator.Exit();

        while(gateRightAnimator.Animating) {
            yield return null;
        }

        UIManager.EnableInput(true);
    }

    private void OnApplicationQuit() {
        PersonalManager pm = PersonalManager.Instance;
        StageType st = pm.GetLastUnlockedStage();
        int l = pm.GetLastUnlockedLevel(st);
        // Packs stage and level into one number, plus one if that level is completed, e.g. stage
        // index 1, level 5 completed gives 26.
        int param = 20 * (int) st + l;
        if(pm.IsLevelCompleted(st, l)) {
            param++;
        }
        GA.LogEvent("Exit Game", "Last Level", param);

        pm.Save();
    }
}
