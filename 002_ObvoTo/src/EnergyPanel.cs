/*
 * Displays the energy count and the refill countdown, keeping both current through EnergyManager's
 * static events, and opens the energy store from its add button. Start fills the texts at once and
 * subscribes; OnDestroy unsubscribes. The buy flow matches CrystalCoinPanel's: a cancellable
 * waiting message and polling of the product request, then either a lazily created, registered
 * popup window or a network error message.
 */
using UnityEngine;
using UnityEngine.UI;
using ObvoTo.IAP;
using System.Collections;

public class EnergyPanel : MonoBehaviour {
    private Text countText, timerText;
    private PersonalManager personalManager;

    /// <summary>
    /// Static and resolved on the first add press. These are shared by every EnergyPanel but are
    /// separate from CrystalCoinPanel's fields.
    /// </summary>
    private static GameIAP gameIAP;
    private static IAPManager iapManager;
    private bool cancelRequest;

    private BuyEnergyWindow buyEnergyWindow;

    private void Awake() {
        RectTransform rt = GetComponent<RectTransform>();
        this.countText = rt.Find("Count").GetComponent<Text>();
        this.timerText = rt.Find("Timer").GetComponent<Text>();
        rt.Find("AddButton").GetComponent<Button>().onClick.AddListener(TryAddEnergy);
    }

    void Start() {
        // Fetched before UpdateCountText, which reads Energy from it. Both texts are filled now
        // instead of waiting for the first event.
        this.personalManager = PersonalManager.Instance;
        this.UpdateCountText();
        this.OnTimerChanged(EnergyManager.Seconds);
        EnergyManager.OnCountChanged += this.UpdateCountText;
        EnergyManager.OnTimerChanged += this.OnTimerChanged;
    }

    private void UpdateCountText() {
        this.CountText = this.personalManager.Energy.ToString();
    }

    private void OnTimerChanged(int secondsLeft) {
        this.TimerText = UIManager.FormatTime(secondsLeft);
    }

    private string CountText {
        set {
            this.countText.text = value;
        }
    }

    private string TimerText {
        set {
            this.timerText.text = value;
        }
    }

    private void OnDestroy() {
        // The events are static, so without this they would keep invoking this panel after it is
        // destroyed.
        EnergyManager.OnCountChanged -= this.UpdateCountText;
        EnergyManager.OnTimerChanged -= this.OnTimerChanged;
    }

    private void TryAddEnergy() {
        if (gameIAP == null) {
            IAPProvider provider = FindObjectOfType<IAPProvider>();
            gameIAP = provider.GameIAP;
            iapManager = provider.IAPManager;
        }
        StartCoroutine(CShowBuyEnergyWindow());
    }

    private IEnumerator CShowBuyEnergyWindow() {
        // Cleared for each request, so an old cancel cannot abort this one.
        cancelRequest = false;
        UIManager.ShowMessage("Waiting...", CancelRequest);
        iapManager.RequestProductListings();
        while (iapManager.Requesting) {
            yield return null;
            // A cancel ends the coroutine right after that frame's wait, without opening a window.
            if (cancelRequest) {
                // Canceled!
                yield break;
            }
        }
        UIManager.HidePopup();
        if (iapManager.Success) {
            if (buyEnergyWindow == null) {
                GameObject go = UIManager.CreateUI("Window/BuyEnergyWindow");
                buyEnergyWindow = go.GetComponent<BuyEnergyWindow>();
                buyEnergyWindow.InitIAP(gameIAP, iapManager);
                UIManager.RegisterPopupWindow(buyEnergyWindow);
            }
            UIManager.ShowPopupWindow(buyEnergyWindow);
        } else {
            UIManager.ShowMessage("Network error.");
        }
    }

    private void CancelRequest() {
        cancelRequest = true;
    }
}
