/*
 * Offer dialog for one ranger: it fills the offer text and two price labels and exposes its three
 * buttons (buy this ranger, buy all rangers, pay with crystals) so callers can attach handlers.
 * The analytics listeners registered in Awake stay attached and run alongside any handlers added
 * later.
 */
using ObvoTo.GoogleSDK;
using ObvoTo.UI;
using UnityEngine;
using UnityEngine.UI;

class BuyRangerWindow : ORWindow {
    private const string offerFormat = "Do you want to use {0} anytime without having to spend any crystals?";
    private const string unlockFormat = "{0}\nfor {1}";

    private Text offerText;
    private Text unlockRangerText;
    private Text unlockAllText;
    private Button buyRangerButton;
    private Button buyAllButton;
    private Button useCrystalButton;

    protected override void Awake() {
        base.Awake();

        offerText = GetContent<Text>("OfferText");
        unlockRangerText = GetContent<Text>("UnlockRangerText");
        unlockAllText = GetContent<Text>("UnlockAllText");
        buyRangerButton = GetContent<Button>("BuyRangerButton");
        buyAllButton = GetContent<Button>("BuyAllButton");
        useCrystalButton = GetContent<Button>("UseCrystalButton");

        // The bool passed to GA separates buying all rangers (true) from buying the single ranger
        // (false).
        AddOnBuyRangerListener(delegate {
            GA.OnBuyRanger(false);
        });
        AddOnBuyAllListener(delegate {
            GA.OnBuyRanger(true);
        });
        AddOnUseCrystalListener(GA.OnUseRangerCrystal);
    }

    /// <summary>
    /// Example: rangerTitle T and rangerPrice P give T, a line break, then for P; the all-rangers
    /// label follows the same pattern.
    /// </summary>
    public void SetOffer(string rangerName, string rangerTitle, string rangerPrice, string allRangerTitle,
        string allRangerPrice) {
        offerText.text = string.Format(offerFormat, rangerName);
        unlockRangerText.text = string.Format(unlockFormat, rangerTitle, rangerPrice);
        unlockAllText.text = string.Format(unlockFormat, allRangerTitle, allRangerPrice);
    }

    /// <summary>
    /// Listeners accumulate; each call adds another handler without removing earlier ones.
    /// </summary>
    public void AddOnBuyRangerListener(UnityEngine.Events.UnityAction listener) {
        buyRangerButton.onClick.AddListener(listener);
    }

    public void AddOnBuyAllListener(UnityEngine.Events.UnityAction listener) {
        buyAllButton.onClick.AddListener(listener);
    }

    public void AddOnUseCrystalListener(UnityEngine.Events.UnityAction listener) {
        useCrystalButton.onClick.AddListener(listener);
    }
}
