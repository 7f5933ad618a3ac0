/*
 * Boss hit reactions: knockback only from non-rangers or rangers in ranger mode, a hit state
 * chosen by stun, delayed range and hitter, and no knock-dash.
 */
using UnityEngine;

internal class BossDamageable : EnemyDamageable
{
    protected EnemyBoss boss;

    protected override void Start()
    {
        base.Start();
        boss = (EnemyBoss)entity;
    }

    protected override void DoKnockback(GameEntity hitter, bool stun, float force)
    {
        OwnRanger ranger = hitter as OwnRanger;

        if (ranger == null || ranger.RangerMode)
        {
            // Turns the boss toward the hitter before entering knockback.
            boss.Forward = hitter.Position - boss.Position;

            EnemyKnockbackState knockbackState = boss.KnockbackState;
            knockbackState.Stun = stun;
            knockbackState.Force = force;

            boss.GetFSM().ChangeState(knockbackState);
        }
    }

    protected override void DoHit(GameEntity hitter)
    {
        if (boss.Stunned) boss.GetFSM().ChangeState(boss.HitState);
        else if (!boss.IsDelayRange)
        {
            if (hitter == null)
            {
                // The integer overload returns -1 or 0, so a hit with no hitter has a 50% chance
                // to stagger.
                int rand = Random.Range(-1, 1);

                if (rand < 0) boss.GetFSM().ChangeState(boss.HitState);
            }
            else
            {
                OwnRanger ranger = hitter as OwnRanger; //if bot --> false
                // A ranger outside ranger mode staggers the boss 40% of the time: 0 to 9, with 0
                // to 3 passing.
                if (ranger == null || ranger.RangerMode || Random.Range(0, 10) < 4)
                    boss.GetFSM().ChangeState(boss.HitState);
            }
        }
    }

    protected override void DoKnockDash(GameEntity hitter)
    {
    }
}
