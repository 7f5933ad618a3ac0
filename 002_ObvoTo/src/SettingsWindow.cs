/*
 * Settings window with credits, rate-the-app and restore-purchase buttons. The credits popup is
 * built on first use, its link buttons wired and the window registered once, then reused.
 * Restoring first fetches store listings, showing a cancellable Waiting message while it polls
 * each frame, then reports whether any purchase was restored or that the network failed.
 */
using UnityEngine;
using System.Collections;
using ObvoTo.UI;
using UnityEngine.UI;
using UnityEngine.Events;

class SettingsWindow : ORWindow
{
    /// <summary>
    /// Static, so the scene's IAPProvider is looked up once and shared by all settings windows;
    /// these are separate from the fields of the same name in LevelWindow.
    /// </summary>
    private static GameIAP gameIAP;
    private static ObvoTo.IAP.IAPManager iapManager;
    private ORWindow creditsWindow;
    private bool cancelRequest;

    protected override void Awake()
    {
        base.Awake();

        var creditsButton = GetContent<Button>("CreditsButton");
        creditsButton.onClick.AddListener(ShowCredits);

        var rateUsButton = GetContent<Button>("RateUsButton");
        rateUsButton.onClick.AddListener(SocialManager.RateApp);
        var restorePurchaseButton = GetContent<Button>("RestorePurchaseButton");
        restorePurchaseButton.onClick.AddListener(TryRestorePurchase);
    }

    private void ShowCredits()
    {
        if (creditsWindow == null)
        {
            var obj = UIManager.CreateUI("Window/CreditsWindow");

            var contentTr = obj.transform.Find("Content");

            var fbButton = contentTr.Find("FacebookButton").GetComponent<Button>();
            fbButton.onClick.AddListener(() => Application.OpenURL("http://facebook.com/examplestudio"));

            var twitterButton = contentTr.Find("TwitterButton").GetComponent<Button>();
            twitterButton.onClick.AddListener(() => Application.OpenURL("http://twitter.com/examplestudio"));

            var ownButton = contentTr.Find("OwnButton").GetComponent<Button>();
            ownButton.onClick.AddListener(() => Application.OpenURL("http://studio.example"));

            // Uses the plain ORWindow component, so the credits window gets the shared open and
            // close animation.
            creditsWindow = obj.GetComponent<ORWindow>();
            UIManager.RegisterPopupWindow(creditsWindow);
        }
        UIManager.ShowPopupWindow(creditsWindow);
    }

    private void TryRestorePurchase()
    {
        if (gameIAP == null)
        {
            IAPProvider iapProvider = FindObjectOfType<IAPProvider>();
            gameIAP = iapProvider.GameIAP;
            iapManager = iapProvider.IAPManager;
        }

        StartCoroutine(CRestorePurchase());
    }

    /// <summary>
    /// A cancel ends the coroutine right away, without hiding the popup or reporting a result.
    /// </summary>
    private IEnumerator CRestorePurchase()
    {
        cancelRequest = false;
        UIManager.ShowMessage("Waiting...", CancelRequest);

        iapManager.RequestProductListings();

        while (iapManager.Requesting)
        {
            yield return null;

            if (cancelRequest)
            {
                yield break;
            }
        }

        UIManager.HidePopup();

        if (iapManager.Success)
        {
            // The result of RestoreAllPurchases only picks the message: true means something was
            // restored.
            if (gameIAP.RestoreAllPurchases())
            {
                UIManager.ShowMessage("All purchase has been restored.", null);
            }
            else
            {
                UIManager.ShowMessage("You don't have any purchase to be restored.", null);
            }
        }
        else
        {
            UIManager.ShowMessage("Network error.", null);
        }
    }

    private void CancelRequest()
    {
        cancelRequest = true;
    }
}
