/*
 * Inventory slot purchase window: row 1 sells unlocking all slots, row 0 sells the next single
 * slot chosen from the current slot count, and the all-slots panel hides once the player has more
 * than two slots.
 */
using ObvoTo.IAP;
using ObvoTo.UI;
using UnityEngine;
using UnityEngine.UI;

class BuyInventorySlotWindow : BuyProductWindow {
    private GameObject allPanel;

    protected override void Awake() {
        base.Awake();

        var content = GetContentTransform().Find("ScrollRect/Content");
        allPanel = content.Find("AllPanel").gameObject;
    }

    protected override string GetProductID(int idx) {
        GameIAP.Durable iap;
        if (idx == 1) iap = GameIAP.Durable.InventoryAll;
        else {
            // Example: 2 slots offers Inventory3, 3 slots offers Inventory4, and any other count
            // falls back to Inventory5.
            switch (PersonalManager.Instance.InventorySlotCount) {
            case 2:
                iap = GameIAP.Durable.Inventory3;
                break;
            case 3:
                iap = GameIAP.Durable.Inventory4;
                break;
            default:
                iap = GameIAP.Durable.Inventory5;
                break;
            }
        }
        return Iap.GetProductID(iap);
    }

    protected override System.Collections.IEnumerator CEnter() {
        yield return StartCoroutine(base.CEnter());
        // Runs after the base enter, so the panel state matches the slot count at each opening.
        if (PersonalManager.Instance.InventorySlotCount > 2) {
            allPanel.SetActive(false);
        }
        else {
            allPanel.SetActive(true);
        }
    }
}
