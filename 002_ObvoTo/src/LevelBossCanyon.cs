/*
 * Runs a canyon boss fight. It spawns the boss and then runs two looping coroutines that add cacti
 * and porcupines while the game is playing. Both loops are held under a shared cap of four active
 * enemies. The boss's stinger is added to targeting and melee results, but only while the boss is
 * alive and punchable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class LevelBossCanyon : BossMiniGame
{
	private const int maxCactus = 2;
	private const float cactusDelay = 10f;
	private const float borerinaDelay = 8f;
	private const int maxBorerina = 3;

	private BossCanyon2 boss;
	private int ammoDelay;

	private EnemyType cactusType;

	public LevelBossCanyon(RangerType[] rangerTypes, bool hardMode) : base(rangerTypes, true, true, hardMode)
	{
		autoSpawnAmmo = true;
		autoSpawnBox = true;
		maxEnemyCount = 4;
		// The choice of hard or normal cactus is made once here and used by every cactus spawn.
		cactusType = hardMode ? EnemyType.CactusHard : EnemyType.Cactus;
	}

	protected override EnemyBoss SpawnBoss() {
		GameObject go = Resources.Load<GameObject> ("Prefabs/Enemy/Boss/BossCanyon2");
		GameObject go2 = (GameObject)Object.Instantiate (go);
		boss = go2.GetComponent<BossCanyon2>();
		boss.SpawnVortex = true;
		boss.Parent = enemyManagerTransform;
		boss.Spawn (-1, go.transform.position);

		return boss;
	}

	protected override IEnumerator CMiniGame() {
		// Waiting one frame comes before both spawn loops start, and each loop then spawns at once
		// before waiting its delay.
		yield return null;

		StartCoroutine (CSpawnCactus ());
		StartCoroutine (CSpawnBoredom ());
	}

	private IEnumerator CSpawnCactus() {
		while (gameManager.Playing) {
			SpawnCactus ();
			yield return new WaitForSeconds (cactusDelay);
		}
	}

	private IEnumerator CSpawnBoredom() {
		while (gameManager.Playing) {
			SpawnBoredom ();
			yield return new WaitForSeconds (borerinaDelay);
		}
	}

	private void SpawnCactus() {
		// The int overload gives 100 to 299, so dividing by 100 yields 1 or 2 cacti.
		int cactusCount = Random.Range (100, 300) / 100;

		// The count is trimmed to fit the cap. With 3 active and 2 rolled, only 1 is spawned; with
		// 4 active it becomes 0 and the method returns.
		if (ActiveEnemyCount + cactusCount >= maxEnemyCount) {
			cactusCount = maxEnemyCount - ActiveEnemyCount;
		}
		if (cactusCount == 0) {
			return;
		}

		// A shuffled copy of the spawn points is taken, and the first cactusCount entries are
		// used, so the cacti in one call take different entries.
		List<Vector3> spawnPositions = new List<Vector3> (enemySpawnPos);
		int count = spawnPositions.Count;
		for (int i = 2; i < count; i++) {
			int j = Random.Range(0, i);
			Vector3 temp = spawnPositions [j];
			spawnPositions [j] = spawnPositions [i];
			spawnPositions [i] = temp;
		}
		if (cactusCount > count) {
			cactusCount = count;
		}
		for (int i = 0; i < cactusCount; i++) {
			SpawnEnemyScatter (cactusType, spawnPositions [i]);
		}
	}

	private void SpawnBoredom() {
		// This rolls 1 to 3. Unlike cacti, the batch is not trimmed: it is skipped whole if it
		// would pass the cap.
		int borerinasCount = Random.Range (1, 4);

		if (ActiveEnemyCount + borerinasCount > maxEnemyCount) {
			return;
		}

		for (int i = 0; i < borerinasCount; i++) {
			SpawnEnemyScatter (EnemyType.BoredPorcupine, enemySpawnPos[Random.Range(0, enemySpawnPos.Length)]);
		}
	}

	public override TargetInfo GetClosestEnemy(Vector3 pos, float sqRadius) {
		TargetInfo ret = base.GetClosestEnemy (pos, sqRadius);
		// The stinger only replaces the base result if it is closer. With no base hit, it must lie
		// inside sqRadius. With a base hit at 50, a stinger at 30 wins and one at 60 does not.
		if (boss != null && boss.Health > 0 && boss.IsPunchable) {
			GameEntity ge = boss.Stinger;
			float sqDis = GameUtil.GetSqDistance (pos, ge.Position);
			if (ret.entity == null) {
				if (sqDis < sqRadius) {
					ret = new TargetInfo (ge, sqDis);
				}
			} else {
				if (sqDis < ret.sqDistance) {
					ret = new TargetInfo (ge, sqDis);
				}
			}
		}
		
		return ret;
	}

	protected override TargetInfo GetClosestEnemyForward(Vector3 pos, float sqRadius, Vector3 forward) {
		TargetInfo ret = base.GetClosestEnemyForward (pos, sqRadius, forward);
		if (boss != null && boss.Health > 0 && boss.IsPunchable) {
			GameEntity ge = boss.Stinger;
			Vector3 bossPos = ge.Position;
			float sqDis = GameUtil.GetSqDistance (pos, bossPos);
			if (ret.entity == null) {
				// The stinger must pass the same forward test as the enemies found by the base
				// search.
				if (sqDis < sqRadius && IsForward (pos, bossPos, forward)) {
					ret = new TargetInfo (ge, sqDis);
				}
			} else {
				if (sqDis < ret.sqDistance && IsForward (pos, bossPos, forward)) {
					ret = new TargetInfo (ge, sqDis);
				}
			}
		}

		return ret;
	}

	public override GameEntity[] GetMeleeableEnemies(OwnRanger caller) {
		// The caller is not used. The stinger is appended as one extra entry after the other
		// enemies.
		GameEntity[] otherEnemies = GetMeleeableEnemies ();
		GameEntity[] retVal;
		if (boss != null && boss.Health > 0 && boss.IsPunchable) {
			int length = otherEnemies.Length;
			retVal = new GameEntity[length + 1];
			System.Array.Copy (otherEnemies, 0, retVal, 0, length);
			retVal [length] = boss.Stinger;
		} else {
			retVal = otherEnemies;
		}
		return retVal;
	}
}
