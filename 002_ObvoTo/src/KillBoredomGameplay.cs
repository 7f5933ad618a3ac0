/*
 * Sets up a timed level with one kill quest per enemy type, won once every quest reaches its
 * target and lost on timeout. Each death is matched to a quest by type, which advances that
 * quest's counter and redraws the mission text.
 */
using UnityEngine;

class KillBoredomGameplay : TimeTrialGameplay
{
	protected QuestBoredom[] quests;
	private int nQuestCompleted;

	public KillBoredomGameplay(GameLevel lv, QuestBoredom[] questBoredoms) : base(lv)
	{
		// Copying the values keeps later quest progress out of the caller's array.
		quests = new QuestBoredom[questBoredoms.Length];
		for (int i = 0; i < quests.Length; i++) {
			quests [i] = questBoredoms [i];
		}
		EnemyDeadHandler = OnEnemyDead;
	}

	public override bool LastEnemy
	{
		get {
			return IsWaveSpawned && ActiveEnemyCount == 1;
		}
	}

	private void OnEnemyDead(Enemy e) {
		int index = GetIndex (e.Type);
		if (index >= 0) {
			// Calling Add on the array element changes the stored struct itself, so progress is
			// kept. It returns true only on the kill that crosses the target, so each quest counts
			// toward nQuestCompleted once.
			if (quests [index].Add (1)) {
				nQuestCompleted++;

				if (nQuestCompleted == quests.Length) {
					OnWin ();
				}
			}
			UpdateMissionText ();
		}
	}

	private int GetIndex(EnemyType type) {
		// The first quest with a matching type wins, so a repeated type is only ever tracked in
		// its first entry.
		for (int i = 0; i < quests.Length; i++) {
			if (quests [i].Type == type) {
				return i;
			}
		}
		return -1;
	}

	protected override void OnTimeTrialEnd() {
		OnLose ();
	}

	protected override string GetMissionText() {
		string s = string.Empty;
		foreach (var q in quests) {
			s += "- Kill " + q.TargetCount + " " + UIManager.GetBoredomName(q.Type) + " (" + q.Count + "/" + q.TargetCount + ")\n";
		}
		return s;
	}
}

struct QuestBoredom
{
	public readonly EnemyType Type;
	public readonly int TargetCount;

	private int count;

	public QuestBoredom(EnemyType type, int targetCount) {
		Type = type;
		TargetCount = targetCount;
		count = 0;
	}

	public int Count
	{
		get {
			return count;
		}
	}

	/// <summary>
	/// Returns true only when count moves from below TargetCount to at or above it. With
	/// TargetCount 3, going from 2 to 3 returns true, and going from 3 to 4 returns false.
	/// </summary>
	public bool Add(int val) {
		int oldCount = count;
		count += val;
		return oldCount < TargetCount && !(count < TargetCount);
	}
}
