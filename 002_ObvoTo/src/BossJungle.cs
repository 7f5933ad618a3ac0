/*
 * Runs a boss with three chained melee combos, reshuffled below half health, and two ranged
 * attacks chosen with equal odds. The charge, sometimes preceded by a dust stomp, accelerates in a
 * straight line until OnCollisionEnter meets a Finish-tagged object and clears the charge flag.
 * The jump stomp hits a grounded player for four times attack. The boss is invincible during
 * either ranged attack, each attack sets its own cooldown, and CStartRangeCooldown halves it below
 * half health.
 */
using UnityEngine;
using System.Collections;


public class BossJungle : EnemyBoss {

	private const int CHARGE_COOLDOWN = 10;
	private const int STOMPJUMP_COOLDOWN = 15;

	/// <summary>
	/// A squared distance, about 20 world units.
	/// </summary>
	private const float RANGE_DISTANCE = 400f;
	private const int CHARGE_TIME = 1;

	private const int STOMPJUMP_PMOD = 4;

	private const int EXP = 1000;
	private const float HP_MOD = 25f;
	private const float ATK_MOD = 3.5f;
	private const float DEF_MOD = 7f;
	private const float SPD_MOD = 1f;

	private Combo[] chainCombos;
	private Combo chargeCombo;

	private int halfHP;
	private bool IsHalfHP {
		get{ return health < halfHP; }
	}

	private ParticleSystem dustwaveFX;
	private ParticleSystem shockwaveFX;
	private ParticleSystem chargeFX;

	protected override void Awake () {
		status = GetStatus(HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD);
		Experience = EXP;

		gameObject.name = "Eloophant";
		Type = EnemyType.BossJungle;
		// A squared radius of 4000, about 63 units.
		sqSightRadius = 2000f * 2f;

		meleeSqDistance = 7f * 7f;

		attackDelay = 3f;
		
		rangeSqDistance = RANGE_DISTANCE;
		rangeDelay = 2f;
		rangeCooldown = CHARGE_COOLDOWN;
		base.Awake ();

		// Computed after base.Awake; integer division, e.g. 999 gives 499, and IsHalfHP needs
		// health strictly below it.
		halfHP = status.maxHP / 2;

		Transform torso = entityTransform.Find("ArmaBosGajah").Find("Base").Find("Body0").Find("Body1")
			.Find("BodyC").Find("BodyF");
		Transform head = torso.Find("Head");
		
		Collider ivLeft = head.Find("IvoryL").GetChild(0).collider;
		Collider ivRight = head.Find("IvoryR").GetChild(0).collider;
		
		Transform snout = head.Find("Snout1").GetChild(0);
		Collider trunkTrigger1 = snout.Find("EAttackTrigger23").collider;
		
		Collider trunkTrigger2 = snout.Find("Snout3").GetChild(0).GetChild(0).collider;

		Collider[] c1 = new Collider[]{trunkTrigger1, ivLeft, ivRight};
		Collider[] c2 = new Collider[]{trunkTrigger2, ivLeft, ivRight};

		this.chainCombos = new Combo[3];
		this.chainCombos[0] = new Combo("Attack1", status.attack / 3, AttackType.Normal, c2, 0.12f, 0.3f);
		this.chainCombos[1] = new Combo("Attack2", status.attack / 3, AttackType.Normal, c1, 0.29f, 0.55f);
		this.chainCombos[2] = new Combo("Attack3", status.attack, AttackType.Knockback, c1, 0.41f, 0.55f);

		Transform f = head.Find("ChargeAttackTrigger");
		Collider cf = f.collider;
		this.chargeCombo = new Combo("Run", status.attack * 5, AttackType.Knockback, cf, 0f, 100f);

		this.dustwaveFX = entityTransform.Find("DustwaveFX").particleSystem;
		this.shockwaveFX = entityTransform.Find("ShockwaveFX").particleSystem;
		this.chargeFX = entityTransform.Find("ChargeFX").particleSystem;

	}


	override internal Combo[] GetCombos(){
		
		if (IsHalfHP) {
			// Swaps a random combo (index 0–2) to the front; the array is changed in place, so the
			// order carries over between calls.
			int idx = Random.Range(0, chainCombos.Length);
			Combo combo = chainCombos[idx];
			chainCombos[idx] = chainCombos[0];
			chainCombos[0] = combo;
		}

		return chainCombos;
	}

	protected override void OnPostSpawn ()	{
		base.OnPostSpawn();
		Debug.Log("POST SPAWN "+stateMachine.CurrentState);
	}

	override protected IEnumerator RangeAttack() {
		
		// The integer Range returns -1 or 0, giving equal odds.
		int rand = Random.Range(-1, 1);
		Invincible = true;

		if (rand < 0) {
			yield return StartCoroutine(StartChargeAttack());
		}
		else {
			yield return StartCoroutine(StompJump());
		}

		Invincible = false;

	}

	private bool charge = false;
	
	private IEnumerator StartChargeAttack() {
		
		charge = true;

		bool kinematic = IsKinematic;
		// Kinematic is turned off so the charge can raise OnCollisionEnter, and the old value is
		// restored afterwards.
		IsKinematic = false;

		int rand = Random.Range(-1, 1);
		if (rand < 0) {
			yield return StartCoroutine(DoStomp());
		}

		Vector3 pos = Position;
		
		Vector3 chargeDir = Target.Position - pos;
		chargeDir.y = 0f;
		chargeDir.Normalize();

		Forward = chargeDir;

		Collider[] cols = chargeCombo.colliders;
		for (int i = 0; i < cols.Length; i++) {
			cols[i].enabled = true;
		}
		
		CurrentCombo = chargeCombo;
		Attacking = true;

		AnimationState chargeState = enemyAnimation[chargeCombo.name];
		chargeState.speed = 2f;

		enemyAnimation.Play(chargeCombo.name);
		this.chargeFX.Play();

		float startSpeed = status.speed;
		// Speed eases from base to four times base over the first second, e.g. base 5 reaches 12.5
		// at 0.5 s and stays at 20 after 1 s.
		float maxSpeed = startSpeed * 4f;
		
		float elapsedTime = 0f;
		
		float mod = 1f;
		
		// There is no time limit: only OnCollisionEnter clearing charge ends this loop.
		while (charge) {
			yield return null;
			float dt = Time.deltaTime;
			elapsedTime += dt;
			float t = elapsedTime * mod;
			float speed = Mathf.Lerp(startSpeed, maxSpeed, t);
			
			pos += chargeDir * speed * dt;
			Position = pos;
		}
		
		chargeFX.Stop();
		chargeState.speed = 1f;


		Attacking = false;
		CurrentCombo = Combo.None;
		for (int i = 0; i < cols.Length; i++) {
			cols[i].enabled = false;
		}
		
		IsKinematic = kinematic;
		
		charge = false;

		rangeCooldown = CHARGE_COOLDOWN;

	}
	
	private IEnumerator StompJump() {
		
		AnimationState jumpState = enemyAnimation["Jump"];
		
		enemyAnimation.Play("Jump");
		// AnimationState.time is in seconds; the stomp lands at 0.91 s, after the next physics
		// step.
		while (jumpState.time < 0.91f) {
			yield return null;
		}
		yield return new WaitForFixedUpdate();
		
		Stomp(status.attack * STOMPJUMP_PMOD);
		this.shockwaveFX.Play();

		// Waits until no animation is playing before setting the cooldown.
		while(enemyAnimation.isPlaying)
		{
			yield return null;
		}
		
		rangeCooldown = STOMPJUMP_COOLDOWN;
	}

	private IEnumerator DoStomp() {
		
		AnimationState spawnState = enemyAnimation["Spawn"];
		
		enemyAnimation.Play("Spawn");
		while (spawnState.time < 1f) {
			yield return null;
		}

		// Power 0: camera shake and knockback type without damage.
		Stomp (0);
		this.dustwaveFX.Play ();
		
		while(enemyAnimation.IsPlaying("Spawn") && spawnState.time < spawnState.length)
		{
			yield return null;
		}
	}
	
	
	private void Stomp(int power) {
		gameManager.MainCamera.Shake();
		
		OwnRanger r = gameManager.Character;
		// Only a player who is grounded and not busy is hit; the bot is untouched.
		if (! r.Busy && r.IsReallyGrounded()) {
			r.GetComponent<Damageable>().ApplyDamage(this, power, AttackType.Knockback, 0, false);
		}
	}

	protected override System.Collections.IEnumerator CStartRangeCooldown ()
	{
		if(IsHalfHP)
		{
			// E.g. a cooldown of 15 becomes 7.5 below half health.
			rangeCooldown *= 0.5f;
		}
		yield return StartCoroutine (base.CStartRangeCooldown ());
	}

	private void OnCollisionEnter(Collision c) {
		GameObject other = c.gameObject;
		
		// A charge ends only on touching a Finish-tagged object.
		if (charge && other.CompareTag("Finish")) {
			charge = false;
		}
	}
}
