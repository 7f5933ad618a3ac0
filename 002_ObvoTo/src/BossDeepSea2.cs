/*
 * Runs a boss whose ranged attack and special move are coroutines, DoRange and DoSpecial, started
 * from outside rather than through RangeAttack. DoRange plays a scanning animation with the eyes
 * shown, and throws a spear only if the target enters a forward cone within sight range. DoSpecial
 * holds the boss busy while it blasts the player away, waits, and then for five seconds pulls the
 * player and the active bot toward the spot where the pull began. It ends with a recovery
 * sequence. Falling health widens the range cooldown window in three tiers, and the shared
 * pushedAway flag stops the pull loop from starting a second blast while one is running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class BossDeepSea2 : EnemyBoss{

	/// <summary>
	/// Used as a squared distance for both sight and range, so 3000 is about 54.8 world units.
	/// </summary>
	private const float RANGE_DISTANCE = 3000f;
	/// <summary>
	/// Units per second for both the pull and the push; at 60 frames per second each frame moves
	/// 0.2 units.
	/// </summary>
	private const float VACUUM_SPEED = 12f;
	private const float VACUUM_DURATION = 5f;
	/// <summary>
	/// Compared with sqrMagnitude, so the vacuum reaches about 20 units from the boss.
	/// </summary>
	private const float VACUUM_RANGE = 400f;
	private const int EXP = 500;
	private const float HP_MOD = 20f;
	private const float ATK_MOD = 2f;
	private const float DEF_MOD = 4f;
	private const float SPD_MOD = 1.25f;

	/// <summary>
	/// Starting cooldown window; only the minimum is read in this class, and the Health setter
	/// moves both bounds together.
	/// </summary>
	private float rangeCooldownMin = 10f;
	private float rangeCooldownMax = 15f;

	private Combo[] chainCombos;
	private Combo vacuumBombCombo;

	private ParticleEmitter waterVacuumFX;
	private GameObject vacuumBomb;
	private ParticleSystem vacuumBlastFX;
	private ParticleSystem vacuumDomeFX;
	private GameObject leftEye;
	private GameObject rightEye;
	/// <summary>
	/// Set by DoRange and UpdateTargetOnSpawn; BossDeepSea2Damageable skips hit reactions while it
	/// is true.
	/// </summary>
	internal bool IsTargetSighted { get; set; }
	private GameEntity targetInSight;

	private ParticleController flyingSpear;

	/// <summary>
	/// Tiers by health ratio, e.g. with maxHP 1000: 600 gives 13–18, 400 gives 15–20, 200 gives
	/// 17–22. A ratio of exactly 0.5 falls into the middle tier, and at 0.75 or above nothing
	/// changes, so healing never restores an earlier window.
	/// </summary>
	public override int Health {

		get{ return base.Health; }
		protected set
		{ 
			base.Health = value;
			// Both sides are cast to float so the ratio is not truncated to 0 by integer division.
			float ratio = (float)Health / (float)status.maxHP;
			if( ratio < 0.75f )
			{
				if(ratio > 0.5f )
				{
					// The check only avoids rewriting values that are already set.
					if( rangeCooldownMin != 13f )
					{
						rangeCooldownMin = 13f;
						rangeCooldownMax = 18f;
					}
				}
				else if( ratio> 0.25f )
				{
					if( rangeCooldownMin != 15f )
					{
						rangeCooldownMin = 15f;
						rangeCooldownMax = 20f;
					}
				}
				else 
				{
					if( rangeCooldownMin != 17f )
					{
						rangeCooldownMin = 17f;
						rangeCooldownMax = 22f;
					}
				}
			}
		}
	}

	protected override void Awake()
	{
		// Status is filled before base.Awake and before the combos below read status.attack.
		status = GetStatus(HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD);
		Experience = EXP;

		gameObject.name = "Propelloop";
		Type = EnemyType.BossDeepSea;
		sqSightRadius = RANGE_DISTANCE;

		meleeSqDistance = 20f;
		attackDelay = 0.5f;
		
		rangeSqDistance = RANGE_DISTANCE;
		rangeDelay = 5f;
		rangeCooldown = rangeCooldownMin;

		wanderState = new EnemyLookAtState(0.02f);
		// Wander and chase share one state instance.
		chaseState = this.wanderState;
		this.hitState = new BossDeepSea2HitState(this);
		// One spear particle is created here and reused for every throw.
		flyingSpear = ((GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Particle/Enemy/FlyingDagger"))).GetComponent<ParticleController>();
		flyingSpear.Owner = this;
		base.Awake ();

		// The bone path is hard-coded; if any name is missing, Find returns null and the chained
		// calls throw.
		Transform torso = entityTransform.Find("BosLaut").Find("Base").Find("Body0").Find("Body1");

		Collider c1 = torso.Find("SholdR").Find("ArmR").Find("HandR1").Find("HandR2")
			.Find("HandR3").Find("HandR4").Find("HandR5").Find("WeaponR").Find("WeaponR1").GetChild(0).collider;
		
		Collider c2 = torso.Find("SholdL").Find("ArmL").Find("HandL1")
			.Find("HandL2").Find("HandL3").Find("HandL4").Find("HandL5").Find("WeaponL").Find("EAttackTrigger").collider;
		
		chainCombos = new Combo[1];
		chainCombos[0] = new Combo("Combo1", status.attack, AttackType.Normal, c1, 0.5f, 0.8f);

		// A path string lets Find walk through Neck to Head in one call.
		Transform head = torso.Find("Neck/Head");
		leftEye = head.Find("LeftEye").gameObject;
		rightEye = head.Find("RightEye").gameObject;

		this.waterVacuumFX = entityTransform.Find("WaterVacuumFX").GetComponent <ParticleEmitter> ();

		// The vacuum emitter stays off until the hold phase of CStartPull.
		waterVacuumFX.emit = false;

		Transform vt = entityTransform.Find("VacuumBomb");
		vacuumBomb = vt.gameObject;
		vacuumBlastFX = vt.Find("blast").particleSystem;
		vacuumDomeFX = vt.Find("dome").particleSystem;

		vacuumBomb.SetActive(false);

		// This combo has no collider: CStartPush applies its power (twice attack) directly, and
		// CSpecialRoutine plays the animation named by it.
		vacuumBombCombo = new Combo("Push", status.attack * 2, AttackType.None, null, 0f, 100f);

	}

	/// <summary>
	/// The eyes stay hidden except while DoRange is scanning.
	/// </summary>
	protected override void OnPreSpawn()
	{
		CloseEyes ();
	}

	protected override void OnPostSpawn ()	{
		base.OnPostSpawn();
		gameManager.PlayGUI.ShowChat(this, "I love fish!", 3f);
	}

	override internal Combo[] GetCombos(){
		return chainCombos;
	}

	/// <summary>
	/// In the first phase, each frame tests whether the target is within the forward cone and
	/// inside sight range, and stops early once it is. In the second phase, only on a sighting, it
	/// plays Combo2 while facing the target and throws once at 77% of the clip.
	/// </summary>
	public IEnumerator DoRange() {
		
		float t = 0f;
		bool ketemuPlayer = false;
		float timeAnimation = enemyAnimation["Ngeker"].length;
		
		enemyAnimation.Play("Ngeker");

		OpenEyes ();

		while (t < timeAnimation) {

			targetInSight = Target;
			if (targetInSight != null) {
				// The test is horizontal only, since y is zeroed before normalising.
				Vector3 dir = targetInSight.Position - Position;
				dir.y = 0f;
				dir.Normalize();
				float dot = Vector3.Dot (Forward, dir);
				// A dot above 0.6 means within about 53 degrees either side of forward.
				if (dot > 0.6f) {
					bool targetSighted = TargetSqDistance < SqSightRadius;
					IsTargetSighted = targetSighted;
					if (targetSighted) {
						ketemuPlayer = true;
					}
				} else if (IsTargetSighted) {
					IsTargetSighted = false;
				}
			}
			t += Time.deltaTime;

			if(ketemuPlayer)
			{
				break;
			}

			yield return null;
		}
		
		// Without a sighting, no throw happens and the eyes simply close.
		if (ketemuPlayer) {

			timeAnimation = enemyAnimation["Combo2"].length;
			enemyAnimation.Play("Combo2");
			
			t = 0f;
			while (t < timeAnimation) {
				t += Time.deltaTime;
				LookAt(Target);

				float ratio = t / timeAnimation;
				// For example, with a 2-second clip the spear leaves at about 1.54 seconds.
				if( ratio >= 0.77f )
				{
					// The spear aims at the player character's current position, even when Target
					// is a different entity.
					OwnRanger ranger = gameManager.Character;
					float dist = (Position - ranger.Position).magnitude;
					float time = dist / 25f;
					Vector3 futurePos = ranger.Position;
					flyingSpear.Forward = (futurePos - Position);
					Vector3 rot = flyingSpear.EulerAngles;
					// After pointing along the direction, the spear is rolled 270 degrees about z.
					rot.z += 270f;
					flyingSpear.EulerAngles = rot;

					Vector3 daggerPos = Position;
					// The spear spawns 1.2 units above the boss's pivot with three times attack as
					// power.
					daggerPos.y += 1.2f;
					flyingSpear.Position =daggerPos;
					flyingSpear.Power = status.attack * 3;
					flyingSpear.Emit(1);

					break;
				}

				yield return null;
			}
			
			// Waits out the rest of the clip; if the loop ran to the end without throwing, the
			// remaining time is zero or less.
			yield return new WaitForSeconds(timeAnimation - t);


		}

		CloseEyes ();

	}



	/// <summary>
	/// Ranged behaviour goes through DoRange instead, so this path throws if it is reached.
	/// </summary>
	override protected IEnumerator RangeAttack() {
		throw new UnityException("Should not reach here");
	}

	/// <summary>
	/// Applies the same cone-and-range test as DoRange once at spawn, and clears the flag when
	/// there is no target.
	/// </summary>
	public override void UpdateTargetOnSpawn () {
		base.UpdateTargetOnSpawn ();
		
		targetInSight = Target;
		if (targetInSight != null) {
			Vector3 dir = targetInSight.Position - Position;
			dir.y = 0f;
			dir.Normalize();
			float dot = Vector3.Dot (Forward, dir);
			if (dot > 0.6f) {
				bool targetSighted = TargetSqDistance < SqSightRadius;
				IsTargetSighted = targetSighted;
			} else if (IsTargetSighted) {
				IsTargetSighted = false;
			}
		} else if (IsTargetSighted) {
			IsTargetSighted = false;
		}
	}

	/// <summary>
	/// Plays Push, then HoldPush with the emitter on for VACUUM_DURATION seconds. Each frame it
	/// drags the player and the active bot toward the boss position taken at the start. A player
	/// who gets within 4 units triggers CStartPush. The Turbinos speed steps 2, 4, then 1.
	/// </summary>
	private IEnumerator CStartPull() {

		Turbinos.Speed = 2f;

		AnimationState pushAnim = enemyAnimation["Push"];
		enemyAnimation.Play("Push");
		// The time test ends the wait even if the clip loops and IsPlaying stays true.
		while (enemyAnimation.IsPlaying("Push") && pushAnim.time < pushAnim.length) {
			yield return null;
		}

		Turbinos.Speed = 4f;

		enemyAnimation.Play("HoldPush");
		waterVacuumFX.emit = true;

		Vector3 bossPos = Position;
		float dur = VACUUM_DURATION;
		while (dur > 0f) {

			// Yielding first means deltaTime belongs to the frame just finished.
			yield return null;

			float dt = Time.deltaTime;
			dur -= dt;

			float dist = VACUUM_SPEED * dt;

			if(!pushedAway)
			{
				// ======== player ========
				OwnRanger r = gameManager.Character;
				if( !r.IsStartingRangerMode && r.Health > 0 )
				{
					Vector3 d = r.Position - bossPos;
					// The range test includes height, while the pull itself is horizontal.
					if( d.sqrMagnitude < VACUUM_RANGE )
					{
						Vector3 rpos = r.Position;
						Vector3 dir = bossPos - rpos;
						dir.y = 0f;

						float m = dir.magnitude;
						// Manual normalisation is only used in the m > 4 branch, so the divisor
						// there is never zero.
						dir.x /= m;
						dir.z /= m;

						if(m > 4f)
						{
							r.CharController.Move(dir * dist);
						}
						else
						{
							// CStartPush sets pushedAway before its first yield, so later frames
							// skip the player until the blast ends.
							StartCoroutine (CStartPush());
						}
					}
				}
			}

			// ========== bot ==========
			RangerBot b = gameManager.ActiveBot;
			// The bot is pulled regardless of pushedAway and is never blasted; it moves through
			// its Rigidbody.
			if (b != null && b.enabled && b.Health > 0) {
				Vector3 d = b.Position - bossPos;
				if(d.sqrMagnitude < VACUUM_RANGE )
				{
					Vector3 botPos = b.Position;
					Vector3 dir = bossPos - botPos;
					dir.y = 0f;
					// A bot at exactly the boss position normalises to zero and stays put.
					dir.Normalize();
					botPos += dir * dist;
					b.Rigid.MovePosition(botPos);
				}
			}
		}
		
		waterVacuumFX.emit = false;

		Turbinos.Speed = 1f;

	}

	/// <summary>
	/// Shows the blast and damages the player in range. If the player survives without defending,
	/// it shoves them along one world axis for up to 1 second, or until they hit something
	/// sideways. Then it hides the effects and clears pushedAway.
	/// </summary>
	private IEnumerator CStartPush() {

		pushedAway = true;

		vacuumBomb.SetActive(true);
		ParticleManager.PlayFX (vacuumBlastFX);
		ParticleManager.PlayFX (vacuumDomeFX);

		bool anyPush = false;

		Vector3 bossPos = Position;

		OwnRanger r = gameManager.Character;
		if (!r.IsStartingRangerMode && r.Health > 0) {
			Vector3 d = r.Position - bossPos;
			if( d.sqrMagnitude < VACUUM_RANGE )
			{
				// Damage comes before the push test, so a lethal blast pushes no one.
				r.GetComponent<Damageable>().ApplyDamage(this, vacuumBombCombo.power, vacuumBombCombo.attackType, 0, false);
				if(r.Health > 0 && !r.IsDefend)
				{
					anyPush = true;

					Vector3 rpos = r.Position;
					Vector3 dir = rpos - bossPos;
					// The y is set to -1 before normalising, then the larger horizontal axis snaps
					// to ±1. E.g. offset (3,0,1) gives (0.905,-0.302,0.302) after normalising,
					// then (1,-0.302,0).
					dir.y = -1f;
					dir.Normalize ();
					
					if( Mathf.Abs(dir.x) > Mathf.Abs(dir.z) )
					{
						dir.x = dir.x > 0f ? 1f : -1f;
						dir.z = 0f;
					}
					else
					{
						dir.x = 0f;
						dir.z = dir.z > 0f? 1f : -1f;
					}

					// During the shove the player is locked in knockback, busy and invincible; the
					// flags are restored after the loop.
					r.GetFSM ().ChangeState (RangerLongKnockbackState.Instance);
					r.RangerAnimation.Play ("Die");
					r.Busy = true;
					r.Invincible = true;
					
					r.Velocity = Vector3.zero;
					
					float t = 0f;
					CharacterController controller = r.CharController;
					bool pushed = true;
					while (t < 1f && pushed) {
						
						yield return null;
						float dt = Time.deltaTime;
						t += dt;
						
						float dist = VACUUM_SPEED * dt;
						
						CollisionFlags flags = controller.Move (dir * dist);
						// A side collision ends the shove early.
						if ((flags & CollisionFlags.Sides) != 0) {
							pushed = false;
						}
					}
					r.Invincible = false;
					r.Busy = false;
					r.GetFSM ().ChangeState (r.IdleState);
				}
			}
		}

		// With nobody shoved, the effects stay visible for 1 second; otherwise they last as long
		// as the shove did.
		if (!anyPush) {
			yield return new WaitForSeconds(1f);
		}

		vacuumDomeFX.Stop();
		vacuumBlastFX.Stop();
		vacuumBomb.SetActive(false);

		// Cleared last so that CStartPull may blast again.
		pushedAway = false;
	}

	private bool pushedAway;

    /// <summary>
    /// The turbine slows during the base death sequence and stops once it finishes.
    /// </summary>
    protected override IEnumerator Die()
    {
		Turbinos.Speed = 0.5f;
		
		yield return StartCoroutine(base.Die ());

		Turbinos.Speed = 0f;
    }

	/// <summary>
	/// Optional callbacks set through SetHandler; a null one is skipped.
	/// </summary>
	private UnityEngine.Events.UnityAction onStartSpecial;
	private UnityEngine.Events.UnityAction onStunned;

	private void OnStartSpecial() {
		if (onStartSpecial != null) {
			onStartSpecial();
		}
	}

	private void OnStunned() {
		if (onStunned != null) {
			onStunned();
		}
	}

	private void OpenEyes() {
		leftEye.SetActive(true);
		rightEye.SetActive(true);
	}

	private void CloseEyes() {
		leftEye.SetActive(false);
		rightEye.SetActive(false);
	}

	/// <summary>
	/// Replaces both callbacks at once; passing null disables one.
	/// </summary>
	internal void SetHandler(UnityEngine.Events.UnityAction onStartSpecialHandler, UnityEngine.Events.UnityAction onStunnedHandler)
	{
		onStartSpecial = onStartSpecialHandler;
		onStunned = onStunnedHandler;
	}

	public IEnumerator DoSpecial() {
		yield return StartCoroutine (CSpecialRoutine ());
	}

	/// <summary>
	/// Order: busy state, blast, onStartSpecial, 2 seconds, five-second pull, onStunned, StopPush,
	/// Pusing for rangeDelay seconds, Bangun, Idle, then back to wander. IsDelayRange stays true
	/// throughout, which makes the damageable ignore hits.
	/// </summary>
	private IEnumerator CSpecialRoutine() {
		
		stateMachine.ChangeState(EnemyBusyState.Instance);
		
		this.IsDelayRange = true;
		enemyAnimation.Play(vacuumBombCombo.name);
		
		yield return StartCoroutine (CStartPush ());
		OnStartSpecial ();
		yield return new WaitForSeconds (2f);
		
		yield return StartCoroutine (CStartPull ());
		OnStunned ();
		
		float timeAnimation = enemyAnimation["StopPush"].length;
		enemyAnimation.CrossFade("StopPush");
		yield return new WaitForSeconds(timeAnimation);
		
		enemyAnimation.CrossFade("Pusing");
		yield return new WaitForSeconds(rangeDelay);
		
		timeAnimation = enemyAnimation["Bangun"].length;
		enemyAnimation.CrossFade("Bangun");
		yield return new WaitForSeconds(timeAnimation);
		
		enemyAnimation.CrossFade("Idle");
		
		this.IsDelayRange = false;
		stateMachine.ChangeState(wanderState);
	}
}
