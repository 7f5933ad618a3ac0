/*
 * Runs a jungle boss fight with no extra spawning, where the boredoms split from the boss are the
 * other targets. SpawnBoss takes that list from the boss, and both the LastEnemy property and the
 * targeting depend on it. Targeting picks the nearest active, living split boredom and then lets
 * the boss take over if it is closer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class LevelBossJungle : BossMiniGame
{
	private BossJungle2 boss;
	private List<Enemy> splitBoredoms;

	public LevelBossJungle(RangerType[] rangerTypes, bool hardMode) : base(rangerTypes, true, true, hardMode)
	{
		autoSpawnAmmo = true;
		autoSpawnBox = false;
	}

	public override bool LastEnemy
	{
		get {
			// splitBoredoms is null until SpawnBoss runs, and the property reports the last enemy
			// once that list is empty.
			return splitBoredoms.Count == 0;
		}
	}

	protected override EnemyBoss SpawnBoss() {
		GameObject go = Resources.Load<GameObject> ("Prefabs/Enemy/Boss/BossJungle2");
		GameObject go2 = (GameObject)Object.Instantiate (go);
		boss = go2.GetComponent<BossJungle2>();
		boss.SpawnVortex = true;
		boss.Parent = enemyManagerTransform;
		boss.Spawn (-1, go.transform.position);

		splitBoredoms = boss.GetBoredoms ();

		return boss;
	}

	protected override IEnumerator CMiniGame() {
		yield break;
	}

	public override TargetInfo GetClosestEnemy(Vector3 pos, float sqRadius) {
		TargetInfo ret;

		// Starting at 10000 means a boredom at 10000 or farther is never picked, even inside
		// sqRadius. If none is picked, the distance stays at 10000.
		float exDist = 10000f;
		if (splitBoredoms.Count > 0) {
			GameEntity ge = null;
			foreach (var each in splitBoredoms) {
				if (each.gameObject.activeSelf) {
					if (each.Health > 0) {
						float sqDis = GameUtil.GetSqDistance (pos, each.Position);
							if (sqDis < sqRadius) {
								if (sqDis < exDist) {
									ge = each;
									exDist = sqDis;
								}
							}
					}
				}
			}
			ret = new TargetInfo(ge, exDist);
		} else {
			ret = new TargetInfo(null, 10000);
		}

		// The boss is measured at its DamageablePosition. It wins if no boredom was picked and it
		// lies inside sqRadius, or if it is closer than the boredom that was picked.
		if (boss != null && boss.Health > 0) {
			float sqDis = GameUtil.GetSqDistance (pos, boss.DamageablePosition);
			if (ret.entity == null) {
				if (sqDis < sqRadius) {
					ret = new TargetInfo (boss, sqDis);
				}
			} else {
				if (sqDis < ret.sqDistance) {
					ret = new TargetInfo (boss, sqDis);
				}
			}
		}
	
		return ret;
	}
	
	protected override TargetInfo GetClosestEnemyForward(Vector3 pos, float sqRadius, Vector3 forward) {
		TargetInfo ret;
		float exDist = 10000f;

		if (splitBoredoms.Count > 0) {
			GameEntity ge = null;
			foreach (var each in splitBoredoms) {
				if (each.gameObject.activeSelf) {
					if (each.Health > 0) {
						Vector3 pos2 = each.Position;
						float sqDis = GameUtil.GetSqDistance (pos, pos2);
						// A boredom counts only if it is inside sqRadius, nearer than the best so
						// far, and in front along forward.
						if (sqDis < sqRadius && sqDis < exDist && IsForward(pos, pos2, forward)) {
								ge = each;
								exDist = sqDis;
						}
					}
				}
			}
			ret = new TargetInfo(ge, exDist);
		} else {
			ret = new TargetInfo(null, 10000);
		}
		
		if (boss != null && boss.Health > 0) {
			Vector3 bossPos = boss.DamageablePosition;
			float sqDis = GameUtil.GetSqDistance (pos, bossPos);
			if (ret.entity == null) {
				if (sqDis < sqRadius && IsForward(pos, bossPos, forward)) {
					ret = new TargetInfo (boss, sqDis);
				}
			} else {
				if (sqDis < ret.sqDistance && IsForward(pos, bossPos, forward)) {
					ret = new TargetInfo (boss, sqDis);
				}
			}
		}
		
		return ret;
	}
}
