/// <summary>
/// Immutable pair of an item type and its count.
/// </summary>
struct RewardItem
{
	public readonly ItemType Type;
	public readonly int Count;

	public RewardItem(ItemType type, int count)
	{
		Type = type;
		Count = count;
	}
}
