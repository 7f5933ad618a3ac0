using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The player's ranger (or the versus opponent's copy): stats from its level and points, the state machine its
/// controller drives, melee combos, the laser gun, the picked-up weapon, and henshin into ranger mode with its special.
/// Needs children "Normal" and "Super" (each with an Animation), a CharacterController and a CapsuleCollider.
/// </summary>
public abstract class OwnRanger : GameEntity, ISpeaker {
	#region data
	/// <summary>
	/// Numbers no file gives. Per ranger: base maxHP, attack and defense (each times GLOBAL_MOD) and speed at level 1;
	/// ranger mode power (stat factor) and time (seconds of a full special bar) with no ranger point; bot time
	/// (seconds); crystal bonus rate; drop rate.
	/// </summary>
	private static readonly Dictionary<RangerType, float[]> DATA = new Dictionary<RangerType, float[]> {
		//                                   hp   atk  def  spd  power time bot  crystal drop
		{ RangerType.Tako,    new float[] { 100, 10,  5,   8f,  1.5f, 20f, 30f, 0.1f,  0.9f } },
		{ RangerType.Pinat,   new float[] { 120, 12,  6,   7f,  1.5f, 18f, 30f, 0.05f, 0.95f } },
		{ RangerType.Tarra,   new float[] { 80,  9,   4,   8f,  1.5f, 20f, 30f, 0.2f,  0.8f } },
		{ RangerType.Towa,    new float[] { 130, 13,  7,   6f,  1.4f, 18f, 30f, 0.05f, 0.9f } },
		{ RangerType.Jasteen, new float[] { 90,  11,  4,   9f,  1.6f, 16f, 30f, 0.15f, 0.85f } },
	};
	private const float STAT_GROWTH = 0.1f, SPEED_GROWTH = 0.01f;		// share of the base gained per level and per chara point
	private const float POWER_PER_POINT = 0.05f, TIME_PER_POINT = 1f;	// gained per ranger point
	private const int MAX_SP = 100, SP_PER_HIT = 5, EXP_PER_LEVEL = 100;	// MaxExperience = EXP_PER_LEVEL * Level
	private const float JUMP_SPEED = 8f, SIGHT_SQRANGE = 64f, GUN_SQRANGE = 400f, DYING_RATE = 0.2f, COMBO_BREAK_TIME = 2f;
	private const float TRAIL_TIME = 0.5f;
	private const int REALGROUND_MASK = 1 << 0xc;
	#endregion

	#region events
	internal event Action OnNoAmmo, OnSpecialFull;
	internal event Action<bool> OnAutoAimChanged, OnWeaponSwapped;
	internal event Action<int> OnAmmoChanged, OnComboChained, OnExpGained;
	#endregion

	#region non static variables
	protected GameManager gameManager;
	protected CameraControl gCamera;
	protected StateMachine<OwnRanger> stateMachine;
	protected Status normalStatus, rangerStatus;
	protected Combo[] normalCombos, superCombos;
	protected GameObject normalObj, superObj;
	protected Animation rangerAnimation, superAnimation;
	protected List<WeaponTrail> trails = new List<WeaponTrail>();
	protected bool rangerMode;
	protected float meleeSqDistance, rangerMeleeSqDistance, startWeaponDamage, endWeaponDamage;

	private Animation normalAnimation;
	private CharacterController charController;
	private CapsuleCollider bodyCollider;
	private Rigidbody rigid;
	private Transform chatTransform, weaponSlot;
	private Vector3 velocity;
	private State<OwnRanger> comboState, comboDashState, dashState, defendState, gunIdleState, gunRunState, hitState, knockbackState, dieState;
	private float rangerTime, lastHitTime;
	private int gunPower, specialPoint, comboCount;
	private bool usingGun, autoAim, inSpecial;
	private WeaponCollectible customWeapon;
	private Combo[] weaponCombos;
	private Expression baseExpression;
	#endregion

	internal static bool InitMyRanger { get; set; }

	/// <summary>
	/// Base status at a level with chara points spent: each level past 1 and each point adds STAT_GROWTH of the
	/// base (SPEED_GROWTH for speed).
	/// </summary>
	internal static Status GetNormalStatus(RangerType type, int level, int charaPoint) {
		float[] d = DATA[type];
		int n = level - 1 + charaPoint;
		float g = 1f + STAT_GROWTH * n;
		return new Status((int)(d[0] * g) * GLOBAL_MOD, MAX_SP, (int)(d[1] * g) * GLOBAL_MOD, (int)(d[2] * g) * GLOBAL_MOD, d[3] * (1f + SPEED_GROWTH * n));
	}

	/// <summary>
	/// Ranger mode: { power, the factor on the base stats; time, the seconds a full special bar lasts }.
	/// </summary>
	internal static float[] GetRangerStatus(RangerType type, int rangerPoint) {
		float[] d = DATA[type];
		return new float[] { d[4] + POWER_PER_POINT * rangerPoint, d[5] + TIME_PER_POINT * rangerPoint };
	}

	#region properties
	public RangerType Type { get; protected set; }
	public BotType Bot { get; protected set; }
	public Animation RangerAnimation { get { return rangerAnimation; } }
	public CharacterController CharController { get { return charController; } }
	public NavMeshAgent Agent { get; private set; }
	public Sprite AvatarIcon { get; private set; }
	internal RangerController Controller { get; set; }
	internal TargetInfo Target { get; set; }
	internal Vector3 AimDirection { get; set; }
	internal Vector3 BulletLocalPos { get; set; }
	internal Vector3 Velocity { get { return velocity; } set { velocity = value; } }
	internal bool Busy { get; set; }
	internal bool IsDefend { get; set; }
	internal bool ComboHit { get; private set; }
	internal bool TargetHit { get; set; }
	internal bool IsMyRanger { get; private set; }
	internal bool Synchronizing { get; set; }
	internal bool IsStartingRangerMode { get; private set; }
	internal bool RangerMode { get { return rangerMode; } }
	internal bool UsingGun { get { return usingGun && !rangerMode; } }
	internal bool IsUsingCustomWeapon { get { return customWeapon != null; } }
	internal bool IsGrounded { get { return charController.isGrounded; } }
	internal bool IsDying { get { return health > 0 && health <= status.maxHP * DYING_RATE; } }
	internal bool AnyAmmo { get { return Ammo > 0; } }
	internal int Ammo { get; private set; }
	internal int Level { get; private set; }
	internal int Experience { get; private set; }
	internal int MaxExperience { get { return EXP_PER_LEVEL * Level; } }
	internal int DamageReceived { get; private set; }
	internal int RangerModeCount { get; private set; }
	internal int SpecialCount { get; private set; }
	internal int DamagerLayer { get { return LayerMask.NameToLayer(IsMyRanger ? "RangerDamager" : "OpponentDamager"); } }
	internal float BotTime { get { return DATA[Type][6]; } }
	internal float CrystalBonus { get { return DATA[Type][7]; } }
	internal float DropRate { get { return DATA[Type][8]; } }
	internal bool BodyCollider { get { return bodyCollider.enabled; } set { bodyCollider.enabled = value; } }

	internal bool AutoAim {
		get { return autoAim; }
		set {
			autoAim = value;
			if(HUD != null) HUD.OnAutoAim(value);
			if(OnAutoAimChanged != null) OnAutoAimChanged(value);
		}
	}

	public override int Health {
		get { return base.Health; }
		protected set {
			int old = health;
			bool dying = IsDying;
			base.Health = value;
			if(health < old) DamageReceived += old - health;
			if(HUD != null) {
				HUD.OnHealthChanged();
				if(!dying && IsDying) SoundManager.PlaySFX("Sekarat");
			}
		}
	}

	/// <summary>
	/// 0..maxSP. Hits fill it outside ranger mode; reaching the top raises OnSpecialFull. In ranger mode it drains
	/// over the ranger time, and the special spends the rest.
	/// </summary>
	internal virtual int SpecialPoint {
		get { return specialPoint; }
		set {
			int sp = Mathf.Min(value < 0 ? 0 : value, status.maxSP);
			if(sp == specialPoint) return;
			specialPoint = sp;
			if(HUD != null) HUD.OnSpecialChanged();
			if(sp == status.maxSP && !rangerMode) {
				if(OnSpecialFull != null) OnSpecialFull();
				if(HUD != null) HUD.OnSpecialMax();
			}
		}
	}

	internal virtual float MeleeSqDistance { get { return rangerMode ? rangerMeleeSqDistance : meleeSqDistance; } }
	protected virtual float SqSightRange { get { return UsingGun ? GUN_SQRANGE : SIGHT_SQRANGE; } }

	internal virtual State<OwnRanger> IdleState { get { return UsingGun ? gunIdleState : RangerIdleState.Instance; } }
	internal virtual State<OwnRanger> ComboState { get { return comboState; } }
	internal virtual State<OwnRanger> ComboDashState { get { return comboDashState; } }
	internal State<OwnRanger> DashState { get { return dashState; } }
	internal State<OwnRanger> DefendState { get { return defendState; } }
	internal State<OwnRanger> GunRunState { get { return gunRunState; } }
	internal State<OwnRanger> HitState { get { return hitState; } }
	internal State<OwnRanger> KnockbackState { get { return knockbackState; } }

	public Transform ChatTransform {
		get {
			if(chatTransform == null) chatTransform = entityTransform.Find("ChatHUD");
			return chatTransform;
		}
	}

	/// <summary>
	/// The HUD of the player's own ranger; null for the versus opponent and until the game manager is known.
	/// </summary>
	private GameplayGUI HUD { get { return IsMyRanger && gameManager != null ? gameManager.PlayGUI : null; } }
	#endregion

	#region unity methods
	/// <summary>
	/// Subclasses set Type and Bot first. Level and points are the saved ones (PersonalManager), or the versus
	/// opponent's as the handshake gave them.
	/// </summary>
	protected override void Awake() {
		IsMyRanger = InitMyRanger;
		PersonalManager pm = PersonalManager.Instance;
		int charaPoint, rangerPoint;
		if(IsMyRanger) {
			Level = pm.GetLevel(Type);
			Experience = pm.GetExperience(Type);
			charaPoint = pm.GetCharaPoint(Type);
			rangerPoint = pm.GetRangerPoint(Type);
			gunPower = pm.GetGunPower(pm.GetGun(Type));
		} else {
			Level = GameManager.OpponentCharaLevel;
			charaPoint = GameManager.OpponentCharaPoint;
			rangerPoint = GameManager.OpponentRangerPoint;
			gunPower = pm.GetGunPower(GameManager.OpponentRangerGun);
			autoAim = GameManager.OpponentAutoAim;
		}
		normalStatus = GetNormalStatus(Type, Level, charaPoint);
		float[] r = GetRangerStatus(Type, rangerPoint);
		rangerStatus = new Status((int)(normalStatus.maxHP * r[0]), normalStatus.maxSP, (int)(normalStatus.attack * r[0]),
			(int)(normalStatus.defense * r[0]), normalStatus.speed * r[0]);
		rangerTime = r[1];
		status = normalStatus;

		base.Awake();
		// Before the game manager is known: the HUD builds its panels in its Start, and reads the icon there.
		ChangeExpression(Expression.Normal, true);

		gameManager = GameManager.Instance;
		gCamera = gameManager.MainCamera;
		charController = GetComponent<CharacterController>();
		bodyCollider = GetComponent<CapsuleCollider>();
		rigid = GetComponent<Rigidbody>();
		Agent = GetComponent<NavMeshAgent>();

		normalObj = entityTransform.Find("Normal").gameObject;
		superObj = entityTransform.Find("Super").gameObject;
		normalAnimation = normalObj.animation;
		superAnimation = superObj.animation;
		rangerAnimation = normalAnimation;
		superObj.SetActive(false);

		comboState = new RangerComboState(this);
		comboDashState = new RangerComboDashState();
		dashState = new RangerDashState();
		defendState = new RangerDefendState();
		gunIdleState = new RangerGunIdleState(this);
		gunRunState = new RangerGunRunState(this);
		hitState = new RangerHitState();
		knockbackState = new RangerKnockbackState();
		dieState = new RangerDieState();
		// Inert until the controller starts (OnStart) and changes to idle.
		stateMachine = new StateMachine<OwnRanger>(this, RangerBusyState.Instance);
		Controller = IsMyRanger ? (RangerController)new RangerControllerManual(this) : new RangerControllerOpponent(this);
	}

	/// <summary>
	/// The game manager starts the player's ranger (OnStart); the opponent's copy starts by itself.
	/// </summary>
	private void Start() {
		if(!IsMyRanger) OnStart();
	}

	private void FixedUpdate() {
		Controller.FixedUpdate();
	}

	private void Update() {
		if(health > 0) Controller.Update();
		// The hit count breaks when no hit lands for COMBO_BREAK_TIME.
		if(comboCount > 0 && Time.time - lastHitTime > COMBO_BREAK_TIME) {
			comboCount = 0;
			if(OnComboChained != null) OnComboChained(0);
		}
	}

	private void LateUpdate() {
		DoLateUpdate();
	}
	#endregion

	#region control
	internal StateMachine<OwnRanger> GetFSM() {
		return stateMachine;
	}

	/// <summary>
	/// The battle starts for this ranger; the player's own counts as used.
	/// </summary>
	internal void OnStart() {
		if(IsMyRanger) PersonalManager.Instance.SetRangerUsed(Type);
		Controller.Start();
	}

	/// <summary>
	/// Sets the horizontal velocity from a movement direction at full speed, and the vertical one from gravity:
	/// GRAVITY_VALUE presses it down on the ground and is added each second in the air. True when moving.
	/// </summary>
	internal bool Move(Vector3 movement) {
		bool moving = movement != Vector3.zero;
		movement.Normalize();
		velocity.x = movement.x * status.speed;
		velocity.z = movement.z * status.speed;
		if(IsGrounded && velocity.y <= 0f) {
			velocity.y = GameManager.GRAVITY_VALUE;
		} else {
			velocity.y += GameManager.GRAVITY_VALUE * Time.deltaTime;
		}
		return moving;
	}

	/// <summary>
	/// Moves by the controller and faces where it moves.
	/// </summary>
	internal bool MoveLookAt() {
		Vector3 movement = Controller.Movement;
		bool moving = Move(movement);
		LookAt(movement);
		return moving;
	}

	/// <summary>
	/// Moves by the controller and faces dir (aiming), moving or not.
	/// </summary>
	internal bool MoveLookAt(Vector3 dir) {
		bool moving = Move(Controller.Movement);
		LookAt(dir);
		return moving;
	}

	internal void Jump() {
		velocity.y = JUMP_SPEED;
		rangerAnimation.Play("JumpUp");
		SoundManager.PlayVA("jump");
		if(IsMyRanger) gameManager.OnJump();
	}

	internal void RigidMovePosition() {
		rigid.MovePosition(Position + velocity * Time.deltaTime);
	}

	/// <summary>
	/// Standing on the ground layer itself, not on a prop or an enemy.
	/// </summary>
	internal bool IsReallyGrounded() {
		RaycastHit hit;
		return Physics.Raycast(Position + Vector3.up * 0.5f, Vector3.down, out hit, 1f, REALGROUND_MASK);
	}

	internal void EnterDash() {
		rangerAnimation.Play("Dash");
		if(IsMyRanger) gameManager.OnDash();
	}

	internal void ExitDash() {
		rangerAnimation.Stop();
	}

	internal void EnterDefend() {
		if(IsMyRanger) gameManager.OnDefend();
	}

	internal void ExitDefend() {
		IsDefend = false;
		if(IsMyRanger) gameManager.OnExitDefend();
	}

	/// <summary>
	/// Closest enemy (or prop) in sight: in front for melee, all around for the gun.
	/// </summary>
	internal virtual void UpdateTarget() {
		float sq = SqSightRange;
		Target = UsingGun ? gameManager.GetClosestEnemy(this, sq) : gameManager.GetClosestEnemyForward(this, sq);
		if(Target.entity == null) {
			TargetInfo prop = UsingGun ? gameManager.GetClosestProp(Position, sq) : gameManager.GetClosestPropForward(Position, sq, Forward);
			if(prop.entity != null) Target = prop;
		}
	}

	/// <summary>
	/// Direction to the closest enemy, taken as the one that hit; zero when none is in sight.
	/// </summary>
	internal Vector3 GetHitterDirection() {
		GameEntity e = gameManager.GetClosestEnemy(this, SqSightRange).entity;
		if(e == null) return Vector3.zero;
		Vector3 dir = e.Position - Position;
		dir.y = 0f;
		dir.Normalize();
		return dir;
	}
	#endregion

	#region melee
	internal Combo[] GetCombos() {
		return rangerMode ? superCombos : customWeapon != null ? weaponCombos : normalCombos;
	}

	internal void DoCombo(Combo c) {
		OnCombo(c);
	}

	/// <summary>
	/// Plays the combo (by name, so StopCombo can stop it) and wears the picked-up weapon.
	/// </summary>
	protected virtual void OnCombo(Combo c) {
		StartCoroutine("StartCombo", c);
		if(customWeapon != null) customWeapon.Use();
	}

	/// <summary>
	/// Plays the combo's clip and voice; its colliders are on from startDamage to endDamage seconds into the clip
	/// (the ranger's weapon window for the picked-up weapon), with the weapon trails in ranger mode.
	/// </summary>
	private IEnumerator StartCombo(Combo c) {
		Attacking = true;
		CurrentCombo = c;
		ComboHit = false;
		bool weapon = customWeapon != null && c == customWeapon.WeaponCombo;
		float startDamage = weapon ? startWeaponDamage : c.startDamage;
		float endDamage = weapon ? endWeaponDamage : c.endDamage;
		float comboTime = rangerAnimation[c.name].length;
		rangerAnimation.Play(c.name);
		if(!string.IsNullOrEmpty(c.sfx)) SoundManager.PlayVA(c.sfx);

		bool damageStarted = false, damageEnded = false;
		float elapsedTime = 0f;
		while(elapsedTime < comboTime) {
			yield return null;
			elapsedTime += Time.deltaTime;
			if(!damageEnded) {
				if(elapsedTime > endDamage) {
					damageEnded = true;
					SetColliders(c.colliders, false);
				} else if(!damageStarted && elapsedTime > startDamage) {
					damageStarted = true;
					SetColliders(c.colliders, true);
					if(rangerMode) {
						foreach(WeaponTrail trail in trails) trail.SetTime(TRAIL_TIME, 0f, 1f);
					}
				}
			}
		}
		if(!damageEnded) SetColliders(c.colliders, false);
		CurrentCombo = Combo.None;
		Attacking = false;
	}

	/// <summary>
	/// Leaving the combo state: the running combo stops with its colliders off, and a busy combo is over.
	/// </summary>
	internal void StopCombo() {
		Busy = false;
		if(Attacking) {
			StopCoroutine("StartCombo");
			SetColliders(CurrentCombo.colliders, false);
			CurrentCombo = Combo.None;
			Attacking = false;
		}
	}

	private static void SetColliders(Collider[] cols, bool on) {
		foreach(Collider col in cols) col.enabled = on;
	}

	/// <summary>
	/// A combo, projectile or shot landed on target: fills the special bar outside ranger mode.
	/// pos is where it came from.
	/// </summary>
	internal void OnComboHit(Vector3 pos, GameObject target) {
		ComboHit = true;
		if(Target.entity != null && Target.entity.gameObject == target) TargetHit = true;
		if(!rangerMode && !IsStartingRangerMode) SpecialPoint += SP_PER_HIT;
		SoundManager.PlaySFX(UsingGun ? "BulletHit" : CurrentCombo.attackType == AttackType.Knockback ? "RFinalComboHit" : "RComboHit");
		ShowHit((pos + target.transform.position) * 0.5f);
	}

	/// <summary>
	/// A special's hit (a meteor): counts in the chain, fills nothing.
	/// </summary>
	internal void OnAttackHit(GameObject target) {
		ShowHit(target.transform.position);
	}

	private void ShowHit(Vector3 pos) {
		lastHitTime = Time.time;
		if(OnComboChained != null) OnComboChained(++comboCount);
		pos.y += 1f;
		if(rangerMode) {
			ParticleManager.Instance.PlaySuperRangerHitFX(Type, pos);
		} else {
			ParticleManager.Instance.PlayFX(ParticleManager.FXType.RangerHitFX, pos);
		}
	}
	#endregion

	#region weapons
	internal void AddAmmo(int amount) {
		Ammo += amount;
		if(OnAmmoChanged != null) OnAmmoChanged(Ammo);
	}

	/// <summary>
	/// Shoots the laser at the closest enemy (or prop) in front within gun range, for the gun's power. Without
	/// ammo it only raises OnNoAmmo, as it does when the last shot is spent.
	/// </summary>
	internal void Fire() {
		if(Ammo == 0) {
			if(OnNoAmmo != null) OnNoAmmo();
			return;
		}
		AddAmmo(-1);
		SoundManager.PlaySFX("FireGun");
		if(IsMyRanger) gameManager.OnShoot();
		TargetInfo t = gameManager.GetClosestEnemyForward(this, GUN_SQRANGE);
		if(t.entity == null) t = gameManager.GetClosestPropForward(Position, GUN_SQRANGE, Forward);
		if(t.entity != null && t.entity.GetComponent<Damageable>().ApplyDamage(this, gunPower, AttackType.Normal, 5) >= 0) {
			if(IsMyRanger && t.entity is Enemy) PersonalManager.Instance.AddShootHit();
			OnComboHit(Position + entityTransform.rotation * BulletLocalPos, t.entity.gameObject);
		}
		if(Ammo == 0 && OnNoAmmo != null) OnNoAmmo();
	}

	/// <summary>
	/// The player's aim from the gun joystick; the opponent's comes over Bluetooth.
	/// </summary>
	internal void UpdateAim() {
		if(!IsMyRanger) return;
		Vector2 d = gameManager.PlayGUI.GunJoystick.Direction;
		Vector3 aim = new Vector3(d.x, 0f, d.y);
		if(d != Vector2.zero && aim != AimDirection) {
			AimDirection = aim;
			gameManager.OnAimUpdated();
		}
	}

	/// <summary>
	/// Punch or gun; not in ranger mode, which fights by its super combos. A punch combo under way stops for the new
	/// weapon's idle, as its state would end in the punch idle.
	/// </summary>
	internal void SwapWeapon() {
		if(rangerMode) return;
		usingGun = !usingGun;
		SoundManager.PlaySFX("SwapToGun");
		if(OnWeaponSwapped != null) OnWeaponSwapped(usingGun);
		State<OwnRanger> s = stateMachine.CurrentState;
		if(s == RangerIdleState.Instance || s == RangerRunState.Instance || s == gunIdleState || s == gunRunState || s == comboState || s == comboDashState) {
			stateMachine.ChangeState(IdleState);
		}
	}

	/// <summary>
	/// Holds a picked-up weapon in the normal model's right hand; its combo replaces the normal ones.
	/// </summary>
	internal void SetWeapon(WeaponCollectible weapon) {
		ResetWeapon();
		if(weaponSlot == null) weaponSlot = normalObj.transform.Find("Arma" + Type + "/Base/Body2/Body1/SholdR/ArmR/HandR");
		customWeapon = weapon;
		weaponCombos = new Combo[] { weapon.WeaponCombo };
		weapon.AttachTo(weaponSlot, this);
	}

	/// <summary>
	/// Drops the picked-up weapon (broken, or at henshin) back to the item pool.
	/// </summary>
	internal void ResetWeapon() {
		if(customWeapon == null) return;
		customWeapon.Dispose();
		customWeapon = null;
	}

	internal void OnWeaponBroken() {
		if(customWeapon != null) customWeapon.NotifyWeaponBroken();
	}
	#endregion

	#region henshin and special
	/// <summary>
	/// The henshin button: with a full special bar, henshin; in ranger mode, the special. The player's own action
	/// is sent to the versus opponent.
	/// </summary>
	internal bool TryHenshin() {
		if(!DoHenshinAction()) return false;
		if(IsMyRanger) gameManager.OnHenshinAction();
		return true;
	}

	internal bool DoHenshinAction() {
		if(health <= 0 || Busy || IsStartingRangerMode) return false;
		if(!rangerMode) {
			if(SpecialPoint < status.maxSP) return false;
			StartCoroutine(CHenshin());
		} else {
			if(SpecialPoint <= 0) return false;
			StartCoroutine(CSpecial());
		}
		return true;
	}

	private IEnumerator CHenshin() {
		IsStartingRangerMode = true;
		stateMachine.ChangeState(RangerBusyState.Instance);
		Invincible = true;
		velocity = Vector3.zero;
		ResetWeapon();
		SoundManager.PlayVA("chargeHenshin");
		if(IsMyRanger) {
			// Close-up from 8 ahead and 4 up, in slow motion while charging.
			Vector3 offset = Forward * 8f;
			offset.y += 4f;
			gCamera.Set(offset, Quaternion.LookRotation(-offset));
			Time.timeScale = 0.2f;
		}
		rangerAnimation.Play("Charge");
		yield return new WaitForSeconds(rangerAnimation["Charge"].length);
		SoundManager.PlaySFX("Henshin1");
		rangerAnimation.Play("Henshin");
		yield return new WaitForSeconds(rangerAnimation["Henshin"].length);
		Time.timeScale = 1f;
		SoundManager.PlaySFX("Henshin2");
		SoundManager.PlaySFX("Henshin3");
		ChangeRanger(true);
		rangerAnimation.Play("Henshin");
		yield return new WaitForSeconds(rangerAnimation["Henshin"].length);
		if(IsMyRanger) {
			gCamera.Reset();
			gameManager.NotifyRangerMode(this);
			PersonalManager.Instance.SetRangerTransformed(Type);
		}
		RangerModeCount++;
		Invincible = false;
		IsStartingRangerMode = false;
		stateMachine.ChangeState(IdleState);
		StartCoroutine(CRangerMode());
	}

	/// <summary>
	/// Ranger mode lasts while the special bar does: it drains from full over the ranger time (not during the
	/// special), then the ranger reverts once no busy action is running.
	/// </summary>
	private IEnumerator CRangerMode() {
		float drain = 0f;
		while(rangerMode && (SpecialPoint > 0 || inSpecial)) {
			yield return null;
			if(!inSpecial) {
				drain += status.maxSP * Time.deltaTime / rangerTime;
				int d = (int)drain;
				drain -= d;
				SpecialPoint -= d;
			}
		}
		while(Busy) {
			yield return null;
		}
		if(rangerMode) ChangeRanger(false);
		if(!rangerMode && health > 0) stateMachine.ChangeState(IdleState);
	}

	/// <summary>
	/// The special, once per ranger mode: charge, the ranger's own move, then the bar is spent.
	/// </summary>
	private IEnumerator CSpecial() {
		inSpecial = true;
		stateMachine.ChangeState(RangerBusyState.Instance);
		Invincible = true;
		SpecialCount++;
		yield return StartCoroutine(DoCharge());
		yield return StartCoroutine(DoSpecial());
		Invincible = false;
		SpecialPoint = 0;
		inSpecial = false;
		if(stateMachine.CurrentState == RangerBusyState.Instance) stateMachine.ChangeState(IdleState);
	}

	/// <summary>
	/// The charge before the special, slowed for the player's own ranger.
	/// </summary>
	protected virtual IEnumerator DoCharge() {
		if(IsMyRanger) Time.timeScale = 0.2f;
		rangerAnimation.Play("ChargeSpecial");
		yield return new WaitForSeconds(0.1f);
		Time.timeScale = 1f;
	}

	protected abstract IEnumerator DoSpecial();

	/// <summary>
	/// true shows the super model with the ranger status (health kept in proportion), false the normal one.
	/// </summary>
	protected virtual void ChangeRanger(bool flag) {
		int oldMaxHP = status.maxHP;
		rangerMode = flag;
		normalObj.SetActive(!flag);
		superObj.SetActive(flag);
		rangerAnimation = flag ? superAnimation : normalAnimation;
		status = flag ? rangerStatus : normalStatus;
		health = health * status.maxHP / oldMaxHP;
		foreach(WeaponTrail trail in trails) trail.SetTime(0f, 0f, 1f);
		if(!flag) SoundManager.PlaySFX("RevertRanger");
		ChangeExpression(baseExpression, true);
		OnHenshin();
	}

	/// <summary>
	/// After the form changed: the HUD, the camera's follow speed and the henshin music.
	/// </summary>
	protected virtual void OnHenshin() {
		if(HUD == null) return;
		gCamera.OnHenshin();
		if(rangerMode) {
			gameManager.PlayBGMPriority(GameManager.BGMType.Henshin);
		} else if(gameManager.Playing) {
			gameManager.ResetBGM();
		}
		HUD.OnHenshin();
	}
	#endregion

	#region life
	/// <summary>
	/// Adds experience; each full MaxExperience is a level. Saved for the player's ranger.
	/// </summary>
	internal void AddExperience(int exp) {
		if(OnExpGained != null) OnExpGained(exp);
		Experience += exp;
		int oldLevel = Level;
		while(Experience >= MaxExperience) {
			Experience -= MaxExperience;
			Level++;
		}
		if(IsMyRanger) PersonalManager.Instance.SetExperience(Type, Level, Experience);
		if(Level == oldLevel) {
			if(HUD != null) HUD.OnExpChanged();
			return;
		}
		if(HUD != null) HUD.OnLevelUp();
		SoundManager.PlaySFX("LevelUp");
		SoundManager.PlaySFX("LevelUp2");
		ParticleManager.Instance.PlayFX(ParticleManager.FXType.LevelUpFX, entityTransform, new Vector3(0f, 4f, 0f));
	}

	internal void Die() {
		if(stateMachine.CurrentState == dieState) return;
		if(health > 0) Health = 0;
		StopCombo();
		IsStartingRangerMode = false;
		SoundManager.PlayVA("die");
		stateMachine.ChangeState(dieState);
	}

	/// <summary>
	/// Back to full health in normal form; the caller places the ranger and changes its state.
	/// </summary>
	internal virtual void Revive() {
		IsStartingRangerMode = false;
		inSpecial = false;
		Busy = false;
		Invincible = false;
		IsDefend = false;
		velocity = Vector3.zero;
		if(rangerMode) {
			SpecialPoint = 0;
			ChangeRanger(false);
		}
		Health = status.maxHP;
	}

	internal void OnWin() {
		StopCombo();
		IsDefend = false;
		velocity = Vector3.zero;
	}

	/// <summary>
	/// Before leaving the level: nothing of the ranger keeps running.
	/// </summary>
	internal void CleanUp() {
		StopAllCoroutines();
	}

	/// <summary>
	/// Drives the weapon trails, also after the game ended and the ranger was disabled.
	/// </summary>
	internal void DoLateUpdate() {
		if(!rangerMode) return;
		float time = Time.time, dt = Time.deltaTime;
		foreach(WeaponTrail trail in trails) {
			if(trail.time > 0f) {
				trail.Iterate(time);
				trail.UpdateTrail(time, dt);
			}
		}
	}
	#endregion

	#region expression and animation
	public enum Expression {
		Normal, Smile, Happy, Bling, Pain1, Pain2, Dead
	}

	/// <summary>
	/// Shows e as the avatar icon ("Gameplay/Emoticon/Normal|Super/Type/e"); with permanent, RevertExpression
	/// returns to it.
	/// </summary>
	internal void ChangeExpression(Expression e, bool permanent) {
		if(permanent) baseExpression = e;
		AvatarIcon = UIManager.LoadUISprite("Gameplay/Emoticon/" + (rangerMode ? "Super/" : "Normal/") + Type + "/" + e);
		if(HUD != null) HUD.OnAvatarIconChanged();
	}

	/// <summary>
	/// For 0.5 s; a new one restarts the time.
	/// </summary>
	internal void ChangeExpressionTemporary(Expression e) {
		StopCoroutine("TemporaryExpression");
		StartCoroutine("TemporaryExpression", e);
	}

	private IEnumerator TemporaryExpression(Expression e) {
		ChangeExpression(e, false);
		yield return new WaitForSeconds(0.5f);
		RevertExpression();
	}

	internal void RevertExpression() {
		ChangeExpression(baseExpression, true);
	}

	internal void PlayIdle() {
		rangerAnimation.CrossFade("Idle");
	}

	internal void PlayRun() {
		rangerAnimation.CrossFade("Run");
	}

	internal void PlayJumpDown() {
		rangerAnimation.CrossFade("JumpDown");
	}

	internal void PlayHit() {
		rangerAnimation.Play("Hit");
		SoundManager.PlayVA("hit");
	}

	internal string PlayGrounded() {
		rangerAnimation.Play("Grounded");
		return "Grounded";
	}

	internal string PlayVictory() {
		rangerAnimation.Play("Victory");
		return "Victory";
	}
	#endregion
}
