/*
 * Configures a fragile, fast melee enemy. Stats and ranges are set before base.Awake, then its
 * single combo on the Duri trigger collider and its drop table.
 */
using UnityEngine;

public class BoredPorcupine : Enemy {
	private const int EXP = 3;
	private const float HP_MOD = 0.35f, ATK_MOD = 0.2f, DEF_MOD = 1.5f, SPD_MOD = 3.0f;
	
	private Combo[] chainCombos;
	
	public BoredPorcupine() {}

	protected override void Awake() {
		this.status = Enemy.GetStatus(BoredPorcupine.HP_MOD, BoredPorcupine.ATK_MOD, 
			BoredPorcupine.DEF_MOD, BoredPorcupine.SPD_MOD);
		this.Experience = BoredPorcupine.EXP;
		
		Type = EnemyType.BoredPorcupine;
		KnockDashType = BoredPorcupine.KnockDash.Strong;
		sqSightRadius = 400;
		meleeSqDistance = 8;
		attackDelay = 1.0f;
		
		base.Awake();
		
		// Every Find step is chained with no null checks, so the model must contain this exact
		// child path. GetCombos hands out this one-entry array.
		chainCombos = new Combo[] {
			new Combo("Attack", status.attack, AttackType.Normal,
				entityTransform.Find("ArmaDeLandak").Find("Base").Find("Body0")
					.Find("Duri").Find("EAttackTrigger").collider, 0.4f, 0.6f)
		};

		AddDropItem(CrystalColor.Red, 10, 40);
		AddDropItem(CrystalColor.Orange, 4, 30);
		AddDropItem(CrystalColor.Yellow, 2, 20);
		AddDropItem(ItemType.Coin,  1, 1);
		
		SetDropBall(1, 1, 0);
	}
	
	override internal Combo[] GetCombos() {
		return chainCombos;
	}
}
