/*
 * Handles damage for BossPark2: there is no knockback, the hit reaction plays only while the boss
 * is not Invincible, and death always goes through a fresh EnemyDieState.
 */
using UnityEngine;

internal class BossPark2Damageable : BossDamageable
{

	protected override void DoKnockback(GameEntity hitter, bool stun, float force)
	{

	}

	protected override void DoHit(GameEntity hitter)
	{
		if (!boss.Invincible)
		{
			boss.GetFSM().ChangeState(boss.HitState);
		}
	}

	protected override void DoDie(GameEntity killer)
	{
		// A null killer also counts as killed by the ranger.
		boss.KilledByRanger = killer == null || killer.CompareTag("Player");
		boss.Hitter = null;
		boss.GetFSM().ChangeState(new EnemyDieState());
	}
}
