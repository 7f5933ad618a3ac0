/// <summary>
/// A collecting goal: TargetCount items of one kind.
/// </summary>
public struct QuestItem
{
	public readonly ItemType Type;
	public readonly int TargetCount;

	private int count;

	public QuestItem(ItemType item, int needed) {
		Type = item;
		TargetCount = needed;
		count = 0;
	}

	public int Count
	{
		get {
			return count;
		}
	}

	/// <summary>
	/// True only on the call that reaches TargetCount, so each goal is counted once.
	/// </summary>
	public bool Add(int val) {
		int oldCount = count;
		count += val;
		return oldCount < TargetCount && !(count < TargetCount);
	}
}
