using UnityEngine;

/// <summary>
/// Collecting level whose quest items come from quest boxes: each box spawned carries a fifth
/// (rounded up) of an unfinished goal, and a box without a set drop never rolls a quest item.
/// </summary>
class CollectingFromBox : CollectingGameplay
{
	public CollectingFromBox(GameLevel lv, QuestItem[] items) : base(lv, items)
	{
		boxPrefab = Resources.Load<GameObject>("Prefabs/Prop/QuestWoodenBox");

		ItemType[] types = new ItemType[quests.Length];
		for (int i = 0; i < types.Length; i++) {
			types [i] = quests [i].Type;
		}
		QuestWoodenBox.SetQuestItem (types);

		WaveStarted += OnWaveStarted;
	}

	/// <summary>
	/// Drops a box on each marker under the "QuestSpawn" object (QuestBoxLoader's layout), if the
	/// scene has one, as far as free box slots allow.
	/// </summary>
	private void OnWaveStarted(int wave) {
		WaveStarted -= OnWaveStarted;
		GameObject questSpawn = GameObject.FindWithTag("QuestSpawn");
		if (questSpawn != null) {
			foreach (Transform t in questSpawn.transform) {
				SpawnBox (t.position);
			}
		}
	}

	protected override WoodenBox SpawnBox(Vector3 pos) {
		WoodenBox box = base.SpawnBox (pos);
		if (box != null) {
			foreach (var q in quests) {
				if (q.Count < q.TargetCount) {
					((QuestWoodenBox)box).SetDropItem (q.Type, (q.TargetCount + 4) / 5);
					break;
				}
			}
		}
		return box;
	}
}
