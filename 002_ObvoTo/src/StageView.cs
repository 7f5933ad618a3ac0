/*
 * Lays out a horizontally scrolling row of StagePanel cards and animates them sliding in and out.
 * Init fills the cards from stage data, shows or hides them, and sets a flag that the Start
 * coroutine waits for. Start then centres the visible cards with UpdatePanel and parks them off to
 * the right so StartEnter can slide them in. UpdatePanel records xStart, xEnd and viewCount, which
 * the enter and exit coroutines reuse. Each animation disables the ScrollRect while it runs, and
 * Animating reports that state.
 */
using UnityEngine;
using System.Collections;
using ObvoTo.UI;
using UnityEngine.UI;

public class StageView : MonoBehaviour
{
    [SerializeField]
    private Vector2 cellSize = new Vector2(150f, 300f);
    [SerializeField]
    private float horizontalSpacing = 51f;
    [SerializeField]
    private float enterDuration = 0.5f;
    [SerializeField]
    private float enterDelay = 0.2f;
    
    private int viewCount;
    private float xStart;
    private float xEnd;

    private RectTransform rectTransform;
    private ScrollRect scrollRect;
    private RectTransform contentTransform;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        scrollRect = GetComponent<ScrollRect>();
        contentTransform = rectTransform.Find("Content").GetComponent<RectTransform>();

        scrollRect.horizontal = true;
    }

    private bool init = false;
    /// <summary>
    /// Child layout: 0 is the training card, 1 the training-ground card (shown once Park level 7 is
    /// completed), 2 the battle-lab card (shown once Park level 4 is completed), 3 onward the
    /// normal stages, and one trailing card after the stage slots. Cards 1 and 2 take their score,
    /// levels and stars from trainingInfo, then replace the progress label with their own score.
    /// </summary>
    internal void Init(StageInfo trainingInfo, StageInfo[] normalInfos)
    {
        Transform cTransform = contentTransform.GetChild(0);
        GameObject cGameObject = cTransform.gameObject;
        StagePanel panel = cGameObject.GetComponent<StagePanel>();
        panel.SetStageInfo(
            trainingInfo.score, 
            trainingInfo.levelCompleted, 
            trainingInfo.totalLevel, 
            trainingInfo.starCollected, 
            trainingInfo.totalStar, 
            trainingInfo.progress);
        cGameObject.SetActive(true);

        if (PersonalManager.Instance.IsLevelCompleted(StageType.Park, 7))
        {
            cTransform = contentTransform.GetChild(1);
            cGameObject = cTransform.gameObject;
            cGameObject.SetActive(true);

            panel = cGameObject.GetComponent<StagePanel>();
            panel.SetStageInfo(
                trainingInfo.score,
                trainingInfo.levelCompleted,
                trainingInfo.totalLevel,
                trainingInfo.starCollected,
                trainingInfo.totalStar,
                trainingInfo.progress);

            panel.SetTrainingGroundScore(PersonalManager.Instance.HighScoreTrainingGround);
        }

        if (PersonalManager.Instance.IsLevelCompleted(StageType.Park, 4))
        {
            cTransform = contentTransform.GetChild(2);
            cGameObject = cTransform.gameObject;
            cGameObject.SetActive(true);

            panel = cGameObject.GetComponent<StagePanel>();
            panel.SetStageInfo(
                trainingInfo.score,
                trainingInfo.levelCompleted,
                trainingInfo.totalLevel,
                trainingInfo.starCollected,
                trainingInfo.totalStar,
                trainingInfo.progress);

            panel.SetBattleLabScore(PersonalManager.Instance.WinBattleBluetooth, PersonalManager.Instance.TotBattleBluetooth);
        }

        // Four children are not stage slots: the three fixed cards and the trailing card. With 10
        // children, childCount is 6, the stage slots are children 3–8, and the trailing card is
        // child 9.
        int childCount = contentTransform.childCount - 4;
        Debug.Log("stage count: " + childCount);
        for (int idx = 0; idx < normalInfos.Length; idx++)
        {
            int childIdx = idx + 3;
            cTransform = contentTransform.GetChild(childIdx);
            cGameObject = cTransform.gameObject;
            panel = cGameObject.GetComponent<StagePanel>();
            StageInfo info = normalInfos[idx];

            panel.SetStageInfo(
                info.score,
                info.levelCompleted,
                info.totalLevel,
                info.starCollected,
                info.totalStar,
                info.progress);
            
            cGameObject.SetActive(true);
        }

        // When there are fewer stages than slots, the unused slots are hidden and the trailing
        // card is shown. For example, 4 stages with 6 slots hides children 7 and 8 and shows child
        // 9. When every slot is filled, the trailing card is hidden.
        if (normalInfos.Length < childCount)
        {
            for (int idx = normalInfos.Length; idx < childCount; idx++)
            {
                int childIdx = idx + 3;
                cTransform = contentTransform.GetChild(childIdx);
                cTransform.gameObject.SetActive(false);
            }
            int lcIdx = childCount + 3;
            cTransform = contentTransform.GetChild(lcIdx);
            cTransform.gameObject.SetActive(true);
        }
        else
        {
            int lcIdx = childCount + 3;
            cTransform = contentTransform.GetChild(lcIdx);
            cTransform.gameObject.SetActive(false);
        }

        init = true;
    }

    /// <summary>
    /// Waits for Init, because UpdatePanel only counts and places the children Init has activated.
    /// </summary>
    private IEnumerator Start()
    {
        while(!init)
        {
            yield return null;
        }

        UpdatePanel();

        // After layout, each visible card is parked at x 800 so a later StartEnter slides it from
        // there into its slot.
        foreach (RectTransform rt in contentTransform)
        {
            if (rt.gameObject.activeSelf)
                rt.anchoredPosition = new Vector2(800f, 0f);
        }
    }

    public void StartEnter(int delayIdx = -1)
    {
        StartCoroutine(CStartEnter(delayIdx));
    }

    private void UpdatePanel()
    {
        Rect rect = rectTransform.rect;
        float width = rect.width;

        // Counts the whole cells that fit, then removes the cells the gaps would use. For example,
        // width 1000 with 150-wide cells gives 6. The 5 gaps of 51 take 255, which is at least
        // 150, so 255/150 rounds down to 1 removed, leaving 5 (5 cells plus 4 gaps take 954).
        viewCount = (int)(width / cellSize.x);
        float totSpacing = (viewCount - 1) * horizontalSpacing;
        if (totSpacing >= cellSize.x)
        {
            viewCount -= (int)(totSpacing / cellSize.x);
        }

        int childCount = 0;
        foreach (Transform t in contentTransform)
        {
            if (t.gameObject.activeSelf)
                childCount++;
        }
        int viewableChild = childCount > viewCount ? viewCount : childCount;
        float cellWidth = viewableChild * cellSize.x + (viewableChild - 1) * horizontalSpacing;
        float leftWidth = width - cellWidth;
        // Half of the unused width becomes a margin on each side, centring the visible cells: 1000
        // − 954 leaves 46, so xStart is 23.
        float space = leftWidth / 2;
        xStart = space;

        float pos = xStart;
        foreach (RectTransform rt in contentTransform)
        {
            if (rt.gameObject.activeSelf)
            {
                // xEnd ends up as the slot of the last active card; CEnter starts from there.
                xEnd = pos;
                rt.anchoredPosition = new Vector2(pos, 0f);
                pos += cellSize.x + horizontalSpacing;
            }
        }

        // The content spans every active card plus both margins, so the last card can scroll into
        // the same centred spot. For example, 8 cards give 1200 + 357 + 46 = 1603.
        float contentWidth = childCount * cellSize.x + (childCount - 1) * horizontalSpacing + 2f * space;
        contentTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, contentWidth);
    }
 
    /// <summary>
    /// Cards move to their slots one after another, each starting enterDelay after the previous
    /// one. delayIdx counts only active cards; that card first waits an extra 0.5 + enterDuration −
    /// enterDelay seconds, which is 0.8 s with the defaults.
    /// </summary>
    private IEnumerator CStartEnter(int delayIdx)
    {
        scrollRect.enabled = false;

        int idx = 0;
        float x = xStart;
        float elapsedTime = 0f;
        foreach (RectTransform rt in contentTransform)
        {
            if (rt.gameObject.activeSelf)
            {
                // #. wait longer on target idx
                if (idx == delayIdx)
                {
                    float t = 0.5f + enterDuration - enterDelay;
                    yield return new WaitForSeconds(t);
                }
                UIHelper.MoveHorizontal(rt, x, enterDuration);
                yield return StartCoroutine(UIHelper.WaitFor(enterDelay));
                elapsedTime += enterDelay;
                x += cellSize.x + horizontalSpacing;
                idx++; 
            }
        }
        // Keeps the ScrollRect off until the last visible cell would have finished. With viewCount
        // 5 that is 0.5 + 4 × 0.2 = 1.3 s, so after 3 cards (0.6 s counted) it waits 0.7 s more.
        // The extra delayIdx wait is not counted in elapsedTime.
        float wait = enterDuration + (viewCount - 1) * enterDelay;
        if (elapsedTime < wait)
        {
            yield return StartCoroutine(UIHelper.WaitFor(wait - elapsedTime));
        }
        scrollRect.enabled = true;
    }

    private IEnumerator CEnter()
    {
        scrollRect.enabled = false;

        float x = xEnd;
        float elapsedTime = 0f;
        // Walks the children from last to first, so the rightmost card moves first, going to xEnd,
        // and each following card targets one cell step further left.
        for (int i = contentTransform.childCount - 1; i >= 0; --i)
        {
            RectTransform rt = (RectTransform)contentTransform.GetChild(i);
            if (rt.gameObject.activeSelf)
            {
                UIHelper.MoveHorizontal(rt, x, enterDuration);
                yield return StartCoroutine(UIHelper.WaitFor(enterDelay));
                elapsedTime += enterDelay;
                x -= cellSize.x + horizontalSpacing;   
            }
        }
        float wait = enterDuration + (viewCount - 1) * enterDelay;
        if (elapsedTime < wait)
        {
            yield return StartCoroutine(UIHelper.WaitFor(wait - elapsedTime));
        }
        scrollRect.enabled = true;
    }

    private IEnumerator CExit()
    {
        // Recomputes the layout first so viewCount and the slots match the current width.
        UpdatePanel();

        scrollRect.enabled = false;

        // The exit target is two cell widths left of the content origin, which is −300 with the
        // default size.
        float x = -2f * cellSize.x;
        int n = 0;
        foreach (RectTransform rt in contentTransform)
        {
            if (rt.gameObject.activeSelf)
            {
                UIHelper.MoveHorizontal(rt, x, enterDuration, false);
                yield return StartCoroutine(UIHelper.WaitFor(enterDelay));
                n++;
            }
        }
        // After the last card's stagger delay, waits out the rest of its move (0.5 − 0.2 = 0.3 s
        // with the defaults) before hiding the view.
        yield return new WaitForSeconds(enterDuration - enterDelay);
        scrollRect.enabled = true;

        gameObject.SetActive(false);
    }

    public void Enter()
    {
        // Activated first because Unity cannot start a coroutine on an inactive object.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        StartCoroutine(CEnter());
    }

    public void Exit()
    {
        // Runs only when the view is active, since the exit coroutine also needs an active object.
        if (gameObject.activeSelf)
        {
            StartCoroutine(CExit());
        }
    }

    /// <summary>
    /// Moves every child, shown or hidden, straight to the exit position.
    /// </summary>
    public void ExitNoAnim()
    {
        float x = -2f * cellSize.x;
        foreach (RectTransform rt in contentTransform)
        {
            Vector2 p = rt.anchoredPosition;
            p.x = x;
            rt.anchoredPosition = p;
        }

        // #. make sure scroll rect is enabled
        scrollRect.enabled = true;

        gameObject.SetActive(false);
    }

    /// <summary>
    /// True while one of the coroutines has the ScrollRect disabled.
    /// </summary>
    public bool Animating
    {
        get
        {
            return !scrollRect.enabled;
        }
    }
} // end class
