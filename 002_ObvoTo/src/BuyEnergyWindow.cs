/*
 * Energy purchase window: rows 0 to 2 sell the three energy packs and row 3 the ad-free product,
 * and a pack purchase is refused with a message when it would push energy past 999.
 */
using ObvoTo.IAP;
using ObvoTo.UI;
using UnityEngine;
using UnityEngine.UI;

class BuyEnergyWindow : BuyProductWindow {
    protected override string GetProductID(int idx) {
        string[] iaps = {
            Iap.GetProductID(GameIAP.Consumable.Energy1),
            Iap.GetProductID(GameIAP.Consumable.Energy2),
            Iap.GetProductID(GameIAP.Consumable.Energy3),
            Iap.GetProductID(GameIAP.Durable.AdFree),
        };
        return iaps[idx];
    }

    protected override void OnBuy(int idx) {
        if (idx < 3) {
            // Energy1 + idx turns rows 0 to 2 into consecutive energy pack values; the ad-free row
            // skips this cap check.
            var energy = PersonalManager.Instance.Energy + Iap.GetEnergyValue((GameIAP.Consumable) (GameIAP.Consumable.Energy1 + idx));
            if (energy > 999) {
                UIManager.ShowMessage("You cannot buy energy anymore.");
                return;
            }
        }
        base.OnBuy(idx);
    }
}
