using System;
using System.Linq;
using Billing;
using ObvoTo.IAP;

/// <summary>
/// The game's products: their store ids, what each credits to PersonalManager once the store answers
/// paid, and restoring the durables the store reports as owned.
/// </summary>
public class GameIAP {
    public enum Consumable {
        Coin1, Coin2, Coin3,
        Crystal1, Crystal2, Crystal3,
        Energy1, Energy2, Energy3,
    }

    /// <summary>
    /// One ranger's product has that RangerType's value, since ChangeRangerWindow casts one to the other.
    /// </summary>
    public enum Durable {
        Tako = (int) RangerType.Tako,
        Pinat = (int) RangerType.Pinat,
        Tarra = (int) RangerType.Tarra,
        Jasteen = (int) RangerType.Jasteen,
        Towa = (int) RangerType.Towa,
        AdFree = 100,
        AllRangers,
        InventoryAll,
        Inventory3,
        Inventory4,
        Inventory5,
    }

    /// <summary>
    /// Store details of a listed product.
    /// </summary>
    public class ProductDetails {
        public string Title;
        public string Description;
        public string Price;
    }

    private const string idPrefix = "com.examplestudio.supersquad.";
    private static readonly int[] coinValues = { 10, 30, 100 };
    private static readonly int[] crystalValues = { 500, 1500, 5000 };
    private static readonly int[] energyValues = { 10, 50, 100 };

    private readonly IAPManager iapManager;

    public GameIAP(IAPManager iapManager) {
        this.iapManager = iapManager;
        iapManager.OnPurchased += OnPurchased;
    }

    /// <summary>
    /// Every product's id, for the store listing.
    /// </summary>
    public static string[] GetAllProductIDs() {
        return Array.ConvertAll(Enum.GetNames(typeof(Consumable)), ToID)
            .Concat(Array.ConvertAll(Enum.GetNames(typeof(Durable)), ToID)).ToArray();
    }

    private static string ToID(string name) {
        return idPrefix + name.ToLowerInvariant();
    }

    public string GetProductID(Consumable c) {
        return ToID(c.ToString());
    }

    public string GetProductID(Durable d) {
        return ToID(d.ToString());
    }

    public int GetEnergyValue(Consumable c) {
        return energyValues[c - Consumable.Energy1];
    }

    /// <summary>
    /// Null when the store gave no details for the product.
    /// </summary>
    public ProductDetails GetDetails(string productID) {
        BillingProduct p = iapManager.GetProduct(productID);
        if (p == null || p.Title == null)
            return null;
        return new ProductDetails { Title = p.Title, Description = p.Description, Price = p.Price };
    }

    /// <summary>
    /// Sets again every durable the last listing reported as owned. False when there was none.
    /// </summary>
    public bool RestoreAllPurchases() {
        bool any = false;
        foreach (Durable d in Enum.GetValues(typeof(Durable))) {
            if (Array.IndexOf(iapManager.Owned, GetProductID(d)) >= 0) {
                SetDurable(d);
                any = true;
            }
        }
        if (any)
            PersonalManager.Instance.Save();
        return any;
    }

    private void OnPurchased(string productID) {
        PersonalManager pm = PersonalManager.Instance;
        foreach (Consumable c in Enum.GetValues(typeof(Consumable))) {
            if (GetProductID(c) != productID)
                continue;
            if (c <= Consumable.Coin3) {
                pm.AddCoin(coinValues[c - Consumable.Coin1]);
            } else if (c <= Consumable.Crystal3) {
                pm.AddCrystal(crystalValues[c - Consumable.Crystal1]);
            } else {
                // Energy goes both to the saved data and to EnergyManager.
                pm.AddEnergy(GetEnergyValue(c));
                EnergyManager.IncrementEnergy(GetEnergyValue(c));
            }
        }
        foreach (Durable d in Enum.GetValues(typeof(Durable))) {
            if (GetProductID(d) == productID)
                SetDurable(d);
        }
        pm.Save();
    }

    private static void SetDurable(Durable d) {
        PersonalManager pm = PersonalManager.Instance;
        switch (d) {
        case Durable.AdFree:
            pm.AdFree = true;
            break;
        case Durable.AllRangers:
            foreach (RangerType r in Enum.GetValues(typeof(RangerType)))
                pm.UnlockRanger(r);
            break;
        case Durable.InventoryAll:
        case Durable.Inventory5:
            SetInventorySlots(5);
            break;
        case Durable.Inventory4:
            SetInventorySlots(4);
            break;
        case Durable.Inventory3:
            SetInventorySlots(3);
            break;
        default:
            pm.UnlockRanger((RangerType) d);
            break;
        }
    }

    /// <summary>
    /// Never lowers the slot count, so restoring a smaller slot product after a larger one keeps the larger.
    /// </summary>
    private static void SetInventorySlots(int count) {
        PersonalManager pm = PersonalManager.Instance;
        pm.InventorySlotCount = Math.Max(pm.InventorySlotCount, count);
    }
}
