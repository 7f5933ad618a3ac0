/*
 * Sets up a slow, heavily defended melee enemy. Awake fills in stats, sight and melee ranges, then
 * builds one combo on a trigger collider under the body and registers drops. Die replaces the
 * default death with a scripted rise followed by a particle effect.
 */
using UnityEngine;
using System.Collections;

public class BoredClam : Enemy {
	private const int EXP = 25;
	private const float HP_MOD = 1.5f, ATK_MOD = 0.8f, DEF_MOD = 3.5f, SPD_MOD = 1.25f;
	
	private Combo[] chainCombos;
	
	public BoredClam() {}
	 
	protected override void Awake() {
		this.status = Enemy.GetStatus(BoredClam.HP_MOD, BoredClam.ATK_MOD, 
			BoredClam.DEF_MOD, BoredClam.SPD_MOD);
		this.Experience = BoredClam.EXP;
		
		Type = EnemyType.BoredClam;
		KnockDashType = BoredClam.KnockDash.Strong;
		sqSightRadius = 250.0f;
		meleeSqDistance = 5.0f;
		attackDelay = 1.0f;
		
		base.Awake();
		
		// Built after base.Awake from the child trigger collider and status.attack. Every Find
		// step is chained, so the model hierarchy must contain each named child.
		chainCombos = new Combo[] {
			new Combo("Attack", status.attack, AttackType.Normal,
				entityTransform.Find("ArmaDeKerang").Find("Body").Find("EAttackTrigger").collider, 0.46f, 0.875f)
		};
		
		AddDropItem(CrystalColor.Orange, 8, 40);
		AddDropItem(CrystalColor.Yellow, 4, 40);
		AddDropItem(CrystalColor.Green,  2, 10);
		AddDropItem(ItemType.Coin,  1, 1);
		
		SetDropBall(0, 3, 0);
	}
	
	override internal Combo[] GetCombos() {
		return chainCombos;
	}
	
	/// <summary>
	/// Gravity is switched off and all constraints frozen so physics can't fight the scripted rise.
	/// It waits until the Die clip passes 0.4 s, then lifts the body 8 units over 2 s.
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
			
			// r reaches 1 at 2 s; at 1 s, r is 0.5 and y is yStart + 4. Mathf.Lerp clamps r, so a
			// last frame past 2 s stays at yEnd.
			float r = elapsedTime * 0.5f;
			pos = Position;
			pos.y = Mathf.Lerp(yStart, yEnd, r);
			Position = pos;
		}
		
		// spawn boredom dead fx
		Singleton<ParticleManager>.Instance.PlayFX(ParticleManager.FXType.BoredomDeadFX, pos);
	}
}
