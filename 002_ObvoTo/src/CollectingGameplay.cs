/// <summary>
/// Timed collecting level: each pickup of a quest item by the active ranger counts one, and the
/// level is won once every quest item has reached its needed count. Running out of time loses.
/// </summary>
class CollectingGameplay : TimeTrialGameplay
{
	protected QuestItem[] quests;
	private int nQuestCompleted;

	public CollectingGameplay(GameLevel lv, QuestItem[] questItems) : base(lv)
	{
		// QuestItem is a struct, so progress is kept in this copy.
		quests = (QuestItem[])questItems.Clone();
		GetItem += OnGetItem;
	}

	private void OnGetItem(Collectible item) {
		for (int i = 0; i < quests.Length; i++) {
			if (quests [i].Type == item.Type) {
				// Add runs on the array element in place; true only when this goal is reached.
				if (quests [i].Add (1)) {
					nQuestCompleted++;

					if (nQuestCompleted == quests.Length) {
						OnWin ();
					}
				}
				UpdateMissionText ();
				return;
			}
		}
	}

	protected override void OnTimeTrialEnd() {
		OnLose ();
	}

	/// <summary>
	/// Lists only the goals not reached yet, with how many are still missing.
	/// </summary>
	protected override string GetMissionText() {
		string s = string.Empty;
		foreach (var q in quests) {
			if (q.Count < q.TargetCount) {
				s += "- Collect " + (q.TargetCount - q.Count) + " more " + UIManager.GetItemName(q.Type) + " (" + q.Count + "/" + q.TargetCount + ")\n";
			}
		}
		return s;
	}
}
