/*
 * Passes damage on a boss part to its linked boss: a hit puts the boss in its hit state, and death
 * hides the part before base handling.
 */
using UnityEngine;

internal class BossPartDamageable : BossDamageable
{
	public EnemyBoss LinkedBoss
	{
		set
		{
			entity = value;
		}
	}

	protected override void DoHit(GameEntity hitter)
	{
		boss.Hitter = null;
		boss.GetFSM().ChangeState(boss.HitState);
	}

	protected override void DoKnockback(GameEntity hitter, bool stun, float force)
	{
	}

	protected override void DoDie(GameEntity killer)
	{
		gameObject.SetActive(false);
		base.DoDie(killer);
	}
}
