/*
 * Drives a boss whose health falls in phases and whose only attack is a thrown dagger. InitPhase
 * turns fractions of max HP into per-phase floors. The Health setter clamps damage at the current
 * floor and fires the phase callback there, and NextPhase moves on to the next floor, which is 0
 * after the last one. Damage only lands while Invincible is false, and RangeAttack only runs while
 * Invincible is true and the boss is not stunned, so those two flags decide whether the boss
 * attacks or takes hits. Once the spawn delay ends, the boss is made Invincible.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

public class BossPark2 : EnemyBoss
{
	private const int SPIN_ARM_COUNT = 3;
	private const int RANGE_COOLDOWN = 10;
	private const float RANGE_DISTANCE = 4000.0f;
	private const int EXP = 100;
	/// <summary>
	/// GetStatus multiplies the base stats by these and then by 10, so DEF_MOD 3.0 gives 5 × 3 × 10
	/// = 150 defense.
	/// </summary>
	private const float HP_MOD = 3.5f, ATK_MOD = 1.5f, DEF_MOD = 3.0f, SPD_MOD = 1.0f;

	private int phase;

	/// <summary>
	/// Holds one zero entry until InitPhase runs, so the floor is 0 and damage is never clamped
	/// above 0.
	/// </summary>
	private int[] hpLimits = new int[1];
	private int spinArmCount = SPIN_ARM_COUNT;

	private Transform damageableTransform;
	private bool isStunned;
	private ParticleSystem stunFX;
	private ParticleController flyingDagger;

	private GameObject leftTrail, rightTrail;

	private UnityAction PhaseEnded;

	/// <summary>
	/// Stays true until OnDelayBossFinished, and PlayIdle keeps the normal idle while it is set.
	/// </summary>
	private bool delayBoss = true;

	private int HealthLimit
	{
		// Past the last phase the floor is 0, which lets health fall to zero.
		get { return phase < hpLimits.Length ? hpLimits[phase] : 0; }
	}

	internal bool IsInvulnerable
	{
		get { return Invincible && !isStunned; }
	}

	public override int Health 
	{
		get { return base.Health; }
		protected set
		{
			// While Invincible is set, any assignment is dropped and health keeps its old value.
			if (!Invincible)
			{
				int hpLimit = HealthLimit;
				// Example: with a floor of 875, a hit down to 800 clamps health to 875 and fires
				// PhaseEnded. A value of 0 with a floor of 0 also clamps, but fires nothing, since
				// value must be above 0.
				bool reachLimit = value <= hpLimit;
				if (reachLimit)
				{
					value = hpLimit;
				}
				
				base.Health = value;
				
				if (reachLimit && value > 0 && PhaseEnded != null)
				{
					PhaseEnded();
				}
			}
		}
	}

	internal override Vector3 DamageablePosition
	{
		get { return damageableTransform.position; }
	}

	public override Vector3 WorldPosition
	{
		get { return damageableTransform.position; }
	}

	internal int SpinArmCount
	{
		set { spinArmCount = value; }
	}	

	protected override void Awake()
	{
		// The second-boss variant uses an HP modifier of 6, giving 3000 max HP, instead of HP_MOD.
		if (IsSecondBoss)
		{
			status = GetStatus(6, ATK_MOD, DEF_MOD, SPD_MOD);
			Experience = EXP;
		}
		else
		{
			status = GetStatus(HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD);
			Experience = EXP;
		}

		name = "Catloop";
		Type = EnemyType.BossPark;
		wanderState = new BossIdleState(this);
		chaseState = wanderState;
		hitState = new StunHitState();

		// This is a squared distance, so 4000 reaches about 63 units; the same value sets both
		// sight and range-attack distance.
		sqSightRadius = RANGE_DISTANCE;
		rangeSqDistance = sqSightRadius;
		rangeCooldown = RANGE_COOLDOWN;

		// States and sight read by Enemy.Awake are set above this call; lookups on entityTransform
		// come after it, in the same order Enemy.Awake uses for its own HealthHUD lookup.
		base.Awake();

		damageableTransform = entityTransform.Find("Damageable");

		stunFX = entityTransform.Find("StunFX").GetComponent<ParticleSystem>();

		// A single dagger particle system is created per boss and reused for every throw.
		flyingDagger = ((GameObject) Instantiate(Resources.Load("Prefabs/Particle/Enemy/FlyingDagger"))).GetComponent<ParticleController>();
		flyingDagger.Owner = this;

		// Setup Sword Trail
		Transform bodyTransform = entityTransform.Find("ArmaBoss01").Find("Base").Find("Body1");
		Transform rWeaponTransform = bodyTransform.Find("ArmR").Find("HandR").Find("WeaponR").GetChild(0); 
		Transform lWeaponTransform = bodyTransform.Find("ArmL").Find("HandL").Find("WeaponL").GetChild(0);
		Transform swordTrailTransform = Resources.Load<Transform>("Prefabs/Particle/Enemy/TrailBossPark");
		// The prefab's own position is reused as the local offset from each weapon's first child,
		// so both trails sit at the same spot on their blade.
		Vector3 swordTrailOffset = swordTrailTransform.position;
		Transform tempTransform = (Transform) Instantiate(swordTrailTransform);
		tempTransform.parent = lWeaponTransform;
		tempTransform.localPosition = swordTrailOffset;
		leftTrail = tempTransform.gameObject;
		leftTrail.SetActive(false);
		tempTransform = (Transform) Instantiate(swordTrailTransform);
		tempTransform.parent = rWeaponTransform;
		tempTransform.localPosition = swordTrailOffset;
		rightTrail = tempTransform.gameObject;
		rightTrail.SetActive(false);
	}

	protected override void OnPostSpawn()
	{
		base.OnPostSpawn();

		gameManager.PlayGUI.ShowChat(this, "I love cats! Miaw!", 3.0f);
		SoundManager.PlayVA(SoundManager.LoadVA("Boss Kucing/6"));
	}

	protected override void OnDelayBossFinished ()
	{
		delayBoss = false;
		// From here on RangeAttack may run, and damage is ignored until Invincible is cleared
		// again.
		Invincible = true;
	}

	internal override Combo[] GetCombos()
	{
		return null;
	}

	/// <summary>
	/// Each fraction is a share of max HP truncated to int, e.g. {0.5} with 1750 max HP gives a
	/// floor of 875. Status is set in Awake, so call this after it; it replaces any earlier
	/// callback and restarts at phase 0.
	/// </summary>
	internal void InitPhase(float[] healthLimits, UnityAction OnPhaseEnded)
	{
		int healthLimitCount = healthLimits.Length;
		hpLimits = new int[healthLimitCount];
		for (int i = 0; i < healthLimitCount; i++)
		{
			hpLimits[i] = (int)(healthLimits[i] * status.maxHP);
		}

		PhaseEnded = OnPhaseEnded;

		phase = 0;
	}

	/// <summary>
	/// Resets cooldown and spin count to their defaults. Phase stops at hpLimits.Length, where
	/// HealthLimit returns 0.
	/// </summary>
	internal void NextPhase()
	{
		rangeCooldown = RANGE_COOLDOWN;
		spinArmCount = SPIN_ARM_COUNT;
		if (phase < hpLimits.Length)
		{
			++phase;			
		}
	}

	internal override void PlayIdle()
	{
		// Once the delay is over and the boss is open to damage (not Invincible, or stunned), the
		// stun clip plays in place of idle.
		if (IsInvulnerable || delayBoss)
		{
			base.PlayIdle();
		}
		else
		{
			enemyAnimation.CrossFade("Stun");
		}
	}



	/// <summary>
	/// Turns both trails on. With a positive duration they turn off after that many scaled seconds;
	/// otherwise they stay on.
	/// </summary>
	private IEnumerator ShowSwordTrail(float dur = 0)
	{
		leftTrail.SetActive(true);
		rightTrail.SetActive(true);

		if (dur > 0)
		{
			yield return new WaitForSeconds(dur);
			leftTrail.SetActive(false);
			rightTrail.SetActive(false);
		}
	}

	internal bool IsRangeEnabled
	{
		// EnableRange(false) sets the radius to 0, which is what this checks.
		get { return sqSightRadius > 0f; }
	}

	internal void EnableRange(bool enable)
	{
		if (enable)
		{
			sqSightRadius = RANGE_DISTANCE;
		}
		else
		{
			sqSightRadius = 0f; // range is disabled
		}

		// Keeps the range distance equal to the sight radius, so both drop to 0 together.
		rangeSqDistance = sqSightRadius;
	}

	internal void SetStun(bool stun)
	{
		// Only records the flag; the particle effect is driven separately by DoStun and does not
		// follow it.
		isStunned = stun;
	}

	internal void DoStun(bool stun = true)
	{
		if (stun)
		{
			stunFX.Play();
		}
		else
		{
			stunFX.Stop();
			stunFX.Clear();
		}
	}

	protected override IEnumerator RangeAttack()
	{
		// Ends at once unless the boss is Invincible and not stunned.
		if (!Invincible || isStunned)
		{
			yield break;
		}

		// alzate
		string stateName = "RaiseHand";

		AnimationState aniState = enemyAnimation[stateName];
		enemyAnimation.Play(stateName);
		float time = aniState.length;
		while (time > 0f)
		{
			yield return null;
			time -= Time.deltaTime;
			LookAt(Target);
		}

		// berputar-putar
		stateName = "SpinHand";
		aniState = enemyAnimation[stateName];
		enemyAnimation.Play(stateName);
		// The spin lasts spinArmCount clip lengths, three by default, and the boss turns to face
		// Target each frame.
		time = aniState.length * spinArmCount;
		while (time > 0f)
		{
			yield return null;
			time -= Time.deltaTime;
			LookAt(Target);
		}

		// lempar
		stateName = "Throw";
		aniState = enemyAnimation[stateName];
		enemyAnimation.Play(stateName);
		// WaitForSeconds uses scaled time, so this is 0.2 s of game time.
		yield return new WaitForSeconds(DieTimeScale);

		OwnRanger ranger = gameManager.Character;
		float dist = (Position - ranger.Position).magnitude;
		float speed = 25.0f;
		// Leads the target. At 10 units, a dagger taken to fly at 25 units/s needs 0.4 s, so it
		// aims where the ranger will be after moving at its speed along its current movement for
		// 0.4 s.
		float time1 = dist/speed;
		Vector3 futurePos = ranger.Position + ranger.Controller.Movement * ranger.Stat.speed * time1;
		flyingDagger.Forward = futurePos - Position;
		Vector3 eulerAng = flyingDagger.EulerAngles;
		// Adds 270° of roll on top of the orientation that Forward set.
		eulerAng.z += 270.0f;
		flyingDagger.EulerAngles = eulerAng;
		Vector3 daggerPos = Position;
		daggerPos.y += 1.2f;
		flyingDagger.Position = daggerPos;
		flyingDagger.Power = status.attack * 3;
		flyingDagger.Emit(1);

		// Waits for the throw clip to finish before turning back to face Vector3.back.
		while (enemyAnimation.isPlaying)
		{
			yield return null;
		}

		LookTo(Vector3.back, DieTimeScale);
	}

	protected override IEnumerator CStartRangeCooldown()
	{
		yield return StartCoroutine(base.CStartRangeCooldown());
		// Restores the range distance from the current sight radius, so a range disabled during
		// the cooldown stays disabled.
		rangeSqDistance = sqSightRadius;
	}

	protected override IEnumerator Die()
	{
		// Clears the stun flag and its effect before the base boss death sequence plays.
		if (isStunned)
		{
			SetStun(false);
		}

		if (stunFX.isPlaying)
		{
			DoStun(false);
		}

		SoundManager.PlayVA(SoundManager.LoadVA("Boss Kucing/4"));

		yield return StartCoroutine(base.Die());
	}
}
