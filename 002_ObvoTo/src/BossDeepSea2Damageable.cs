/*
 * Handles damage for BossDeepSea2: knockback is ignored, hits cause a hit state only when the boss
 * is neither in its special nor has its target sighted, and death records whether the player
 * killed it.
 */
using UnityEngine;

internal class BossDeepSea2Damageable : EnemyDamageable { 
	
	private BossDeepSea2 boss;

	protected override void Start() {
		base.Start ();
		boss = (BossDeepSea2) entity;
	}
	
	protected override void DoKnockback(GameEntity hitter, bool stun, float force) {
		//dalam fase special tidak melakukan knockback
		//solusi : do nothing
	}

    protected override void DoHit(GameEntity hitter)
    {
		if(!boss.IsDelayRange && !boss.IsTargetSighted)
		{
			if(hitter == null)
			{
				hitter = GameManager.Instance.Character;
			}
			
			// Hitter is set only for the state change and cleared right after; a null hitter is
			// credited to the player character.
			boss.Hitter = hitter;
			boss.GetFSM() .ChangeState(boss.HitState);
			boss.Hitter = null;
		}
	}
	
    protected override void DoDie(GameEntity killer)
    {
		boss.KilledByRanger = killer == null || killer.CompareTag("Player");
		boss.Hitter = null;
        boss.GetFSM().ChangeState(new EnemyDieState());
	}
}
