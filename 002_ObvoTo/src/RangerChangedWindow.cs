/*
 * Reports a ranger swap as "A is changed with B", optionally with a crystal cost. Without a cost
 * the text is centred and the spend panel hidden; with one the text moves to the top to leave room
 * for the visible panel holding the cost. The OK button closes the window.
 */
using UnityEngine;
using UnityEngine.UI;

class RangerChangedWindow : ORWindow
{
    private const string changedFormat = "{0} is changed with {1}";

    private Text changedText;
    private GameObject spendPanel;
    private Text crystalText;

    private Button okButton;

    protected override void Awake()
    {
        base.Awake();

        changedText = GetContent<Text>("ChangedText");
        var spendTr = GetContentTransform().Find("SpendPanel");
        spendPanel = spendTr.gameObject;
        crystalText = spendTr.Find("Panel/CrystalText").GetComponent<Text>();
        okButton = GetContent<Button>("OKButton");
        okButton.onClick.AddListener(Close);
    }

    public void SetMessage(string fromRangerName, string toRangerName)
    {
        changedText.text = string.Format(changedFormat, fromRangerName, toRangerName);
        changedText.alignment = TextAnchor.MiddleCenter;
        if (spendPanel.activeSelf)
        {
            spendPanel.SetActive(false);
        }
    }

    /// <summary>
    /// The cost string is shown exactly as the caller passes it.
    /// </summary>
    public void SetMessage(string fromRangerName, string toRangerName, string crystalCost)
    {
        changedText.text = string.Format(changedFormat, fromRangerName, toRangerName);
        changedText.alignment = TextAnchor.UpperCenter;
        crystalText.text = crystalCost;
        if (!spendPanel.activeSelf)
        {
            spendPanel.SetActive(true);
        }
    }
}
