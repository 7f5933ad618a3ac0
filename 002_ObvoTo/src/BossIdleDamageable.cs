/*
 * Handles damage for a boss: knockback is ignored, the hit state is entered only while
 * IsDelayRange is false, and a null or Player-tagged killer counts as a kill by the ranger.
 */
using UnityEngine;

internal class BossIdleDamageable : EnemyDamageable { 
	
	private EnemyBoss boss;
	protected override void Start() {
		base.Start ();
		boss = (EnemyBoss) entity;
	}
	
	protected override void DoKnockback(GameEntity hitter, bool stun, float force) {
		//dalam fase special tidak melakukan knockback
		//solusi : do nothing
	}
	
	protected override void DoHit(GameEntity hitter) {
		if(!boss.IsDelayRange)
		{
			boss.GetFSM() .ChangeState(boss.HitState);
		}
	}
	
	protected override void DoDie(GameEntity killer) {
		boss.KilledByRanger = killer == null || killer.CompareTag("Player");
		
		boss.GetFSM().ChangeState(new EnemyDieState());
	}
}
