/*
 * Shows the lose screen with retry and back buttons, keeping the crystal coin panel visible while
 * it is open: shown on entry, hidden on Close or when hidden through SetVisible. Callers attach
 * their own handlers to the retry, back and close buttons.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

class LoseWindow : ORWindow
{
    private Button retryButton;
    private Button backButton;
    private Text loseText;

    public string LoseText
    {
        set { loseText.text = value; }
    }

    protected override void Awake()
    {
        base.Awake();

        var contentTransform = WindowTransform.Find("Content");
        loseText = contentTransform.Find("Text").GetComponent<Text>();
        retryButton = contentTransform.Find("RetryButton").GetComponent<Button>();
        backButton = contentTransform.Find("BackButton").GetComponent<Button>();

        // Drops the base Close handler, so the close button does only what AddOnCloseListener
        // attaches.
        CloseButton.onClick.RemoveAllListeners();
    }

    public void AddOnRetryListener(UnityEngine.Events.UnityAction listener)
    {
        retryButton.onClick.AddListener(listener);
    }

    public void AddOnBackListener(UnityEngine.Events.UnityAction listener)
    {
        backButton.onClick.AddListener(listener);
    }

    public void AddOnCloseListener(UnityEngine.Events.UnityAction listener)
    {
        CloseButton.onClick.AddListener(listener);
    }

    protected override IEnumerator CEnter()
    {
        UIManager.GetCrystalCoinPanel().Show();
        yield return StartCoroutine(base.CEnter());
    }

    public override void Close()
    {
        UIManager.GetCrystalCoinPanel().Hide();
        base.Close();
    }

    public override void SetVisible(bool visible)
    {
        if (!visible)
        {
            UIManager.GetCrystalCoinPanel().Hide();
        }
        base.SetVisible(visible);
    }

    /// <summary>
    /// Returns true only when the coin panel is showing and closed its buy window; false leaves the
    /// back press to the caller.
    /// </summary>
    public bool OnBackPressed()
    {
        CrystalCoinPanel ccp = UIManager.GetCrystalCoinPanel();
        if (ccp.IsShown && ccp.CloseBuyWindow())
        {
            return true;
        }
        return false;
    }
}
