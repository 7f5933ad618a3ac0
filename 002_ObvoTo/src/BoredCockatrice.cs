/*
 * Configures a looter enemy with a zero attack modifier. Before base.Awake it installs its own
 * looter loot and wander states; it adds no combos or drops itself.
 */
using UnityEngine;

class BoredCockatrice : EnemyLooter {
	private const int EXP = 25;
	private const float HP_MOD = 1.5f, ATK_MOD = 0, DEF_MOD = 1.5f, SPD_MOD = 2;
	
	public BoredCockatrice() {}
	 
	protected override void Awake() {
		this.status = Enemy.GetStatus(BoredCockatrice.HP_MOD, 
			BoredCockatrice.ATK_MOD, BoredCockatrice.DEF_MOD, BoredCockatrice.SPD_MOD);
		this.Experience = BoredCockatrice.EXP;
		
		Type = EnemyType.BoredCockatrice;
		KnockDashType = BoredCockatrice.KnockDash.Strong;
		sqSightRadius = 100.0f;
		lootState = new LooterLootState(this);
		wanderState = new LooterWanderState(this);

		base.Awake();
	}
}
