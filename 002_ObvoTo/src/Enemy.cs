/*
 * Base class for all enemies. Awake caches the Animation, Rigidbody, NavMeshAgent and Collider,
 * picks a spawn state and builds a StateMachine that FixedUpdate ticks every physics step. Spawn
 * resets life data and enters the spawn state; a coroutine keeps the enemy Invincible until that
 * state is left, then runs OnPostSpawn and registers the enemy for tracking. DoDie stops the
 * enemy's coroutines and runs the death sequence through the game manager, which plays Die, may
 * drop items, hides the object and notifies the manager. Combos switch hit colliders on and off by
 * animation time, and stats come from GetStatus scaling a shared base.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class Enemy : GameEntity, ISpeaker, ITrackable, IHealthTrackable
{
	/// <summary>
	/// Added to the squared sight radius, not the radius: 4000 becomes 4100 when sight is enlarged.
	/// </summary>
	private const float SQSIGHT_RADIUS_OFFSET = 100f;
	internal const float DefaultKnockbackForce = 0.1f;
	private const float defaultKnockDashForce = -0.02f;
	private static readonly Status BaseStatus = new Status(50 /*hp*/, 0 /*atk*/, 5 /*def*/, 1 /*spd*/, 5.0f /*exp*/);

	private bool alive;
	private Vector3 spawnPosition;
	private float currSqSightRadius; // including increased offest; this is to detect players which are in non-hide state
	protected float sqSightRadius;
	private bool isRange;
	private int id;

	protected float meleeSqDistance = -1f;
	protected float attackDelay = 1f;
	protected bool groundSpawn = true;

	protected Animation enemyAnimation;
	private NavMeshAgent agent;
	private Rigidbody rigid;
	private Collider bodyCol;

	/// <summary>
	/// Immovable falls to the default branch of KnockDashForce, which is -0.1.
	/// </summary>
	private KnockDash knockDashType = KnockDash.Immovable;

	private GameEntity hitter;
	
	private EnemyKnockbackState knockbackState;
	
	protected State<Enemy> wanderState;
	protected State<Enemy> chaseState;
	protected State<Enemy> comboState;
	protected State<Enemy> hitState;
	private State<Enemy> stunState;
	protected State<Enemy> spawnState;
	
	protected StateMachine<Enemy> stateMachine;

	/// <summary>
	/// Ball counts per tier: index 0 is normal, 1 medium and 2 large, as set by SetDropBall.
	/// </summary>
	private int[] ballCounts = new int[3];
	private List<DropItem> dropList = new List<DropItem>();

	protected GameManager gameManager;

	private Transform healthHUDTransform;

	/// <summary>
	/// When not kinematic the enemy can only move vertically and cannot rotate, so gravity acts
	/// without the body sliding or tipping.
	/// </summary>
	private RigidbodyConstraints nonKineConstraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
	/// <summary>
	/// During knockback the body may move on all axes but still cannot rotate.
	/// </summary>
	private RigidbodyConstraints knockbackConstraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
	private bool isKinematic;

	internal abstract Combo[] GetCombos();

	public int Experience
	{
		get; 
		protected set;
	}

	protected bool IsAlive
	{
		get { return alive; }
	}

	internal static bool ItemDrop
	{
		get; set;
	}

	internal Vector3 SpawnPosition
	{
		get { return spawnPosition; }
		set { spawnPosition = value; }
	}

	public float SqSightRadius
	{
		get { return sqSightRadius; }
		internal set { sqSightRadius = value; }
	}

	protected float CurrSqSightRadius
	{
		get { return currSqSightRadius; }
	}

	public float MeleeSqDistance
	{
		get { return meleeSqDistance; }
		internal set { meleeSqDistance = value; }
	}

	public bool IsRange
	{
		get { return isRange; }
	}

	public float AttackDelay
	{
		get { return attackDelay; }
	}

	public EnemyType Type
	{
		get; protected set;
	}

	public float Speed
	{
		get { return agent.speed; }
		set { agent.speed = value; }
	}

	public Animation EnemyAnimation
	{
		get { return enemyAnimation; }
	}

	public NavMeshAgent Agent
	{
		get { return agent; }
	}

	public Rigidbody Rigid
	{
		get { return rigid; }
		private set { rigid = value; }
	}

	internal GameEntity Hitter
	{
		set { hitter = value; }
	}

	/// <summary>
	/// Returns a unit vector on the ground plane pointing from this enemy toward the hitter, or
	/// zero when no hitter is set.
	/// </summary>
	internal Vector3 GetHitterDirection()
	{
		if (hitter == null)
		{
			return Vector3.zero;
		}

		Vector3 knockbackDir = hitter.Position - Position;
		knockbackDir.y = 0;
		knockbackDir.Normalize();

		return knockbackDir;
	}

	/// <summary>
	/// These getters create a default state on first use unless a subclass set one in Awake.
	/// ChaseState uses the static EnemyChaseState.Instance; the others create a new object per
	/// enemy.
	/// </summary>
	internal EnemyKnockbackState KnockbackState
	{
		get 
		{
			if (knockbackState == null)
			{
				knockbackState = new EnemyKnockbackState(this);
			}

			return knockbackState;
		}
	}

	internal State<Enemy> WanderState
	{
		get 
		{ 
			if (wanderState == null)
			{
				wanderState = new EnemyWanderState();
			}
			return wanderState; 
		}
	}

	internal State<Enemy> ChaseState
	{
		get 
		{ 
			if (chaseState == null)
			{
				chaseState = EnemyChaseState.Instance;
			}
			
			return chaseState; 
		}
	}

	internal State<Enemy> ComboState 
	{
		get 
		{ 
			if (comboState == null)
			{
				comboState = new EnemyComboState(this);
			}
			return comboState; 
		}
	}

	internal State<Enemy> HitState 
	{
		get 
		{
			if (hitState == null)
			{
				hitState = new EnemyHitState();
			}
			
			return hitState; 
		}
	}

	internal State<Enemy> StunState 
	{
		get
		{
			if (stunState == null)
			{
				stunState = new EnemyStunState();
			}
			
			return stunState;
		}
	}

	internal bool Stunned
	{
		// True only when the current state is the stunState created by StunState.
		get { return stateMachine.CurrentState == stunState; }
	}

	internal bool SpawnVortex
	{
		private get; set;
	}

	internal bool ForceJumpSpawn
	{
		private get; set;
	}

	protected KnockDash KnockDashType
	{
		set { knockDashType = value; }
	}

	internal float KnockDashForce
	{
		// Maps each KnockDash level to a force: Strong -0.02, Moderate -0.06, Slight -0.08, and
		// Immovable falls to the default -0.1.
		get
		{
			switch (knockDashType)
			{
				case KnockDash.Strong:				
					return defaultKnockDashForce;
				
				case KnockDash.Moderate:
					return -0.06f;
				
				case KnockDash.Slight:
					return -0.08f;
				
				default:
					return -0.1f;
			}
		}
	}

	protected override void Awake()
	{
		enemyAnimation = GetComponent<Animation>();
		Rigid = GetComponent<Rigidbody>();
		agent = GetComponent<NavMeshAgent>();
		bodyCol = GetComponent<Collider>();

		// These run right after the components are fetched, because both setters use the agent and
		// Rigidbody.
		StopAgent(true);
		IsKinematic = true;

		base.Awake();
		healthHUDTransform = entityTransform.Find("HealthHUD");
		gameManager = GameManager.Instance;

		// A subclass that sets spawnState or groundSpawn must do so before calling base.Awake.
		if (spawnState == null)
		{
			if (groundSpawn)
			{
				spawnState = EnemySpawnState.Instance;
			}
			else
			{
				spawnState = new EnemySpawnJumpState();
			}
		}

		isRange = this is EnemyRange;
		
		// The machine starts in the spawn state, and Spawn enters it again each time the enemy is
		// spawned.
		stateMachine = new StateMachine<Enemy>(this, spawnState, null);
	}

	private void FixedUpdate()
	{
		// Cancels upward velocity every physics step so collisions can't lift the enemy; downward
		// speed is kept.
		Vector3 prevVelocity = rigid.velocity;
		if (prevVelocity.y > 0f)
		{
			prevVelocity.y = 0f;
			rigid.velocity = prevVelocity;
		}

		stateMachine.Update();
	}

	public GameEntity Target
	{
		get; protected set;
	}

	public float TargetSqDistance
	{
		get; protected set;
	}

	public bool EnlargeSight
	{
		set
		{
			// Recomputed from sqSightRadius on every set, so later changes to sqSightRadius reach
			// currSqSightRadius only after this is set again.
			currSqSightRadius = sqSightRadius;
			if (value)
			{
				currSqSightRadius += SQSIGHT_RADIUS_OFFSET;
			}
		}
	}

	public virtual void UpdateTargetOnSpawn()
	{
		// Searches around the spawn point rather than the current position. An inactive ranger is
		// dropped and the distance set to 10000; if no ranger is found, TargetSqDistance keeps its
		// old value.
		TargetInfo t = gameManager.GetClosestRanger(spawnPosition, currSqSightRadius);
		GameEntity newTarget = t.entity;
		if (newTarget != null)
		{
			if (newTarget.gameObject.activeSelf)
			{
				TargetSqDistance = GameUtil.GetSqDistance(newTarget.Position, Position);
			}
			else
			{
				newTarget = null;
				TargetSqDistance = 10000f;
			}
		}
		
		Target = newTarget;
	}

	public virtual void UpdateTarget()
	{
		TargetInfo t = gameManager.GetClosestRanger(Position, currSqSightRadius);
		GameEntity newTarget = t.entity;
		if (newTarget != null && !newTarget.gameObject.activeSelf)
		{
			newTarget = null;
		}
		
		Target = newTarget;
		// The distance comes from the search even when the found ranger was dropped for being
		// inactive.
		TargetSqDistance = t.sqDistance;
	}

	public void Move(Vector3 offset)
	{
		agent.Move(offset);
	}

	public int SpawnId
	{
		get { return id; }
	}

	public void Spawn(int spawnId, Vector3 position)
	{
		alive = true;
		KilledByRanger = false;
		Hitter = null;
		
		id = spawnId;
		spawnPosition = position;
		Health = status.maxHP;
		Forward = Vector3.back;

		OnPreSpawn();
		
		gameObject.SetActive(true);
		// ForceJumpSpawn uses a fresh jump state for this spawn only, and DoDie clears the flag.
		State<Enemy> prevSpawnState = ForceJumpSpawn ? new EnemySpawnJumpState() as State<Enemy> : spawnState;
		stateMachine.ChangeState(prevSpawnState);
		// Clears the previous state left over from an earlier life.
		stateMachine.PreviousState = null;

		SoundManager.PlaySFX("ESpawn", 1f);
		// Bosses play the voice only when no other enemies are counted. The roll runs 0–99 and
		// plays below 20; rand % 2 + 1 picks variant 1 or 2, so 7 gives "spawnBoredom2".
		if (!(this is EnemyBoss) || gameManager.EnemyCount == 0)
		{
			int rand = UnityEngine.Random.Range(0, 100);
			if (rand < 20)
			{
				SoundManager.PlayVA("spawnBoredom" + (rand % 2 + 1));
			}
		}
		
		if (SpawnVortex)
		{
			Vector3 pos = spawnPosition;
			ParticleManager.FXType fxType;
			// Ground spawns get a flat vortex 0.1 above the spawn point; jump spawns get a
			// vertical one 3 units up.
			if (groundSpawn && !ForceJumpSpawn)
			{
				fxType = ParticleManager.FXType.VortexHorizontal;
				pos.y += 0.1f;
			}
			else
			{
				fxType = ParticleManager.FXType.VortexVertical;				
				pos.y += 3f;
			}
			
			Singleton<ParticleManager>.Instance.PlayFX(fxType, pos);
		}

		EnlargeSight = false;

		// Passes the state actually entered, so the wait ends when that state is left.
		StartCoroutine(UpdateSpawnPosition(prevSpawnState));
	}

	private IEnumerator UpdateSpawnPosition(State<Enemy> currSpawnState)
	{
		// Blocks damage for the whole spawn state and for one frame after it.
		Invincible = true;
		while (stateMachine.CurrentState == currSpawnState)
		{
			yield return null;
		}
		

		yield return null;
		Invincible = false;

		OnPostSpawn();
		// Recomputes currSqSightRadius after OnPostSpawn, picking up any sqSightRadius set there.
		EnlargeSight = false;

		Singleton<TrackManager>.Instance.TrackObject(this);
	}

	protected virtual void OnPreSpawn()
	{

	}

	protected virtual void OnPostSpawn()
	{
		// Replaces the requested spawn point with where the enemy actually ended up after its
		// spawn state.
		spawnPosition = Position;
	}

	internal StateMachine<Enemy> GetFSM ()
	{
		return stateMachine;
	}

	internal virtual void PlayHit()
	{
		enemyAnimation.Play("Hit");
	}

	internal virtual void PlayIdle()
	{
		enemyAnimation.CrossFade("Idle", 0.2f);
	}

	internal void PlayRun()
	{
		enemyAnimation.CrossFade("Run", 0.2f);
	}

	public bool KilledByRanger
	{
		get; set;
	}

	internal void DoDie()
	{
		if (Health > 0)
		{ // KASUS: hp enemy sudah di bawah 1 karena di attack berkali2, TP ante di set jadi 0 spy pasti mati
			Health = 0;
		}
		
		alive = false;

		// No voice plays when the enemy leaves through HiderExitState. Bosses never play it; other
		// enemies play it when they are the last one or on a 20% roll.
		if (!(GetFSM().CurrentState is HiderExitState))
		{
			int rand = UnityEngine.Random.Range(0, 100);
			if (!(this is EnemyBoss))
			{
				if (gameManager.EnemyCount == 1 || rand < 20)
				{
					SoundManager.PlayVA("dieBoredom");
				}
			}
		}
		
		// Stops combos and the spawn coroutine on this enemy; the death sequence is then started
		// through the game manager.
		StopAllCoroutines();
		gameManager.StartGameCoroutine(StartDie());

		if (ForceJumpSpawn)
		{
			ForceJumpSpawn = false;
		}
	}

	private IEnumerator StartDie()
	{
		yield return StartCoroutine(Die());

		// Drops need the static ItemDrop switch and an exit other than HiderExitState.
		if (!(GetFSM().CurrentState is HiderExitState) && ItemDrop)
		{
			TryDrop(Position);
		}
		
		enemyAnimation.Stop();
		
		entityObject.SetActive(false); // ini jangan dipindah jadi diisi di override die peer class :p (bigboss/boss)
		
		if (this is EnemyBoss  || SpawnId != -1)
		{ 
			gameManager.NotifyEnemyDead(SpawnId); // ini parameternya SpawnId dibanding this krn ada field reference StageDynamicEnemies.bosses[x] (yg sudah diclone)
		}
		else
		{
			gameManager.NotifyEnemyDead(this);
		}
	}

	protected virtual IEnumerator Die()
	{
		// Waits the clip length in scaled time before playing the dead effect.
		float len = enemyAnimation["Die"].length;
		enemyAnimation.Play("Die");
		yield return new WaitForSeconds(len);

		if (!(GetFSM().CurrentState is HiderExitState))
		{
			Vector3 pos = Position;
			Singleton<ParticleManager>.Instance.PlayFX(ParticleManager.FXType.BoredomDeadFX, pos);
		}
	}

	internal void DoCombo(Combo c)
	{
		// Started by name so StopCombo can stop it by the same name.
		StartCoroutine("StartCombo", c);		
		OnCombo(c);
	}

	protected virtual void OnCombo(Combo c)
	{

	}
	
	internal void StopCombo()
	{
		// Does nothing unless a combo is running; otherwise it cuts the clip and disables the
		// current combo's colliders.
		if (Attacking)
		{
			StopCoroutine("StartCombo");
			enemyAnimation.Stop();

			Collider[] cols = CurrentCombo.colliders;
			foreach (Collider col in cols)
			{
				col.enabled = false;
			}
			
			CurrentCombo = Combo.None;
			Attacking = false;
		}
	}

	/// <summary>
	/// startDamage and endDamage are seconds of elapsed time. With 0.3, 0.6 and a 1.0 s clip,
	/// colliders turn on the first frame past 0.3 and off the first frame past 0.6; if a single
	/// frame crosses both marks, they never turn on.
	/// </summary>
	protected IEnumerator StartCombo(Combo c)
	{
		Attacking = true;
		CurrentCombo = c;

		Collider[] cols = c.colliders;
		float startDamage = c.startDamage;
		float endDamage = c.endDamage;

		float comboTime = enemyAnimation[c.name].length;		
		enemyAnimation.Play(c.name);
		
		bool damageStarted = false;
		bool damageEnded = false;

		float elapsedTime = 0;
		while (elapsedTime < comboTime)
		{
			yield return null;
			elapsedTime += Time.deltaTime;

			if (!damageEnded)
			{
				if (elapsedTime > endDamage)
				{
					damageEnded = true;
					for (int i = 0; i < cols.Length; i++)
					{
						cols[i].enabled = false;
					}
				}
				else if (!damageStarted && elapsedTime > startDamage)
				{
					damageStarted = true;
					for (int i = 0; i < cols.Length; i++)
					{
						cols[i].enabled = true;
					}
				}
			}
		}

		// Covers a clip shorter than endDamage, so colliders never stay on after the combo ends.
		if (!damageEnded)
		{
			for (int i = 0; i < cols.Length; i++)
			{
				cols[i].enabled = false;
			}
		}

		CurrentCombo = Combo.None;
		Attacking = false;
	}

	/// <summary>
	/// Times the start from the clip's own time rather than summed deltaTime, then leaves the
	/// colliders on and Attacking set. Nothing here ends it, but StopCombo disables the current
	/// combo's colliders.
	/// </summary>
	protected IEnumerator StartComboForever(Combo c)
	{
		Attacking = true;
		CurrentCombo = c;
		
		Collider[] cols = c.colliders;
		float startDamage = c.startDamage;
		
		enemyAnimation.Play(c.name);
		AnimationState animState = enemyAnimation[c.name];
		while (animState.time < startDamage)
		{
			yield return null;
		}
		
		for (int i = 0; i < cols.Length; i++)
		{
			cols[i].enabled = true;
		}
	}

	public virtual TrackType TrackType
	{
		get { return TrackType.Enemy; }
	}

	public virtual Vector3 WorldPosition
	{
		get 
		{
			return Position;
		}
	}

	public Vector3 ViewportPosition
	{
		get; set;
	}

	public bool Tracked
	{
		get; set;
	}

	/// <summary>
	/// An enemy counts as visible to trackers only while it is alive.
	/// </summary>
	public bool Visible
	{
		get { return alive; }
	}

	public Vector3 HealthPosition
	{
		get { return healthHUDTransform.position; }
	}

	public bool HealthTracked
	{
		get; set;
	}

	protected void AddDropItem(ItemType type, int count, int rate)
	{
		dropList.Add(new DropItem(type, count, rate));
	}

	protected void AddDropItem(CrystalColor crystal, int count, int rate)
	{
		dropList.Add(new DropItem(crystal, count, rate));
	}

	protected void SetDropBall(int normalCount, int mediumCount, int largeCount)
	{
		ballCounts[0] = normalCount;
		ballCounts[1] = mediumCount;
		ballCounts[2] = largeCount;
	}

	private struct DropItem
	{
		internal readonly ItemType Type;
		internal readonly CrystalColor Crystal;
		internal readonly int DropCount;
		internal readonly int DropRate;

		internal DropItem(ItemType type, int count, int rate)
		{
			Type = type;
			// Non-crystal items store Red as a filler crystal, which TryDropItem ignores for them.
			Crystal = CrystalColor.Red;
			DropCount = count;
			DropRate = rate;
		}

		internal DropItem(CrystalColor color, int count, int rate) : this(ItemType.Crystal, count, rate)
		{
			Crystal = color;
		}
	}

	private void TryDropBall(Vector3 pos)
	{
		// One roll against 50 plus BonusDropRate percent decides whether any balls drop.
		int rand = UnityEngine.Random.Range(0, 100);
		const int OFFSET = 50;
		int dropRate = OFFSET + gameManager.BonusDropRate;

		if (rand < dropRate)
		{
			// Only the first tier with a positive count is used, giving 0 to count balls and
			// nothing on 0. Example: counts {0,2,0} give 0–2 medium balls.
			for (int i = 0; i < ballCounts.Length; ++i)
			{
				int count = ballCounts[i];
				if (count > 0)
				{
					rand = UnityEngine.Random.Range(0, count + 1);
                    if (rand > 0)
                    {
                        // The tier index is added to NormalBall, which relies on the medium and
                        // large ball types following it in ItemType.
                        Singleton<ItemManager>.Instance.SpawnItem((ItemType)(ItemType.NormalBall + i), pos, rand);
                    }

					break;
				}
			}
		}
	}

	private void TryDropItem(Vector3 pos)
	{
		if (dropList.Count > 0)
		{
			int rand = UnityEngine.Random.Range(0, 100);
			const int OFFSET = 50;
			int dropRate = OFFSET + gameManager.BonusDropRate;
			// The same roll both gates drops and picks the item.
			bool dropped = rand < dropRate;
			
			int cumDropRate = 0;
			foreach (DropItem t in dropList)
			{
				int i = t.DropRate;
				cumDropRate += i;
				// Rates add up in list order, so rates 30 and 20 give bands 0–29 and 30–49, and a
				// roll of 40 picks the second item. A rate of 100 or more drops whenever the loop
				// reaches it, even if the roll failed; only the first match drops.
				if (i >= 100 || (dropped && rand < cumDropRate))
				{
					if (t.Type == ItemType.Crystal)
					{
						// The count is uniform from 1 to DropCount inclusive.
						int dropCount = UnityEngine.Random.Range(1, t.DropCount + 1);
						Singleton<ItemManager>.Instance.SpawnItem(t.Crystal, pos, dropCount);
					}
					else
					{
						Singleton<ItemManager>.Instance.SpawnItem(t.Type, pos, UnityEngine.Random.Range(1, t.DropCount + 1));
					}

					break;
				}
			}
		}
	}

	internal void TryDrop(Vector3 pos)
	{
		// Balls and items are rolled separately, so both can drop together.
		TryDropBall(pos);
		TryDropItem(pos);
	}

	internal bool IsKinematic
	{
		get { return isKinematic; }
		set 
		{
			isKinematic = value;
			// The Rigidbody's own isKinematic flag is left untouched; here "kinematic" means no
			// gravity and frozen in place.
			rigid.useGravity = !isKinematic;

			if (isKinematic)
			{
				rigid.constraints = RigidbodyConstraints.FreezeAll;
			}
			else
			{
				rigid.constraints = nonKineConstraints;
			}
		}
	}

	internal bool Knockback
	{
		set 
		{
			// Writes the field directly: enabling knockback turns gravity on, and disabling it
			// freezes the body as IsKinematic = true does.
			isKinematic = !value;
			rigid.useGravity = !isKinematic;
			
			if (value)
			{
				rigid.constraints = knockbackConstraints;
			}
			else
			{
				rigid.constraints = RigidbodyConstraints.FreezeAll;
			}
		}
	}

	internal void StopAgent(bool stopUpdates)
	{
		// Skipped while the agent is disabled.
		if (agent.enabled)
		{
			agent.Stop(stopUpdates);
		}
	}

	protected enum KnockDash
	{
		Strong,
		Moderate,
		Slight,
		Immovable
	}

	public Transform ChatTransform
	{
		get { return healthHUDTransform; }
	}

	public static Status GetStatus(float hpMod, float atkMod, float defMod, float spdMod)
	{
		// Each stat is base × modifier × 10, truncated to int; speed is not multiplied by 10.
		// Example: hpMod 3.5 gives 50 × 3.5 × 10 = 1750 HP.
		return new Status
		{
			maxHP = (int)(BaseStatus.maxHP * hpMod * 10.0f),
			attack = (int)(BaseStatus.attack * atkMod * 10.0f),
			defense = (int)(BaseStatus.defense * defMod * 10.0f),
			speed = BaseStatus.speed * spdMod,
		};
	}
}
