/*
 * Keeps a five-slot carried inventory mirrored into PersonalManager, which persists the slots and
 * the storage items they are drawn from. Only the first InventorySlotCount slots are usable, and a
 * slot with quantity 0 counts as empty. Every change is applied to both the local array and
 * PersonalManager so the two stay in step.
 */
using UnityEngine;
using UnityEngine.Events;

/*
Access from anywhere with
Inventory.Instance
for example
Inventory.Instance.GetItems();
 */
class Inventory {
    public event UnityAction<ItemType, int> RecoveryItemUsed;

    private static Inventory instance;
    private Item[] items;
    private PersonalManager personalManager;
    
    /// <summary>
    /// Copies the saved slots in order and fills the remaining slots with zero-quantity
    /// placeholders.
    /// </summary>
    public Inventory() {
        items = new Item[5];
        personalManager = PersonalManager.Instance;
        Item[] currentItems = personalManager.GetInventoryItems();
        for (int i = 0; i < currentItems.Length; i++) {
            items[i] = currentItems[i];
        }
        for (int i = currentItems.Length; i < items.Length; i++) {
            items[i] = new Item(ItemType.Strawberry, 0);
        }
    }

    /// <summary>
    /// Created lazily on first access, so PersonalManager.Instance must be ready by then.
    /// </summary>
    public static Inventory Instance {
        get {
            if (instance == null) {
                instance = new Inventory();
            }
            return instance;
        }
    }

    /// <summary>
    /// Swapping into a slot returns any non-empty previous item to storage before taking the new
    /// one out; slots beyond the unlocked count are refused with false.
    /// </summary>
    public bool Set(int idx, Item item) {
        if (idx < personalManager.InventorySlotCount) {
            if (items[idx].Quantity > 0) {
                personalManager.AddStorageItem(items[idx]);
            }
            personalManager.UseStorageItem(item);
            personalManager.SetInventoryItem(idx, item);
            items[idx] = item;
            return true;
        }
        return false;
    }

    public Item[] GetItems() {
        int slots = personalManager.InventorySlotCount;
        // Locked slots are forced empty on every read, so stale quantities in them never show.
        for (int i = slots; i < items.Length; i++) {
            items[i].Quantity = 0;
        }
        return items;
    }

    /// <summary>
    /// Returns the amount recovered, or -1 for an index outside the array, and reports the item
    /// type and amount to RecoveryItemUsed listeners.
    /// </summary>
    public int Use(int idx, OwnRanger ranger) {
        if (idx >= 0 && idx < items.Length) {
            int recovered = items[idx].Use(ranger);
            personalManager.UseInventoryItem(idx);
            if (RecoveryItemUsed != null) {
                ItemType type = items[idx].Type;
                RecoveryItemUsed(type, recovered);
            }
            return recovered;
        }
        return -1;
    }

    public ItemType GetItemType(int idx) {
        return items[idx].Type;
    }

    public bool Add(ItemType type) {
        int slots = personalManager.InventorySlotCount;
        for (int i = 0; i < slots; i++) {
            Item c = items[i];
            int q = c.Quantity;
            // First tries to stack onto a matching slot holding 1 to 4, so a stack is capped at 5
            // and a slot already at 5 is skipped.
            if (c.Type == type && q > 0 && q < 5) {
                items[i].Quantity++;
                personalManager.AddInventoryItem(i, type);
                return true;
            }
        }
        // Otherwise takes the first empty unlocked slot; when there is none, the item is not added
        // and false is returned.
        for (int i = 0; i < slots; i++) {
            Item c = items[i];
            if (c.Quantity == 0) {
                items[i] = new Item(type, 1);
                personalManager.AddInventoryItem(i, type);
                return true;
            }
        }
        return false;
    }
}
