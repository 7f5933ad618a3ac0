/*
 * Sets up a wave level in which enemies are retuned as they spawn: ranged enemies fight only from
 * range, summoners stop seeing and stay at a fixed depth, and all others see far. Item drops are
 * switched off for every enemy, and each death drops at a random spot.
 */
using UnityEngine;

class KillRangeGameplay : ClearWaveGameplay
{
	private float summonZ;

	public KillRangeGameplay(GameLevel lv) : base(lv)
	{
		// 소환물 값을 먼저 받아놓는다
		GameObject tmp = GameObject.FindGameObjectWithTag("SlaveSpawn");
		// The z of the object tagged SlaveSpawn is read once here, and every summoner is later
		// pinned to it.
		summonZ = tmp.transform.position.z;

		// The flag is static on Enemy, so this setting carries past this level.
		Enemy.ItemDrop = false;
		EnemyDeadHandler = OnEnemyDead;
		EnemySpawned += OnEnemySpawned;
	}

	public override bool LastEnemy
	{
		get {
			return IsWaveSpawned && ActiveEnemyCount == 1;
		}
	}

	private void OnEnemySpawned(Enemy e) {
		if (e.IsRange) {
			EnemyRange er = (EnemyRange)e;
			// A squared distance is never negative, so a value of -1 is never reached and melee is
			// switched off. The range of 400 squared means 20 units.
			e.MeleeSqDistance = -1;
			er.RangeSqDistance = 400;
			if (er.RangeCooldown > 0) { // 사거리 공격의 쿨다운이 0보다 크면 좁혀준다
				int cd = 5;
				er.RangeCooldown = cd;
				er.RangeDelay = cd;
			}
		} else if (e is EnemySummoner) {
			e.SqSightRadius = 0;

			// 소환자는 위치를 고정시킨다
			EnemySummoner summoner = (EnemySummoner)e;
			Vector3 pos = summoner.SummonPos;
			pos.z = summonZ;
			summoner.SummonPos = pos;
		} else {
			e.SqSightRadius = 3000;
		}
	}

	private void OnEnemyDead(Enemy e) {
		// A random entry of otherSpawnPos is chosen, with the upper bound of Random.Range
		// excluded.
		e.TryDrop (otherSpawnPos[Random.Range(0, otherSpawnPos.Length)]);
	}
}
