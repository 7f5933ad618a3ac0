/*
 * Damage handling for static enemies: knockback becomes a stun or a hit, and a hit reaction plays
 * only when Random.Range(-1, 1) returns -1, about half the time.
 */
using UnityEngine;

class StaticEnemyDamageable : EnemyDamageable
{
    public StaticEnemyDamageable()
    {
    }

    protected override void DoKnockback(GameEntity hitter, bool stun, float force)
    {
        if (stun)
        {
			enemy.GetFSM().ChangeState(enemy.StunState);
		}
        else
        {
            DoHit(hitter);
        }
    }

    protected override void DoHit(GameEntity hitter)
    {
		int rand = Random.Range(-1, 1);
		if (rand < 0)
        {
			// Get hit
			base.DoHit(hitter);
        }
    }
}
