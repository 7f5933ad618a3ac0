/*
 * Builds and animates a horizontally scrolling row of training level buttons inside a ScrollRect.
 * Init counts the playable levels, works out how many buttons fit the viewport, lays out one
 * button per level plus a trailing lock button when some levels are locked, sizes the row, then
 * sets labels and stars a frame later and hides the viewport again. Enter and Exit reveal and
 * dismiss buttons one by one with a fixed delay, animating only those that are or will be on
 * screen, and LevelClicked reports the tapped button's index. Init must run before Enter, Exit or
 * Animating.
 */
using System.Collections;
using System.Collections.Generic;
using ObvoTo.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TrainingLevelPanel : MonoBehaviour {
    /// <summary>
    /// Seconds between the start of one button's animation and the next, used both entering and
    /// exiting.
    /// </summary>
    private const float EnterDelay = 0.2f;

    private RectTransform rectTransform;
    private BossButton[] levelButtons;
    private HorizontalAnimator[] hAnimators;
    /// <summary>
    /// Most recently started animator; Animating and the final wait in CExit read it, so it is set
    /// only after Enter or Exit has begun.
    /// </summary>
    private HorizontalAnimator lastAnimator;
    private ScrollRect scrollRect;

    /// <summary>
    /// Number of buttons that fit across the viewport, computed in Init and used by CEnter to
    /// decide how many buttons animate.
    /// </summary>
    private int viewCount;
    /// <summary>
    /// The panel's parent holds the ScrollRect and gives the viewport width; toggling it shows or
    /// hides the whole row.
    /// </summary>
    private GameObject obj;
    private RectTransform objRT;

    [SerializeField] float horizontalSpacing;

    public event UnityAction<int> LevelClicked;

    public Vector2 Position {
        set { rectTransform.anchoredPosition = value; }
    }

    /// <summary>
    /// Hides the parent viewport right away so the row stays invisible until Init or Enter.
    /// </summary>
    private void Awake() {
        rectTransform = GetComponent<RectTransform>();
        objRT = (RectTransform)rectTransform.parent;

        obj = objRT.gameObject;
        scrollRect = objRT.GetComponent<ScrollRect>();
        obj.SetActive(false);
    }

    public void Init(int[] levelStates) {
        obj.SetActive(true);

        // 비활성화되지 않은 레벨 버튼의 수 구하기(잠긴 레벨은 예외)
        int instanceCnt = 0;
        for (int i = 0, c = levelStates.Length; i < c; i++) {
            // The first state below -1 ends the playable run and everything after it counts as
            // locked; for example 3, 0, -1, -2, -2 gives instanceCnt 3.
            if (levelStates[i] < -1) break;
            instanceCnt++;
        }

        // 보이는 버튼의 개수 구하기
        BossButton prefabBTN = Resources.Load<BossButton>("Prefabs/uGUI/Button/TrainingLevelButton");
        float levelButtonWidth = prefabBTN.GetComponent<RectTransform>().rect.width;
        float maxSizeX = objRT.rect.width;
        // Example: a 1000-wide viewport and 200-wide buttons give 5; with only 3 playable levels
        // it becomes 4, leaving room for the lock button.
        viewCount = (int)(maxSizeX / levelButtonWidth);
        if (instanceCnt < viewCount) {
            viewCount = instanceCnt;
            viewCount++;
        }

        // 보이는 버튼들만 표시하도록 스페이싱 조절
        float spacingWidth = (viewCount - 1) * horizontalSpacing;
        float exposedWidth = viewCount * levelButtonWidth + spacingWidth;
        // Example: 5 buttons with spacing 20 need 1080, which exceeds 1000, so ceil(80/200) = 1
        // button is dropped, leaving 4 buttons in 860.
        if (exposedWidth > maxSizeX) {
            viewCount -= Mathf.CeilToInt((exposedWidth - maxSizeX) / levelButtonWidth);
            spacingWidth = (viewCount - 1) * horizontalSpacing;
            exposedWidth = viewCount * levelButtonWidth + spacingWidth;
        }

        // 컬럼 배치간격 수정
        float marginSize = maxSizeX - exposedWidth;
        // Half the leftover width becomes the left inset of the first button; with 860 of 1000
        // used, loc is 70.
        int loc = (int)(marginSize / 2);

        levelButtons = new BossButton[instanceCnt];

        // True when a state below -1 stopped the count; one extra animator slot is then reserved
        // for the lock button.
        bool fixedLock = instanceCnt < levelStates.Length;
        if (fixedLock) hAnimators = new HorizontalAnimator[instanceCnt + 1];
        else hAnimators = new HorizontalAnimator[instanceCnt];
        float xAnchoredPos = loc;
        for (int i = 0; i < instanceCnt; i++) {
            int idx = i;
            var btn = (BossButton) Instantiate(prefabBTN);
            btn.Parent = rectTransform;
            btn.AnchoredPosition = new Vector2(xAnchoredPos, 0);
            // idx is a per-iteration copy, so each button reports its own index.
            btn.AddListener(() => { if (LevelClicked != null) LevelClicked(idx); });

            var hAnim = btn.GetComponent<HorizontalAnimator>();
            hAnim.HideOnStart = true;
            levelButtons[i] = btn;
            hAnimators[i] = hAnim;

            xAnchoredPos += levelButtonWidth + horizontalSpacing;
        }

        // Buttons and gaps plus the full margin, so the row keeps an equal inset at both ends when
        // scrolled.
        float rectWidth = instanceCnt * levelButtonWidth + (instanceCnt - 1) * horizontalSpacing + marginSize;

        // Checking refixed lock button
        if (fixedLock) {
            var lockButton = (GameObject)Instantiate(Resources.Load("Prefabs/uGUI/Button/BossLockedButton"));
            var lockRT = lockButton.GetComponent<RectTransform>();
            lockRT.SetParent(rectTransform, false);
            lockRT.anchoredPosition = new Vector2(xAnchoredPos, 0);

            var hAnim = lockButton.AddComponent<HorizontalAnimator>();
            // The lock button enters without delay and leaves to the right.
            hAnim.ExitToRight = true;
            hAnim.EnterDelay = 0;
            hAnim.HideOnStart = true;
            hAnimators[hAnimators.Length - 1] = hAnim;
            rectWidth += horizontalSpacing + levelButtonWidth;
        }

        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rectWidth);

        // Labels and stars are applied one frame later by CInit.
        StartCoroutine(CInit(levelStates));
    }

    /// <summary>
    /// Waits a frame after the buttons are created, labels every button Training, applies the stars
    /// and then hides the viewport until Enter.
    /// </summary>
    private IEnumerator CInit(int[] stars) {
        yield return null;
        foreach (var levelButton in levelButtons) {
            levelButton.LevelText = "Training";
        }

        if (stars != null) UpdateLevelStar(stars);

        obj.SetActive(false);
    }

    private void UpdateLevelStar(int[] stars) {
        int i = 0;
        foreach (var levelButton in levelButtons) {
            // Negative states such as -1 show zero stars; the loop also stops once the stars array
            // is used up.
            int star = stars[i++];
            if (star < 0) star = 0;
            levelButton.SetStar(star);

            if (i == stars.Length) break;
        }
    }

    public void Enter() {
        if (!obj.activeSelf) obj.SetActive(true);
        // Resets the scroll to its left end before animating in.
        scrollRect.normalizedPosition = Vector2.zero;
        StartCoroutine(CEnter());
    }

    public void Exit() {
        StartCoroutine(CExit());
    }

    private IEnumerator CEnter() {
        // Animates the visible count plus one, capped at the animator count, and places the rest
        // instantly; for example viewCount 4 with 7 animators animates 5 and snaps in the other 2.
        int animCount = viewCount;
        if (hAnimators.Length > viewCount) animCount++;
        if (animCount > hAnimators.Length) animCount = hAnimators.Length;
        for (int i = animCount; i < hAnimators.Length; i++) {
            hAnimators[i].EnterNoAnim();
        }
        for (int i = 0; i < animCount; i++) {
            lastAnimator = hAnimators[i];
            lastAnimator.Enter();
            yield return StartCoroutine(UIHelper.WaitFor(EnterDelay));
        }
    }

    private IEnumerator CExit() {
        List<HorizontalAnimator> visibleList = new List<HorizontalAnimator>();

        // Walks right to left so visible buttons exit rightmost first, while off-screen ones are
        // removed without animation.
        for (int i = hAnimators.Length - 1; i >= 0; i--) {
            var hAnimator = hAnimators[i];
            if (IsVisibleHorizontally(hAnimator.GetComponent<RectTransform>())) {
                visibleList.Add(hAnimator);
            } else {
                hAnimator.ExitNoAnim();
            }
        }

        foreach (var hAnimator in visibleList) {
            lastAnimator = hAnimator;
            hAnimator.Exit();
            yield return StartCoroutine(UIHelper.WaitFor(EnterDelay));
        }

        // Waits for the last started exit to finish before hiding the viewport.
        while(lastAnimator.Animating)
            yield return null;

        if (obj.activeSelf) obj.SetActive(false);
    }

    /// <summary>
    /// Checks whether either horizontal edge of a button lies inside the viewport span measured
    /// from the button's anchor, including the row's current scroll offset. Example: viewport 1000
    /// with anchor 0 gives span 0 to 1000; a 200-wide button with pivot 0.5 at x 950 has left 850
    /// and right 1050, so its left edge makes it visible.
    /// </summary>
    bool IsVisibleHorizontally(RectTransform rt) {
        float slotWidth = objRT.rect.width;
        float ankX = rt.anchorMin.x;
        float min = -(ankX*slotWidth);
        float max = (1 - ankX)*slotWidth;

        float width = rt.rect.width;
        float pvtX = rt.pivot.x;
        float pos = rectTransform.anchoredPosition.x + rt.anchoredPosition.x;

        float left = pos - pvtX*width;
        float right = pos + (1 - pvtX)*width;

        return (left >= min && left < max) || (right > min && right <= max);
    }

    /// <summary>
    /// Reads lastAnimator, so Enter or Exit must have started an animation first.
    /// </summary>
    public bool Animating {
        get { return lastAnimator.Animating; }
    }
}
