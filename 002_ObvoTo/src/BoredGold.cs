/*
 * Sets up a high-health EnemyHider with zero attack and timeWait 12. GetCombos returns null, so it
 * has no melee combo; its only drop entry is a coin.
 */
using UnityEngine;

public class BoredGold : EnemyHider {
	private const int EXP = 1;
	private const float HP_MOD = 15.0f, ATK_MOD = 0, DEF_MOD = 1.5f, SPD_MOD = 2;
	
	public BoredGold() {}
	 
	protected override void Awake() {
		this.status = Enemy.GetStatus(BoredGold.HP_MOD, BoredGold.ATK_MOD, 
			BoredGold.DEF_MOD, BoredGold.SPD_MOD);
		this.Experience = BoredGold.EXP;
		
		timeWait = 12;
		
		Type = EnemyType.BoredGold;
		KnockDashType = BoredGold.KnockDash.Strong;
		sqSightRadius = 200.0f;
		base.Awake();
		
		AddDropItem(ItemType.Coin,  1, 100);
		
		SetDropBall(10, 5, 3);
	}
	
	override internal Combo[] GetCombos() {
		return null;
	}
}
