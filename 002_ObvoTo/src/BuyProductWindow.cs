/*
 * Shared base for store windows that list products as rows under ScrollRect/Content. Awake binds
 * each row's texts and buy button by child order, and each time the window enters, the rows are
 * filled from store details looked up through the subclass's GetProductID, so row order and index
 * mapping must agree. A buy click asks IAPManager to purchase, waits until its request ends, hides
 * the window and shows a result message that reopens the window as a popup once dismissed. InitIAP
 * must supply both services before the window is entered or a button pressed.
 */
using System;
using System.Collections;
using ObvoTo.IAP;
using ObvoTo.UI;
using UnityEngine;
using UnityEngine.UI;

abstract class BuyProductWindow : ORWindow {
    private Text[] nameTexts;
    private Text[] descTexts;
    private Text[] priceTexts;
    private GameIAP gameIAP;
    private IAPManager iapManager;

    protected abstract string GetProductID(int idx);

    protected GameIAP Iap {
        get { return gameIAP; }
    }

    public void InitIAP(GameIAP gameIAP, IAPManager iapManager) {
        this.gameIAP = gameIAP;
        this.iapManager = iapManager;
    }

    protected override void Awake() {
        base.Awake();

        var content = GetContentTransform().Find("ScrollRect/Content");
        // One array entry per row child; each row needs NameText, DescText, PriceText and
        // BuyButton children.
        int n = content.childCount;
        nameTexts = new Text[n];
        descTexts = new Text[n];
        priceTexts = new Text[n];
        int i = 0;
        foreach(Transform child in content) {
            nameTexts[i] = child.Find("NameText").GetComponent<Text>();
            descTexts[i] = child.Find("DescText").GetComponent<Text>();
            priceTexts[i] = child.Find("PriceText").GetComponent<Text>();
            // Copies i so each click handler keeps its own row index instead of sharing the loop
            // counter.
            int idx = i;
            child.Find("BuyButton").GetComponent<Button>().onClick.AddListener(()=>OnBuy(idx));

            i++;
        }
    }

    void UpdateItems() {
        for (int i = 0; i < nameTexts.Length; i++) {
            var detail = gameIAP.GetDetails(GetProductID(i));
            // Rows without store details keep whatever text they already show.
            if (detail != null) {
                string name = detail.Title;
                // Removes a fixed parenthesised suffix from the store title before display.
                name = name.Replace("(Own Super Squad)", string.Empty);
                nameTexts[i].text = name;
                descTexts[i].text = detail.Description;
                priceTexts[i].text = detail.Price;
            }
        }
    }

    protected virtual void OnBuy(int idx) {
        string productID = GetProductID(idx);
        StartCoroutine(CPurchase(productID));
    }

    IEnumerator CPurchase(string productID) {
        // Requesting is polled once per frame, and Success is read only after the request has
        // finished.
        iapManager.PurchaseProduct(productID);
        while(iapManager.Requesting) yield return null;
        SetVisible(false);
        if (iapManager.Success) {
            // Whatever the outcome, the window comes back as a popup when the message is
            // dismissed.
            UIManager.ShowMessage("Purchase Success.", delegate {
                UIManager.ShowPopupWindow(this);
            });
        }
        else {
            UIManager.ShowMessage("Purchase Failed.", delegate {
                UIManager.ShowPopupWindow(this);
            });
        }
    }

    /// <summary>
    /// Texts are refreshed on every entry, after the base enter finishes.
    /// </summary>
    protected override System.Collections.IEnumerator CEnter() {
        yield return StartCoroutine(base.CEnter());
        UpdateItems();
    }
}
