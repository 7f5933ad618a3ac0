/// <summary>
/// A stack of one item kind in the storage or the inventory. A quantity of 0 is an empty slot.
/// </summary>
public class Item {
	public ItemType Type { get; set; }
	public int Quantity { get; set; }

	public Item(ItemType type, int quantity) {
		Type = type;
		Quantity = quantity;
	}
}
