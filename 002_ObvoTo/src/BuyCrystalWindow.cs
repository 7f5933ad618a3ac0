/*
 * Maps rows 0 to 2 of the crystal purchase window to the three crystal packs and row 3 to the
 * ad-free product; any other index throws.
 */
using ObvoTo.IAP;
using ObvoTo.UI;
using UnityEngine;
using UnityEngine.UI;

class BuyCrystalWindow : BuyProductWindow {
    protected override string GetProductID(int idx) {
        string[] iaps = {
            Iap.GetProductID(GameIAP.Consumable.Crystal1),
            Iap.GetProductID(GameIAP.Consumable.Crystal2),
            Iap.GetProductID(GameIAP.Consumable.Crystal3),
            Iap.GetProductID(GameIAP.Durable.AdFree),
        };
        return iaps[idx];
    }
}
