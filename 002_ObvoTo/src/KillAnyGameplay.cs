/*
 * Sets up a timed level that is won once the shared kill counter reaches the target given to the
 * constructor and lost when the time trial runs out, refreshing the mission text on every kill.
 */
using UnityEngine;

class KillAnyGameplay : TimeTrialGameplay
{
	private readonly int targetKillCount;

	public KillAnyGameplay(GameLevel lv, int killCount) : base(lv)
	{
		targetKillCount = killCount;
		EnemyDeadHandler = OnEnemyDead;
	}

	public override bool LastEnemy
	{
		get {
			return IsWaveSpawned && ActiveEnemyCount == 1;
		}
	}

	private void OnEnemyDead(Enemy e) {
		UpdateMissionText ();
		if (enemyKillCount >= targetKillCount) {
			OnWin();
		}
	}

	protected override void OnTimeTrialEnd() {
		OnLose ();
	}

	protected override string GetMissionText() {
		return "- Kill " + targetKillCount + " Boredoms (" + enemyKillCount + "/" + targetKillCount + ")";
	}
}
