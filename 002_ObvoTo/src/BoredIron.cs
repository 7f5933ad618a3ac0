/*
 * Defines an immovable ranged enemy whose range attack is a straight-line charge.
 * StartChargeAttack makes it invincible, locks its heading and waits half a second. It then starts
 * the knockback combo and trails and drives the rigidbody forward for up to one second. The shared
 * charge flag lets OnCollisionEnter cut the charge short on a Player, Bot or Finish-tagged object.
 * The range cooldown coroutine is overridden to do nothing.
 */
using UnityEngine;
using System.Collections;

public class BoredIron : EnemyRange {
    private const float RANGE_DISTANCE = 300.0f;
	private const int CHARGE_TIME = 1;
	private const int EXP = 125;
	private const float HP_MOD = 5.0f, ATK_MOD = 10.0f, DEF_MOD = 3.0f, SPD_MOD = 3.0f;
	
	private Combo chargeCombo;

	private Animation leftBoredomAnim;
	private Animation rightBoredomAnim;
	private TrailRenderer ltrail;
	private TrailRenderer rtrail;

	private bool charge;
	 
	public BoredIron() {}

	protected override void Awake() {
		this.status = Enemy.GetStatus(BoredIron.HP_MOD, BoredIron.ATK_MOD, 
			BoredIron.DEF_MOD, BoredIron.SPD_MOD);
		this.Experience = BoredIron.EXP;
		
		Type = EnemyType.BoredIron;
		KnockDashType = BoredIron.KnockDash.Immovable;
		sqSightRadius = BoredIron.RANGE_DISTANCE;
		meleeSqDistance = 0;
        rangeSqDistance = BoredIron.RANGE_DISTANCE;
		rangeDelay = 3.0f;
		
		base.Awake();
		
		var eAttackTrigger = entityTransform.Find("EAttackTrigger").collider;
		chargeCombo = new Combo("Run", status.attack, AttackType.Knockback,
			eAttackTrigger, 0, 100);

		leftBoredomAnim = entityTransform.Find("LBoredomIron").animation;
		rightBoredomAnim = entityTransform.Find("RBoredomIron").animation;
		ltrail = entityTransform.Find("LTrailIron").GetComponent<TrailRenderer>();
		rtrail = entityTransform.Find("RTrailIron").GetComponent<TrailRenderer>();
		ltrail.enabled = false;
		rtrail.enabled = false;

		AddDropItem(CrystalColor.Green, 6, 80);
		AddDropItem(CrystalColor.Blue, 3, 5);
		AddDropItem(CrystalColor.Purple, 1, 5);
		AddDropItem(ItemType.Coin,  1, 1);
		
		SetDropBall(0, 0, 3);
	}
	
	override internal Combo[] GetCombos() {
		return null;
	}
	
	protected override IEnumerator RangeAttack() {
		yield return StartCoroutine(StartChargeAttack());
	}
	
	private IEnumerator StartChargeAttack() {
		charge = true;
		Invincible = true;

		Vector3 pos = Position;
		// Heading and start point are captured once, so turning during the wind-up or run can't
		// bend the path.
		Vector3 chargeDir = Forward;

		yield return new WaitForSeconds(.5f);

		yield return StartCoroutine(StartComboForever(chargeCombo));
		ltrail.enabled = true;
		rtrail.enabled = true;
		float speed = status.speed;
		 
		float elapsedTime = 0;
		// Position is advanced from the captured start rather than read back. For example, speed
		// 10 over the full second moves about 10 units along chargeDir.
		while (charge && elapsedTime < 1) {
			yield return null;
			var dt = Time.deltaTime;
			elapsedTime += dt;
			pos += chargeDir * speed * dt;
			Rigid.MovePosition(pos);
		}

		// Reached on both exits, timeout or collision, so trails, combo and invincibility end with
		// the charge.
		ltrail.enabled = false;
		rtrail.enabled = false;

		StopCombo();

		Invincible = false;
		charge = false;
	}

	private void OnCollisionEnter(Collision c) {
		var obj = c.gameObject;
		// Reacts only while charging. Clearing charge stops the movement loop on its next frame
		// and restarts both side Spawn animations.
		if (charge) {
			if (obj.CompareTag("Player") || obj.CompareTag("Bot") || 
				obj.CompareTag("Finish")) {

				leftBoredomAnim.Stop();
				rightBoredomAnim.Stop();

				leftBoredomAnim.Play("Spawn");
				rightBoredomAnim.Play("Spawn");

				charge = false;
			}
		}
	}
	
	override protected IEnumerator Die() {
		// The side pieces play Die before the base death coroutine runs and is awaited.
		leftBoredomAnim.Play("Die");
		rightBoredomAnim.Play("Die");

		yield return StartCoroutine(base.Die());
	}

	/// <summary>
	/// Finishes at once, so this class adds no cooldown wait of its own.
	/// </summary>
	protected override IEnumerator CStartRangeCooldown() {
		yield break;
	}
}
