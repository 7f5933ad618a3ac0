/*
 * Sets up a high-health EnemyHider with zero attack and timeWait 15. GetCombos returns null. Its
 * drops are one purple crystal entry plus SetDropBall(10, 5, 3).
 */
using UnityEngine;

public class BoredRedShroom : EnemyHider {
	private const int EXP = 1;
	private const float HP_MOD = 15.0f, ATK_MOD = 0, DEF_MOD = 1.5f, SPD_MOD = 2;
	
	public BoredRedShroom() {}
	 
	protected override void Awake() {
		this.status = Enemy.GetStatus(BoredRedShroom.HP_MOD, BoredRedShroom.ATK_MOD, 
			BoredRedShroom.DEF_MOD, BoredRedShroom.SPD_MOD);
		this.Experience = BoredRedShroom.EXP;
		
		timeWait = 15;
		
		Type = EnemyType.BoredRedShroom;
		KnockDashType = BoredRedShroom.KnockDash.Moderate;
		sqSightRadius = 200.0f;
		base.Awake();
		
		AddDropItem(CrystalColor.Purple, 3, 100);
		
		SetDropBall(10, 5, 3);
	}
	
	override internal Combo[] GetCombos() {
		return null;
	}
}
