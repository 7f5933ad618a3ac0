/*
 * An inactive minion of the jungle boss reports the player's position as its WorldPosition, has no
 * combos, and drops a crystal, a coin and balls.
 */
using UnityEngine;

public class BossJungle2Boredom : EnemyRunner {
	const int EXP = 3;
	const float HP_MOD = 1.8750001f;
	const float ATK_MOD = .5f;
	const float DEF_MOD = .8f;
	const float SPD_MOD = 1f;
	
	/// <summary>
	/// Captured and not-yet-released minions are inactive, and they borrow the player's position
	/// here.
	/// </summary>
	public override UnityEngine.Vector3 WorldPosition {
		get {
			if(gameObject.activeSelf) {
				return base.WorldPosition;
			}
			else {
				return gameManager.Character.Position;
			}
		}
	}
	
	protected override void Awake() {
		status = GetStatus(HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD);
		Experience = EXP;
		
		Type = EnemyType.Boredom1;
		sqSightRadius = 20f * 20f;
		
		base.Awake();
		
		AddDropItem(CrystalColor.Red, 2, 80);
		AddDropItem(ItemType.Coin, 1, 1);
		SetDropBall(3, 0, 0);
	}

	internal override void PlayIdle() {
		enemyAnimation.Play("Idle");
	}
	
	internal override Combo[] GetCombos() {
		return null;
	}
}
