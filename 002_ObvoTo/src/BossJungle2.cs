/*
 * Runs a jungle boss that begins shrunk to 40% health and invincible, and attacks by charging in a
 * straight line until it hits an object tagged FINISH. After every third charge, while any minions
 * are left, it stomp-jumps, shrinks, releases a pool of minions created in OnPreSpawn, and then
 * chases them to reabsorb them by touch. While split, UpdateTarget aims at the nearest active
 * minion and counts the dead ones. OnBoredomKilled and UpdateSplitState decide when to reform and
 * resume charging. Once every minion is dead, they switch the boss to ordinary chase and melee,
 * and it can be damaged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BossJungle2 : EnemyBoss {
	private const int START_COOLDOWN = 0;
	private const int CHARGE_COOLDOWN = 10;
	/// <summary>
	/// Squared distances, so 400 is a 20-unit reach for the charge and 16 a 4-unit melee reach.
	/// </summary>
	private const float RANGE_SQDISTANCE = 400f;
	private const float MELEE_SQDISTANCE = 16f;
	/// <summary>
	/// Seconds RangeAttack waits after splitting, with the body collider off, before it starts
	/// chasing minions.
	/// </summary>
	private const int STUN_DURATION = 7;
	private const int CHARGE_TIME = 1;
	private const int STOMPJUMP_PMOD = 2;
	private const int EXP = 1000;
	internal const float HP_MOD = 25f;
	const float ATK_MOD = 3.5f;
	const float DEF_MOD = 7f;
	const float SPD_MOD = 1f;
	/// <summary>
	/// Living minion count: it sizes the pool in OnPreSpawn, OnBoredomKilled lowers it, and at zero
	/// it ends the split cycle for good.
	/// </summary>
	private int nSplitBoredom = 8;
	private const int MAX_SPLIT_BOREDOM = 8;
	/// <summary>
	/// Used both for the health cut in Awake and for the body scale after a split.
	/// </summary>
	private const float miniScale = .4f;
	/// <summary>
	/// Walls the boss is touching, set and cleared by the collision handlers: index 0 front, 1
	/// left, 2 back, 3 right.
	/// </summary>
	private bool[] collision = new bool[4];
	private Combo[] chainCombos;
	private Combo chargeCombo;
	private int halfHP;
	private ParticleSystem dustwaveFX;
	private ParticleSystem shockwaveFX;
	private ParticleSystem chargeFX;
	private State<Enemy> chargeChaseState;
	private State<Enemy> chaseBoredomState;
	private bool splittable;
	private bool splitted;
	List<Enemy> splitBoredoms;
	/// <summary>
	/// Minions absorbed in the current split; UpdateSplitState resets it to 0 when the boss
	/// reforms.
	/// </summary>
	private int nCapturedBoredom;
	private int chargeCount;
	private Collider topCollider;
	private Collider bodyCollider;
	/// <summary>
	/// The first release calls Spawn on each minion; later releases only move and reactivate them.
	/// </summary>
	private bool firstSplit;
	private int miniMaxHP;
	/// <summary>
	/// Adds up the remaining health of each absorbed minion.
	/// </summary>
	private int totalHP;
	/// <summary>
	/// Keeps the charge loop in StartChargeAttack running; OnCollisionEnter clears it on hitting a
	/// FINISH object.
	/// </summary>
	private bool charge;
	
	private bool IsHalfHP { get { return health < halfHP; } }
	
	/// <summary>
	/// Stats are set before base.Awake, and the health cut comes after it. For a status.maxHP of
	/// 1000, miniMaxHP and Health become 400 and halfHP becomes 200.
	/// </summary>
	protected override void Awake() {
		status = GetStatus(HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD);
		Experience = EXP;
		
		name = "Eloophant";
		Type = EnemyType.BossJungle;
		sqSightRadius = 4000f;
		attackDelay = 2f;
		rangeSqDistance = RANGE_SQDISTANCE;
		rangeDelay = 2f;
		rangeCooldown = START_COOLDOWN;
		chargeChaseState = new BossJungle2ChaseState(this);
		chaseBoredomState = new EnemyChaseTargetState();
		// The default chase is the charge chase; UpdateSplitState switches back to it after each
		// reform.
		chaseState = chargeChaseState;
		
		base.Awake();
		miniMaxHP = (int)(status.maxHP * miniScale);
		status.maxHP = miniMaxHP;
		Health = miniMaxHP;
		halfHP = status.maxHP / 2;
		
		// Each Find returns null for a missing child, so a renamed bone in this rig throws on the
		// next lookup.
		Transform trRoot = entityTransform.Find("ArmaBosGajah");
		Transform trBase = trRoot.Find("Base");
		Transform trBody0 = trBase.Find("Body0");
		Transform trBody1 = trBody0.Find("Body1");
		Transform trBodyC = trBody1.Find("BodyC");
		Transform trBodyF = trBodyC.Find("BodyF");
		Transform trHead = trBodyF.Find("Head");
		
		Transform trLIvory = trHead.Find("IvoryL");
		Transform trRIvory = trHead.Find("IvoryR");
		Transform trSnout1 = trHead.Find("Snout1");
		Transform trSnout21 = trSnout1.GetChild(0);
		Transform trSnout3 = trSnout21.Find("Snout3");
		Transform trSnout325 = trSnout3.GetChild(0);
		
		Collider colTrigger = trSnout21.Find("EAttackTrigger23").collider;
		Collider colLeftIvory = trLIvory.GetChild(0).collider;
		Collider colRightIvory = trRIvory.GetChild(0).collider;
		
		Collider colTrigger2 = trSnout325.GetChild(0).collider;

		// The two sets differ only in the trunk trigger; both include the two tusk colliders.
		Collider[] combo1 = { colTrigger, colLeftIvory, colRightIvory };
		Collider[] combo2 = { colTrigger2, colLeftIvory, colRightIvory };
		
		// Attack1 and Attack2 each deal a third of the attack stat, and Attack3 deals all of it
		// with knockback.
		chainCombos = new Combo[] {
			new Combo("Attack1", status.attack/3, AttackType.Normal, combo2, .12f, .3f, string.Empty),
			new Combo("Attack2", status.attack/3, AttackType.Normal, combo1, .29f, .55f, string.Empty),
			new Combo("Attack3", status.attack, AttackType.Knockback, combo1, .41f, .55f, string.Empty),
		};
		
		Collider chCol = trHead.Find("ChargeAttackTrigger").collider;
		// A charge hit deals five times the attack stat with knockback.
		chargeCombo = new Combo("Run", status.attack*5, AttackType.Knockback, chCol, 0f, 100f, string.Empty);
		
		dustwaveFX = entityTransform.Find("DustwaveFX").particleSystem;
		shockwaveFX = entityTransform.Find("ShockwaveFX").particleSystem;
		chargeFX = entityTransform.Find("ChargeFX").particleSystem;
		
		// The capsule is turned off while split and back on when the boss reforms with minions
		// left.
		topCollider = GetComponent<CapsuleCollider>();
		bodyCollider = GetComponent<BoxCollider>();
		
		splitBoredoms = new List<Enemy>(nSplitBoredom);
	}
	
	/// <summary>
	/// Returns null while minions remain, so the boss has no melee chain then. Otherwise it swaps a
	/// random combo into slot 0. For index 2, the array [A1, A2, A3] becomes [A3, A2, A1], and it
	/// stays that way for the next call.
	/// </summary>
	internal override Combo[] GetCombos() {
		if(splittable) {
			return null;
		}
		else {	// randomize urutan combo agar acak saat dimulai
			int index = Random.Range(0, chainCombos.Length);
			Combo temp = chainCombos[index];
			chainCombos[index] = chainCombos[0];
			chainCombos[0] = temp;
			return chainCombos;
		}
	}
	
	/// <summary>
	/// Every minion is created inactive here, so RangeAttack only has to activate them at split
	/// time.
	/// </summary>
	protected override void OnPreSpawn() {
		GameObject prefab = Resources.Load<GameObject>("Prefabs/Enemy/Boss/BossJungle2Boredom");
		for(int i = 0; i < nSplitBoredom; i++) {
			GameObject boredom = (GameObject)Instantiate(prefab);
			BossJungle2Boredom bo = boredom.GetComponent<BossJungle2Boredom>();
			bo.SpawnVortex = false;
			bo.Parent = entityTransform.parent;
			bo.gameObject.SetActive(false);
			splitBoredoms.Add(bo);
		}
	}
	
	/// <summary>
	/// These flags reset on every spawn, so a respawned boss starts again as a charging, invincible
	/// boss.
	/// </summary>
	protected override void OnPostSpawn() {
		splittable = true;
		splitted = false;
		nCapturedBoredom = 0;
		firstSplit = true;
		Invincible = true;
		
		base.OnPostSpawn();
	}
	
	/// <summary>
	/// While split, minions with zero health are removed and reported as kills. The target becomes
	/// the nearest active minion within sight radius. Captured minions are inactive and skipped. If
	/// none qualifies, Target is null and the distance stays 100000.
	/// </summary>
	public override void UpdateTarget() {
		if(splitted) {
			Vector3 pos = Position;
			float range = CurrSqSightRadius;
			Enemy enemy = null;
			float dist = 100000f;
			int fromCount = splitBoredoms.Count;
			// Removing them here means each dead minion is counted only once in OnBoredomKilled.
			splitBoredoms.RemoveAll(bo => { return bo.Health == 0; });
			int toCount = splitBoredoms.Count;
			if(fromCount > toCount) {
				int nKilled = fromCount - toCount;
				OnBoredomKilled(nKilled);
			}
			
			foreach(Enemy bo in splitBoredoms) {
				if(bo.gameObject.activeSelf) {
					float d = GameUtil.GetSqDistance(pos, bo.Position);
					if(d < range && d < dist) {
						enemy = bo;
						dist = d;
					}
				}
			}
			Target = enemy;
			TargetSqDistance = dist;
		}
		else {
			base.UpdateTarget();
		}
	}
	
	/// <summary>
	/// chargeCount goes 1, 2, 3 over three charges; the third resets it and triggers the split.
	/// </summary>
	protected override IEnumerator RangeAttack() {
		yield return StartCoroutine(StartChargeAttack());
		
		// di sini berhenti mobil charge
		// jika boredom udah abis maka cegah stompjump
		if(nSplitBoredom > 0) {
			chargeCount++;
			if(chargeCount == 3) {
				chargeCount = 0;
				// do stomp jump animation
				yield return StartCoroutine(StompJump());
				if(firstSplit) {
					firstSplit = false;
					foreach(Enemy bo in splitBoredoms) {
						bo.Spawn(-1, Position);
					}
				}
				else {
					foreach(Enemy bo in splitBoredoms) {
						// The integer Random.Range excludes its maximum, so each offset is -1, 0
						// or 1.
						Vector3 pos = Position + new Vector3(Random.Range(-1, 2), 0,  Random.Range(-1, 2));
						bo.SpawnPosition = pos;
						bo.Position = pos;
						bo.gameObject.SetActive(true);
					}
				}
				// do die animation
				entityTransform.localScale = new Vector3(miniScale, miniScale, miniScale);
				// No squared distance is below -1, so the charge range can never be met while
				// split; UpdateSplitState restores it.
				rangeSqDistance = -1;
				topCollider.enabled = false;
				enemyAnimation.Play("Die");
				yield return null; // tunggu animasi mulai
				foreach(Enemy bo in splitBoredoms) {
					bo.GetFSM().ChangeState(bo.WanderState);
				}
				// Captures register only through OnCollisionEnter, so turning the body collider
				// back on after the stun is what lets absorption begin.
				bodyCollider.enabled = false;
				yield return new WaitForSeconds(STUN_DURATION);
				bodyCollider.enabled = true;
				splitted = true;
				// The minion-chasing state follows the Target chosen by UpdateTarget.
				stateMachine.ChangeState(chaseBoredomState);
			}
		}
	}
	
	/// <summary>
	/// The integer Random.Range(-1, 1) gives -1 or 0, so a ground stomp comes before about half of
	/// the charges. Target must be set, because the direction is taken from it.
	/// </summary>
	private IEnumerator StartChargeAttack() {
		charge = true;
		IsKinematic = false;
		int rand = Random.Range(-1, 1);
		if(rand < 0) {
			// do stomp ground
			yield return StartCoroutine(DoStomp());
		}
		Vector3 pos = Position;
		Vector3 chargeDir = Target.Position - pos;
		chargeDir.y = 0;
		chargeDir.Normalize();
		// If the target lies further toward a wall the boss already touches, the component is
		// mirrored. For example, a front wall and a z of 0.6 give a z of -0.6, so the charge heads
		// away from the wall.
		if(collision[0]) { // front
			if(chargeDir.z > 0) {
				chargeDir.z = -chargeDir.z;
			}
		}
		else if(collision[2]) { // back
			if(chargeDir.z < 0) {
				chargeDir.z = -chargeDir.z;
			}
		}
		if(collision[1]) { // left
			if(chargeDir.x > 0) {
				chargeDir.x = -chargeDir.x;
			}
		}
		else if(collision[3]) { // right
			if(chargeDir.x < 0) {
				chargeDir.x = -chargeDir.x;
			}
		}
		Forward = chargeDir;
		
		Collider[] cols = chargeCombo.colliders;
		for(int i = 0; i < cols.Length; i++) {
			cols[i].enabled = true;
		}
		CurrentCombo = chargeCombo;
		Attacking = true;
		AnimationState chargeState = enemyAnimation[chargeCombo.name];
		chargeState.speed = 2f;
		enemyAnimation.Play(chargeCombo.name);
		chargeFX.Play();
		
		// Lerp clamps t to 1 and mod is 1, so speed climbs to four times base over the first
		// second. With base 5, it is 12.5 at 0.5 s and 20 from 1 s on.
		float startSpeed = status.speed;
		float maxSpeed = startSpeed * 4;
		float elapsedTime = 0f;
		float mod = 1f;
		// Only a FINISH collision ends this loop.
		while(charge) {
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
		for(int i = 0; i < cols.Length; i++) {
			cols[i].enabled = false;
		}
		IsKinematic = true;
		charge = false;
	}
	
	/// <summary>
	/// The stomp lands at 0.91 of the Jump clip, after a physics step, and deals twice the attack
	/// stat.
	/// </summary>
	private IEnumerator StompJump() {
		AnimationState jumpState = enemyAnimation["Jump"];
		enemyAnimation.Play("Jump");
		while(jumpState.time < .91f) {
			yield return null;
		}
		// stomp ground
		yield return new WaitForFixedUpdate();
		Stomp(status.attack*2);
		ParticleManager.PlayFX(shockwaveFX);
		while(enemyAnimation.isPlaying) {
			yield return null;
		}
	}
	
	/// <summary>
	/// Reuses the Spawn clip for a stomp with 0 power at its one-second mark, then waits for the
	/// clip to finish.
	/// </summary>
	private IEnumerator DoStomp() {
		AnimationState spawnState = enemyAnimation["Spawn"];
		enemyAnimation.Play("Spawn");
		while(spawnState.time < 1) {
			yield return null;
		}
		Stomp(0);
		dustwaveFX.Play();
		while(enemyAnimation.IsPlaying("Spawn") && spawnState.time < spawnState.length) {
			yield return null;
		}
	}
	
	/// <summary>
	/// Shakes the camera and hits the player only when they are grounded and not busy, so jumping
	/// avoids the stomp.
	/// </summary>
	private void Stomp(int power) {
		gameManager.MainCamera.Shake();
		OwnRanger r = gameManager.Character;
		if(!r.Busy && r.IsReallyGrounded()) {
			Damageable d = r.GetComponent<Damageable>();
			d.ApplyDamage(this, power, AttackType.Knockback, 0, false, 0);
		}
		
	}
	
	/// <summary>
	/// When the last minion dies, the boss becomes damageable, and GetCombos starts returning the
	/// melee chain.
	/// </summary>
	private void OnBoredomKilled(int nKilled) {
		nSplitBoredom -= nKilled;
		if(nSplitBoredom == 0) {
			splittable = false;
			Invincible = false;
		}
		UpdateSplitState();
	}
	
	/// <summary>
	/// Called after both kills and captures, because both can make the captured count equal the
	/// living count. With 8 released, 2 killed and 6 absorbed, the boss reforms and charges again.
	/// With all dead, 0 equals 0, and it turns into a melee chaser with a charge cooldown.
	/// </summary>
	private void UpdateSplitState() {
		if(nCapturedBoredom == nSplitBoredom) {
			nCapturedBoredom = 0;
			splitted = false;
			rangeSqDistance = RANGE_SQDISTANCE;
			if(nSplitBoredom > 0) {
				topCollider.enabled = true;
				stateMachine.ChangeState(chargeChaseState);
			}
			else {
				meleeSqDistance = MELEE_SQDISTANCE;
				rangeCooldown = CHARGE_COOLDOWN;
				splitBoredoms.Clear();
				chaseState = EnemyChaseState.Instance;
				stateMachine.ChangeState(chaseState);
			}
		}
	}
	
	internal List<Enemy> GetBoredoms() {
		return splitBoredoms;
	}
	
	/// <summary>
	/// A wall facing world forward counts as front or back depending on which side of z = 0 its
	/// bounds centre lies. A left-facing wall fills slot 3, and any other facing fills slot 1.
	/// </summary>
	private void OnCollisionEnter(Collision c) {
		GameObject go = c.gameObject;
		if(go.CompareTag(Tags.FINISH)) {
			if(charge) {
				charge = false;
			}
			Vector3 finishForward = go.transform.forward;
			// front
			if(finishForward == Vector3.forward) {
				if(go.collider.bounds.center.z > 0) {
					collision[0] = true;
				}
				else {
					collision[2] = true;
				}
			}
			// left
			else if(finishForward == Vector3.left) {
				collision[3] = true;
			}
			// right
			else {
				collision[1] = true;
			}
		}
		else if(splitted) {
			if(go.CompareTag(Tags.ENEMY)) {
				Enemy boredom = go.GetComponent<Enemy>();
				if(boredom.Health > 0) {
					nCapturedBoredom++;
					// The scale starts from miniScale and grows by 0.075 per capture, so 8
					// captures give exactly 1.0.
					float scale = 0.4f + nCapturedBoredom * 0.075f;
					entityTransform.localScale = new Vector3(scale, scale, scale);
					totalHP += boredom.Health;
					boredom.gameObject.SetActive(false);
					UpdateSplitState();
				}
			}
		}
	}
	
	/// <summary>
	/// Clears the same slot that OnCollisionEnter set, judging front and back by the wall's
	/// transform position.
	/// </summary>
	private void OnCollisionExit(Collision c) {
		GameObject go = c.gameObject;
		if(!go.CompareTag(Tags.FINISH)) {
			return;
		}
		Transform finishTrans = go.transform;
		Vector3 finishForward = finishTrans.forward;
		// front
		if(finishForward == Vector3.forward) {
			if(finishTrans.position.z > 0) {
				collision[0] = false;
			}
			else {
				collision[2] = false;
			}
		}
		// left
		else if(finishForward == Vector3.left) {
			collision[3] = false;
		}
		// right
		else {
			collision[1] = false;
		}
	}
}
