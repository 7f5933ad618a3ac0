/*
 * Shows the player's crystal and coin balances on a sliding panel, and opens the store windows
 * from its two buy buttons. Each buy button resolves the IAP objects once, into static fields
 * shared by every panel, then runs CShowBuyWindow. That coroutine shows a cancellable waiting
 * message and polls the product request each frame. On success it creates the window on first use,
 * registers it as a popup and shows it. Purchases then refresh the balances through OnPurchased,
 * and OnDestroy removes that subscription.
 */
using UnityEngine;
using UnityEngine.UI;
using ObvoTo.UI;
using ObvoTo.IAP;
using System.Collections;

public class CrystalCoinPanel : MonoBehaviour {
    private HorizontalAnimator hAnimator;
    private Text crystalText, coinText;
    /// <summary>
    /// Tracks the last Show or Hide call, for IsShown.
    /// </summary>
    private bool shown;

    /// <summary>
    /// Static, so the IAPProvider lookup happens once for all panels. An IAPProvider must exist in
    /// the scene when a buy button is first pressed.
    /// </summary>
    private static GameIAP gameIAP;
    private static IAPManager iapManager;
    private bool cancelRequest;

    private BuyCrystalWindow buyCrystalWindow;
    private BuyCoinWindow buyCoinWindow;

    public bool IsShown {
        get { return shown; }
    }

    private void Awake() {
        hAnimator = GetComponent<HorizontalAnimator>();
        Transform trans = transform;
        crystalText = trans.Find("CrystalLabel/Text").GetComponent<Text>();
        coinText = trans.Find("CoinLabel/Text").GetComponent<Text>();
        trans.Find("BuyCrystalButton").GetComponent<Button>().onClick.AddListener(TryAddCrystal);
        trans.Find("BuyCoinButton").GetComponent<Button>().onClick.AddListener(TryAddCoin);
    }

    public void Show() {
        UpdateCrystalCoin();
        hAnimator.Enter();
        if (!shown) {
            shown = true;
        }
    }

    public void UpdateCrystalCoin() {
        PersonalManager pm = PersonalManager.Instance;
        crystalText.text = UIManager.FormatNumber(pm.Crystals);
        coinText.text = UIManager.FormatNumber(pm.Coins);
    }

    public void Hide() {
        // The animated exit is used only while the object is active; otherwise the panel is moved
        // out without animation.
        if (gameObject.activeSelf) {
            hAnimator.Exit();
        } else {
            hAnimator.ExitNoAnim();
        }
        if (shown) {
            shown = false;
        }
    }

    private void TryAddCrystal() {
        if (gameIAP == null) {
            IAPProvider provider = FindObjectOfType<IAPProvider>();
            gameIAP = provider.GameIAP;
            iapManager = provider.IAPManager;
        }
        StartCoroutine(CShowBuyWindow(true));
    }

    private void TryAddCoin() {
        if (gameIAP == null) {
            IAPProvider provider = FindObjectOfType<IAPProvider>();
            gameIAP = provider.GameIAP;
            iapManager = provider.IAPManager;
        }
        StartCoroutine(CShowBuyWindow(false));
    }

    private IEnumerator CShowBuyWindow(bool isCrystal) {
        // Reset for each request, so a cancel from an earlier request does not abort this one.
        cancelRequest = false;
        UIManager.ShowMessage("Waiting...", CancelRequest);
        iapManager.RequestProductListings();
        while (iapManager.Requesting) {
            yield return null;
            // Checked after each frame's wait. On cancel the coroutine ends without hiding the
            // popup or opening a window.
            if (cancelRequest) {
                // Canceled!
                yield break;
            }
        }
        UIManager.HidePopup();
        if (iapManager.Success) {
            // Shows the balance a purchase credits; removed first so that it is added once.
            iapManager.OnPurchased -= OnPurchased;
            iapManager.OnPurchased += OnPurchased;
            if (isCrystal) {
                // Each window is created and registered once, then reused on later presses.
                if (buyCrystalWindow == null) {
                    GameObject go = UIManager.CreateUI("Window/BuyCrystalWindow");
                    buyCrystalWindow = go.GetComponent<BuyCrystalWindow>();
                    buyCrystalWindow.InitIAP(gameIAP, iapManager);
                    UIManager.RegisterPopupWindow(buyCrystalWindow);
                }
                UIManager.ShowPopupWindow(buyCrystalWindow);
            } else {
                if (buyCoinWindow == null) {
                    GameObject go = UIManager.CreateUI("Window/BuyCoinWindow");
                    buyCoinWindow = go.GetComponent<BuyCoinWindow>();
                    buyCoinWindow.InitIAP(gameIAP, iapManager);
                    UIManager.RegisterPopupWindow(buyCoinWindow);
                }
                UIManager.ShowPopupWindow(buyCoinWindow);
            }
        } else {
            UIManager.ShowMessage("Network Error.");
        }
    }

    private void CancelRequest() {
        cancelRequest = true;
    }

    private void OnPurchased(string productID) {
        UpdateCrystalCoin();
    }

    /// <summary>
    /// Removes the handler from the static iapManager, which would otherwise keep a reference to
    /// this destroyed panel and call it on later purchases.
    /// </summary>
    private void OnDestroy() {
        if (iapManager != null) {
            iapManager.OnPurchased -= OnPurchased;
        }
    }

    /// <summary>
    /// Closes whichever buy window is visible, checking the crystal window first. Returns false
    /// when neither was open.
    /// </summary>
    public bool CloseBuyWindow() {
        if (buyCrystalWindow != null && buyCrystalWindow.IsVisible) {
            buyCrystalWindow.Close();
            return true;
        } else if (buyCoinWindow != null && buyCoinWindow.IsVisible) {
            buyCoinWindow.Close();
            return true;
        }
        return false;
    }
}
