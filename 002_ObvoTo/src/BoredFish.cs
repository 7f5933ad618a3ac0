/*
 * Defines a weak, fast melee enemy that spawns through SlaveSpawnState. Stats and ranges are set
 * before base.Awake, and the head-trigger combo and drops after it. Die freezes physics, waits for
 * the Die clip, lifts the body 8 units, then plays the boredom effect.
 */
using UnityEngine;
using System.Collections;

public class BoredFish : Enemy {
	private const int EXP = 5;
	private const float HP_MOD = 0.5f, ATK_MOD = 0.5f, DEF_MOD = 0.5f, SPD_MOD = 1.25f;
	
	private Combo[] chainCombos;
	
	public BoredFish() {}
	
	protected override void Awake() {
		this.status = Enemy.GetStatus(BoredFish.HP_MOD, BoredFish.ATK_MOD,
			BoredFish.DEF_MOD, BoredFish.SPD_MOD);
		this.Experience = BoredFish.EXP;
		
		Type = EnemyType.BoredFish;
		KnockDashType = BoredFish.KnockDash.Strong;
		sqSightRadius = 200;
		meleeSqDistance = 5.0f;
		attackDelay = 1.0f;
		spawnState = new SlaveSpawnState();
		
		base.Awake();
		
		// The path runs through several chained Find calls, so every named child must exist in the
		// model or Awake fails here.
		chainCombos = new Combo[] {
			new Combo("Attack", status.attack, AttackType.Normal,
				entityTransform.Find("ArmaDeIkan").Find("Base")
					.Find("Body1").Find("Neck").Find("Head").Find("EAttackTrigger").collider, 0.25f, 0.42f)
		};
		
		AddDropItem(CrystalColor.Red, 3, 80);
		AddDropItem(CrystalColor.Orange, 1, 10);
		AddDropItem(ItemType.Coin,  1, 1);
		
		SetDropBall(2, 0, 0);
	}
	
	override internal Combo[] GetCombos() {
		return chainCombos;
	}
	
	/// <summary>
	/// The wait on dieAnim.time gives the Die clip 0.4 s to show before the lift starts.
	/// </summary>
	override protected IEnumerator Die() {
		Rigid.useGravity = false;
		Rigid.constraints = RigidbodyConstraints.FreezeAll;
		
		Vector3 pos = Position;
		float yStart = pos.y;
		float yEnd = yStart + 8.0f;
		enemyAnimation.Play("Die");
		AnimationState dieAnim = enemyAnimation["Die"];
		while (dieAnim.time < 0.4f) {
			yield return null;
		}
		
		float elapsedTime = 0;
		while (elapsedTime < 2.0f) {
			yield return null;
			elapsedTime += Time.deltaTime;
			
			// Halving the elapsed time maps the 2 s loop onto 0..1. For example, 1.5 s gives r =
			// 0.75, which is yStart + 6; Mathf.Lerp clamps any overshoot at yEnd.
			float r = elapsedTime * 0.5f;
			pos = Position;
			pos.y = Mathf.Lerp(yStart, yEnd, r);
			Position = pos;
		}
		
		// spawn boredom dead fx
		Singleton<ParticleManager>.Instance.PlayFX(ParticleManager.FXType.BoredomDeadFX, pos);
	}
}
