/*
 * Runs the victory score tally. SetScore stores each figure and the star thresholds, and entering
 * the window starts CStartCount, which counts damage, crystals and time up from zero one after
 * another while passing a running total to SetTotalScore. SetTotalScore lights each star the total
 * reaches, playing a sound and a pooled particle effect placed through a separate UI camera. A
 * pointer press clears counting, so the current and remaining phases jump to their final values.
 * Once the tally is done, the rank text follows the number of lit stars and the continue button
 * appears; both it and the close button call the handler given to SetOnContinueHandler.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 游戏胜利结算界面
/// </summary>
internal class VictoryWindow : ORWindow, IPointerDownHandler
{
    private GameObject[] starObjects;
    private Text damageText;
    private Text damageScoreText;
    private Text crystalLabel;
    private Text crystalText;
    private Text crystalScoreText;
    private Text timeText;
    private Text timeScoreText;
    private Text totalScoreText;
    private Text rankText;

    private int damage;
    private int damageScore;
    private int crystalCollected;
    private int crystalCollectedScore;
    private float crystalBonusRate;
    private int totalCrystal;
    private int totalCrystalScore;
    private int time;
    private int timeScore;

    /// <summary>
    /// Entry i is the total score that lights starObjects[i]; SetTotalScore reads one entry per
    /// star child, so the array needs at least that many entries.
    /// </summary>
    private int[] starReqs;

    // ---------Star fx
    private readonly Transform[] starFXTransforms = new Transform[3];
    /// <summary>
    /// Three effect slots, filled lazily by ShowStarFX and reused once a slot's object is inactive
    /// again, so at most three star effects play at once.
    /// </summary>
    private readonly ParticleSystem[] starMainFXs = new ParticleSystem[3];
    private readonly ParticleSystem[] starSubFXs = new ParticleSystem[3];
    private readonly Vector3[] fxViewportPos =
    {
        new Vector3(0.3782819f, 0.6355948f, 17.5f),
        new Vector3(0.6217588f, 0.6355948f, 17.5f),
        new Vector3(0.5f, 0.6355948f, 17.5f), 
    };
    private Camera uiCamera;

    private bool counting = false;
    private Button continueButton;

    private UnityAction continueHandler;

    protected override void Awake()
    {
        base.Awake();

        var content = GetContentTransform();

        var starsTransform = content.Find("Stars");
        starObjects = new GameObject[starsTransform.childCount];
        int i = 0;
        foreach (Transform t in starsTransform)
        {
            starObjects[i++] = t.gameObject;
        }

        damageText = GetContent<Text>("DamageReceived/ValueText");
        damageScoreText = GetContent<Text>("DamageReceived/ScoreText");

        crystalLabel = GetContent<Text>("CrystalCollected/Label");
        crystalText = GetContent<Text>("CrystalCollected/ValueText");
        crystalScoreText = GetContent<Text>("CrystalCollected/ScoreText");

        timeText = GetContent<Text>("TimeSpent/ValueText");
        timeScoreText = GetContent<Text>("TimeSpent/ScoreText");

        totalScoreText = GetContent<Text>("TotalScore/ScoreText");
        rankText = GetContent<Text>("Rank/Text");

        continueButton = GetContent<Button>("ContinueButton");
        continueButton.onClick.AddListener(OnContinue);

        // Existing close listeners are removed, so closing runs OnContinue exactly like the
        // continue button.
        CloseButton.onClick.RemoveAllListeners();
        CloseButton.onClick.AddListener(OnContinue);

        // This camera is moved to the main camera's position on each enter, so
        // ViewportToWorldPoint results for the star effects follow the main camera.
        uiCamera = UIManager.CreateUI("UICamera").GetComponent<Camera>();
    }

    /// <summary>
    /// Hiding the stars matters: SetTotalScore lights stars, plays sounds and starts effects only
    /// for inactive stars, so without this a replayed tally would show no star animation.
    /// </summary>
    private void Reset()
    {
        crystalLabel.text = "Crystal Collected";
        damageText.text = "0";
        crystalText.text = "0";
        timeText.text = "0 sec";
        damageScoreText.text = "0";
        crystalScoreText.text = "0";
        timeScoreText.text = "0";
        totalScoreText.text = "0";
        rankText.text = string.Empty;
        foreach (var gobj in starObjects)
        {
            if (gobj.activeSelf)
            {
                gobj.SetActive(false);
            }
        }
    }

    public void SetScore(int damageReceived, int damageReceivedScore,
                                int crystalCollected, int crystalCollectedScore, float crystalBonusRate,
                                int totalCrystal, int totalCrystalScore, int timeSpent, int timeSpentScore,
                                int[] starRequirements)
    {
        this.damage = damageReceived;
        this.damageScore = damageReceivedScore;
        this.crystalCollected = crystalCollected;
        this.crystalCollectedScore = crystalCollectedScore;
        this.crystalBonusRate = crystalBonusRate;
        this.totalCrystal = totalCrystal;
        this.totalCrystalScore = totalCrystalScore;
        this.time = timeSpent;
        this.timeScore = timeSpentScore;

        this.starReqs = starRequirements;
    }

    protected override IEnumerator CEnter()
    {
        uiCamera.transform.position = UnityEngine.Camera.main.transform.position;
        yield return StartCoroutine(base.CEnter());

        StartCoroutine(CStartCount());
    }

    private void SetText(Text text, int value)
    {
        text.text = UIManager.FormatNumber(value);
    }

    private void SetTime(int value)
    {
        timeText.text = UIManager.FormatNumber(value) + " sec";
    }

    /// <summary>
    /// Example with thresholds 1000, 2000 and 3000: a value of 2100 lights stars 0 and 1 if they
    /// are not already lit, playing the sound and effect once each, and leaves star 2 off.
    /// </summary>
    private void SetTotalScore(int value)
    {
        for (int i = 0; i < starObjects.Length; i++)
        {
            var starObj = starObjects[i];
            if (!starObj.activeSelf)
            {
                if (value >= starReqs[i])
                {
                    SoundManager.PlaySFX("Star", 1f);
                    starObj.SetActive(true);
                    ShowStarFX(i);
                }
            }
        }

        SetText(totalScoreText, value);
    }

    private string GetRankStr(int stars)
    {
        switch (stars)
        {
            case 3:
                return "SUPER!!";
            case 2:
                return "GREAT!!";
            case 1:
                return "GOOD!!";
            default:
                return "PASS!";
        }
    }

    private void UpdateBonusCrystalText()
    {
        // The cast truncates: a rate of 0.25 gives 25, and the label ends with (+25%).
        int percent = (int)(crystalBonusRate * 100);
        crystalLabel.text = "Crystal Collected" + " (+" + percent + "%)";
    }

    private IEnumerator CCount(Text countText, Text scoreText, int targetCount, int targetScore, int totalScore)
    {
        // Duration is 0.1 s per unit below 10, otherwise 1 s. Example: targetCount 4 gives 0.4 s
        // and mod 2.5, so at t 0.2 the ratio is 0.5 and the count shows 2; Mathf.Lerp clamps the
        // ratio, so the last frame lands on the target.
        float time = targetCount < 10 ? 0.1f * targetCount : 1f;
        float mod = 1 / time;
        float t = 0;
        while (counting && t < time)
        {
            yield return null;
            t += Time.deltaTime;
            float r = t * mod;
            int count = (int)Mathf.Lerp(0, targetCount, r);
            int score = (int)Mathf.Lerp(0, targetScore, r);
            SetText(countText, count);
            SetText(scoreText, score);

            SetTotalScore(totalScore + score);
        }

        // When skipped by a tap, or when there is nothing to count, the final values are shown at
        // once.
        if (!counting || time <= 0)
        {
            SetText(countText, targetCount);
            SetText(scoreText, targetScore);

            SetTotalScore(totalScore + targetScore);
        }
    }
    /// <summary>
    /// Counts collected crystals from zero. If a bonus applies and no tap skipped the count, it
    /// pauses 0.5 s, adds the percentage to the label, and counts on from the collected figures to
    /// totalCrystal and totalCrystalScore. Example: 8 collected with a total of 10 takes 0.8 s,
    /// then 1 s from 8 to 10, because the second duration uses the full total.
    /// </summary>
    private IEnumerator CCountCrystal(int totalScore)
    {
        Text countText = crystalText, scoreText = crystalScoreText;
        int targetCount = crystalCollected, targetScore = crystalCollectedScore;
        float time = targetCount < 10 ? 0.1f * targetCount : 1f;
        float mod = 1 / time;
        float t = 0;
        while (counting && t < time)
        {
            yield return null;
            t += Time.deltaTime;
            float r = t * mod;
            int count = (int)Mathf.Lerp(0, targetCount, r);
            int score = (int)Mathf.Lerp(0, targetScore, r);
            SetText(countText, count);
            SetText(scoreText, score);

            SetTotalScore(totalScore + score);
        }

        if (counting && crystalBonusRate > 0)
        {
            yield return new WaitForSeconds(0.5f);

            UpdateBonusCrystalText();

            int lastCount = targetCount, lastScore = targetScore;
            targetCount = totalCrystal;
            targetScore = totalCrystalScore;
            time = targetCount < 10 ? 0.1f * targetCount : 1f;
            mod = 1 / time;
            t = 0;
            while (counting && t < time)
            {
                yield return null;
                t += Time.deltaTime;
                float r = t * mod;
                int count = (int)Mathf.Lerp(lastCount, targetCount, r);
                int score = (int)Mathf.Lerp(lastScore, targetScore, r);
                SetText(countText, count);
                SetText(scoreText, score);
                SetTotalScore(totalScore + score);
            }
        }

        // On a skip, the bonus totals are shown directly, so the crystal figures end on
        // totalCrystal whether or not the bonus phase ran.
        if (!counting)
        {
            if (crystalBonusRate > 0)
            {
                UpdateBonusCrystalText();
            }

            targetCount = totalCrystal;
            targetScore = totalCrystalScore;
            SetText(countText, targetCount);
            SetText(scoreText, targetScore);

            SetTotalScore(totalScore + targetScore);
        }
    }

    private IEnumerator CStartCount()
    {
        Reset();

        int totalScore = 0;

        counting = true;
        continueButton.gameObject.SetActive(false);

        yield return StartCoroutine(CCount(damageText, damageScoreText, damage, damageScore, totalScore));
        totalScore += damageScore;
        yield return StartCoroutine(CCountCrystal(totalScore));
        totalScore += totalCrystalScore;

        // The time phase always lasts 1 s, with t used directly as the ratio, and the final values
        // are set after the loop whether or not it was skipped.
        int targetCount = time, targetScore = timeScore;
        float t = 0;
        while (counting && t < 1)
        {
            yield return null;
            t += Time.deltaTime;
            int count = (int)Mathf.Lerp(0, targetCount, t);
            int score = (int)Mathf.Lerp(0, targetScore, t);
            SetTime(count);
            SetText(timeScoreText, score);
            SetTotalScore(totalScore + score);
        }

        totalScore += timeScore;
        SetTime(time);
        SetText(timeScoreText, timeScore);
        SetTotalScore(totalScore);

        // The stars lit during the tally set the rank: GetRankStr gives a label for 3, 2 or 1 and
        // PASS! for any other count, including zero.
        int stars = 0;
        foreach (var o in starObjects)
        {
            if (o.activeSelf)
            {
                ++stars;
            }
        }

        yield return new WaitForSeconds(0.2f);
        rankText.text = GetRankStr(stars);
        
        yield return new WaitForSeconds(0.2f);
        continueButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Uses the first slot whose object is inactive, creating and deactivating it on first use so
    /// it counts as free; if all three slots are active, no effect plays for this star.
    /// </summary>
    private void ShowStarFX(int starIdx)
    {
        for (int i = 0; i < starMainFXs.Length; i++)
        {
            var t = starFXTransforms[i];
            if (t == null)
            {
                var fx = UIManager.CreateUI("UIStarFX");
                t = fx.transform;
                starFXTransforms[i] = t;

                starMainFXs[i] = t.Find("MainFX").GetComponent<ParticleSystem>();
                starSubFXs[i] = t.Find("SubFX").GetComponent<ParticleSystem>();
                fx.SetActive(false);
            }

            if (!t.gameObject.activeSelf)
            {
                StartCoroutine(CShowParticle(i, starIdx));
                return;
            }
        }
    }

    private IEnumerator CShowParticle(int fxIdx, int starIdx)
    {
        var t = starFXTransforms[fxIdx];
        var mainFX = starMainFXs[fxIdx];
        var subFX = starSubFXs[fxIdx];
        

        t.position = uiCamera.ViewportToWorldPoint(fxViewportPos[starIdx]);
        var go = t.gameObject;
        go.SetActive(true);
        mainFX.Play();
        subFX.Play();

        // The slot stays busy until the main system stops playing; the sub system is then stopped
        // with it, and the object is deactivated to free the slot.
        while (mainFX.isPlaying)
        {
            yield return null;
        }

        mainFX.Stop();
        subFX.Stop();
        go.SetActive(false);
    }

    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (counting)
        {
            counting = false;
        }
    }

    private void OnContinue()
    {
        // Both buttons are disabled before the handler runs, so a second press cannot call it
        // again; SetOnContinueHandler must have been called before any press.
        continueButton.interactable = false;
        CloseButton.interactable = false;
        continueHandler();
    }

    public void SetOnContinueHandler(UnityAction handler)
    {
        continueHandler = handler;
    }
}
