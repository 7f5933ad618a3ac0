/*
 * Maps the four store rows of the coin purchase window, by row index, to the three coin packs and
 * then the ad-free product.
 */
using ObvoTo.IAP;
using ObvoTo.UI;
using UnityEngine;
using UnityEngine.UI;

class BuyCoinWindow : BuyProductWindow {
    protected override string GetProductID(int idx) {
        string[] iaps = {
            Iap.GetProductID(GameIAP.Consumable.Coin1),
            Iap.GetProductID(GameIAP.Consumable.Coin2),
            Iap.GetProductID(GameIAP.Consumable.Coin3),
            Iap.GetProductID(GameIAP.Durable.AdFree),
        };
        return iaps[idx];
    }
}
