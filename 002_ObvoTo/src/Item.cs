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

	/// <summary>
	/// Uses one of the stack: the fruits from Strawberry to Peach heal HP and the sweets from Candy
	/// to Lollipop add Ranger Points to the special bar, by the amounts the shop describes. Returns
	/// the amount recovered.
	/// </summary>
	public int Use(OwnRanger ranger) {
		int value = RECOVERY[Type - ItemType.Strawberry];
		Quantity--;
		if (Type <= ItemType.Peach) ranger.AddHealth(value);
		else ranger.SpecialPoint += value;
		return value;
	}

	static readonly int[] RECOVERY = { 250, 500, 1000, 2000, 3000, 50, 70, 100 };
}
