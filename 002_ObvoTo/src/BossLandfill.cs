/*
 * Runs a stove boss that normally casts a ranged attack and is invincible during it. After the
 * first range attack below 70% health, and 20 seconds without the special, its burning look comes
 * on. From then on it may walk to the arena centre and spin four fire walls for ten seconds. The
 * two cooldown coroutines switch specialCooldown and the range distance back and forth, which
 * selects between the ranged attack and the special. BossLandfillDamageable filters hits and
 * knockbacks by hitter and notifies the boss, and its hit state returns to the range state or the
 * chase state.
 */
using UnityEngine;
using System.Collections;

public class BossLandfill : EnemyBoss {
	/// <summary>
	/// Assigned to rangeSqDistance, so it is a squared reach; the special distance equals the sight
	/// radius.
	/// </summary>
	private const float RANGE_DISTANCE = 14f;
	private const float SPECIAL_DISTANCE = 4000f;
	private const int SPECIAL_COOLDOWN = 20;
	/// <summary>
	/// Seconds allowed for reaching the centre; OnHit also spends it.
	/// </summary>
	private const int TRY_SPECIAL_TIME = 10;
	private const int SPECIAL_TIME = 10;
	private const int ROTATION_NUMBER = 1;
	private const int EXP = 1500;
	const float HP_MOD = 30f;
	const float ATK_MOD = 5f;
	const float DEF_MOD = 5f;
	const float SPD_MOD = 1f;
	private float trySpecialTime;
	private bool normalCooldown;
	/// <summary>
	/// True means the special is blocked and RangeAttack casts the normal attack.
	/// </summary>
	private bool specialCooldown;
	private Combo rangeCombo;
	private Combo specialCombo;
	private GameObject minionA;
	private GameObject minionB;
	private GameObject minionC;
	private GameObject minionD;
	private GameObject fireWallA;
	private GameObject fireWallB;
	private GameObject fireWallC;
	private GameObject fireWallD;
	private ParticleSystem pFireWallA;
	private ParticleSystem pFireWallB;
	private ParticleSystem pFireWallC;
	private ParticleSystem pFireWallD;
	private Material headMat;
	private Material bodyMat;
	private Texture headNormalTex;
	private Texture headBurnTex;
	private Texture bodyNormalTex;
	private Texture bodyBurnTex;
	private ParticleSystem fireFX;
	private int hp70;
	/// <summary>
	/// Set once, on the first range attack below hp70; it starts the special cycle.
	/// </summary>
	private bool allowSpecial;
	
	protected override void Awake() {
		status = GetStatus(HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD);
		Experience = EXP;
		
		name = "Stovloop";
		Type = EnemyType.BossLandfill;
		sqSightRadius = SPECIAL_DISTANCE;
		meleeSqDistance = 0f; // hilangin melee
		rangeSqDistance = RANGE_DISTANCE;
		rangeDelay = 2f;
		
		base.Awake();
		// A maxHP of 1000 gives 700.
		hp70 = (int)(status.maxHP * .7f);
		allowSpecial = false;
		// Only CountSpecialCooldown clears this flag.
		specialCooldown = true;
		trySpecialTime = TRY_SPECIAL_TIME;
		Transform trRoot = entityTransform.Find("ArmaBosKompor");
		Transform trBase = trRoot.Find("Base");
		Transform trBody = trBase.Find("Body");
		Transform trPoros = trBody.Find("Poros");
		
		Transform trMinionA = trPoros.Find("MinionA_0");
		Transform trMinionB = trPoros.Find("MinionB_0");
		Transform trMinionC = trPoros.Find("MinionC_0");
		Transform trMinionD = trPoros.Find("MinionD_0");
		
		// The ranged hit comes from a trigger on minion B.
		Collider col1 = trMinionB.Find("EAttackTrigger").collider;
		
		rangeCombo = new Combo(
			"Attack1",
			status.attack,
			AttackType.Normal,
			col1,
			0,
			100,
			string.Empty
		);
		
		// SPAWN
		minionA = entityTransform.Find("MinionA").gameObject;
		minionB = entityTransform.Find("MinionB").gameObject;
		minionC = entityTransform.Find("MinionC").gameObject;
		minionD = entityTransform.Find("MinionD").gameObject;
		
		fireFX = entityTransform.Find("Fire").particleSystem;
		
		
		
		fireFX.Stop();
		
		Transform trFireA = trMinionA.Find("FireWall");
		Transform trFireB = trMinionB.Find("FireWall");
		Transform trFireC = trMinionC.Find("FireWall");
		Transform trFireD = trMinionD.Find("FireWall");
		
		fireWallA = trFireA.gameObject;
		fireWallB = trFireB.gameObject;
		fireWallC = trFireC.gameObject;
		fireWallD = trFireD.gameObject;
		
		pFireWallA = fireWallA.particleSystem;
		pFireWallB = fireWallB.particleSystem;
		pFireWallC = fireWallC.particleSystem;
		pFireWallD = fireWallD.particleSystem;
		
		Collider[] fwCols = {
			fireWallA.collider, fireWallB.collider, fireWallC.collider, fireWallD.collider
		};
		
		// One combo covers all four fire walls.
		specialCombo = new Combo("Special", status.attack, AttackType.Normal, fwCols, .58f, 100f, string.Empty);
		
		ShowFireWall(false);
		
		InitMat();
	}
	
	/// <summary>
	/// Setting mainTexture on a sharedMaterial changes every renderer that uses it.
	/// </summary>
	private void InitMat() {
		string prefix = "Textures/Enemy/";
		headNormalTex = Resources.Load<Texture>(prefix + "BosKompor1");
		headBurnTex = Resources.Load<Texture>(prefix + "BosKompor2");
		bodyNormalTex = Resources.Load<Texture>(prefix + "Kompor1");
		bodyBurnTex = Resources.Load<Texture>(prefix + "Kompor2");
		headMat = (entityTransform.Find("Head")).renderer.sharedMaterial;
		bodyMat = (entityTransform.Find("Kompor")).renderer.sharedMaterial;
		headMat.mainTexture = headNormalTex;
		bodyMat.mainTexture = bodyNormalTex;
	}
	
	internal override Combo[] GetCombos() {
		return null;
	}
	
	internal bool IsSpecialCooldown { get { return specialCooldown; } }
	
	/// <summary>
	/// Knockback while the special is ready puts it back on a random cooldown.
	/// </summary>
	internal void OnKnockback() {
		if(!specialCooldown) { // berarti belum ada kill yg sebelumnya
			StartCoroutine(CountSpecialCooldown());
		}
	}
	
	/// <summary>
	/// Only while the special is ready; each hit shortens the time left to reach the centre.
	/// </summary>
	internal void OnHit() {
		if(!specialCooldown && trySpecialTime > 0) {
			trySpecialTime -= DefaultKnockbackForce;
		}
	}
	
	protected override IEnumerator RangeAttack() {
		if(!allowSpecial && health < hp70) {
			allowSpecial = true;
			StartCoroutine(CountAllowSpecial());
		}
		if(specialCooldown) {
			// animasi normal
			enemyAnimation.Play("Cast"+rangeCombo.name);
			while(enemyAnimation.isPlaying) {
				yield return null;
			}
			Invincible = true; // cuma kena 70% dmg
			yield return StartCoroutine(StartCombo(rangeCombo));
			PlayIdle();
			Invincible = false;
		}
		else {
			// Walks to the world origin at spawn height. The loop ends within 1 unit or when the
			// time budget runs out, and hits also use up the budget.
			Vector3 dest = new Vector3(0, this.SpawnPosition.y, 0);
			NavMeshAgent agent = Agent;
			enemyAnimation.Play("Run");
			agent.speed = status.speed;
			agent.destination = dest;
			float remainingDist;
			do {
				yield return null;
				trySpecialTime -= Time.deltaTime;
				remainingDist = agent.remainingDistance;
			}while(remainingDist > 1f && trySpecialTime > 0);
			agent.speed = 0;
			agent.Stop(true);
			
			// Stopping within 5 units still counts, so a boss that ran out of time at 3 units
			// still casts the special.
			if(remainingDist < 5f) { // melakukan special karena udah sampe tujuan
				// activate special attack
				Invincible = true;
				
				Vector3 euler = entityTransform.eulerAngles;
				float startAngleY = euler.y;
				float endAngleY = startAngleY + 360f;
				
				enemyAnimation.Play("CastSpecial");
				while(enemyAnimation.isPlaying) {
					yield return null;
				}
				ShowMinions(false);
				ShowFireWall(true);
				yield return StartCoroutine(StartComboForever(specialCombo));
				
				// r is elapsed time divided by 10, so the body has turned 180 degrees after 5
				// seconds and a full turn at 10.
				float elapsedTime = 0;
				float dur = SPECIAL_TIME;
				float mod = 1/dur;
				while(elapsedTime < dur) {
					yield return null;
					elapsedTime += Time.deltaTime;
					float r = elapsedTime*mod;
					// tween to rotate body
					euler.y = Mathf.Lerp(startAngleY, endAngleY, r);
					entityTransform.eulerAngles = euler;
				}
				euler.y = startAngleY;
				entityTransform.eulerAngles = euler;
				
				StopCombo();
				ShowFireWall(false);
				ShowMinions(true);
				Invincible = false;
				// Restarts the cycle: 20 seconds unburnt, then burnt, then 5 to 19 seconds until
				// the special is ready.
				StartCoroutine(CountAllowSpecial());
			}
			else { // karena tidak sampai tujuan, special dicooldown
				StartCoroutine(CountSpecialCooldown());
			}
			PlayIdle();
		}
	}
	
	/// <summary>
	/// Hiding goes through a coroutine so the particles fade for a second before the objects turn
	/// off.
	/// </summary>
	private void ShowFireWall(bool show) {
		if(show) {
			fireWallA.SetActive(show);
			fireWallB.SetActive(show);
			fireWallC.SetActive(show);
			fireWallD.SetActive(show);
			pFireWallA.Play();
			pFireWallB.Play();
			pFireWallC.Play();
			pFireWallD.Play();
		}
		else {
			StartCoroutine(StopFireWall());
		}
	}
	
	private IEnumerator StopFireWall() {
		pFireWallA.Stop(); pFireWallB.Stop(); pFireWallC.Stop(); pFireWallD.Stop();
		yield return new WaitForSeconds(1);
		fireWallA.SetActive(false);
		fireWallB.SetActive(false);
		fireWallC.SetActive(false);
		fireWallD.SetActive(false);
	}
	
	private void ShowMinions(bool show) {
		minionA.SetActive(show);
		minionB.SetActive(show);
		minionC.SetActive(show);
		minionD.SetActive(show);
	}
	
	/// <summary>
	/// Switches head and body textures together with the fire effect, to show whether the special
	/// cycle is in its waiting or ready part.
	/// </summary>
	private bool Burnt {
		set {
			if(value) {
				headMat.mainTexture = headBurnTex;
				bodyMat.mainTexture = bodyBurnTex;
				fireFX.Play();
			}
			else {
				headMat.mainTexture = headNormalTex;
				bodyMat.mainTexture = bodyNormalTex;
				fireFX.Stop();
			}
		}
	}
	
	/// <summary>
	/// Blocks the special and shrinks the range for 5 to 19 whole seconds, then widens the range to
	/// the sight radius and clears the block. That lets RangeAttack start the walk from far away.
	/// </summary>
	private IEnumerator CountSpecialCooldown() {
		trySpecialTime = TRY_SPECIAL_TIME;
		specialCooldown = true;
		rangeSqDistance = RANGE_DISTANCE;
		yield return new WaitForSeconds(Random.Range(5, SPECIAL_COOLDOWN));
		rangeSqDistance = SPECIAL_DISTANCE;
		specialCooldown = false;
	}
	
	/// <summary>
	/// Shows the unburnt look and blocks the special for 20 seconds, then shows the burnt look and
	/// hands over to CountSpecialCooldown.
	/// </summary>
	private IEnumerator CountAllowSpecial() {
		Burnt = false; // notify api ini
		specialCooldown = true;
		rangeSqDistance = RANGE_DISTANCE;
		yield return new WaitForSeconds(SPECIAL_COOLDOWN);
		Burnt = true;
		StartCoroutine(CountSpecialCooldown());
	}

	/// <summary>
	/// Finishes at once, adding no wait of its own.
	/// </summary>
	protected override IEnumerator CStartRangeCooldown ()
	{
		yield break;
	}
}

/// <summary>
/// Damage handler that decides which hits stagger the stove boss and tells it, so it can cancel or
/// shorten the special.
/// </summary>
class BossLandfillDamageable : EnemyDamageable {
	
	private BossLandfill boss;
	private BossLandfillHitState hitState;
	
	protected override void Start() {
		base.Start();
		boss = (BossLandfill)entity;
		hitState = new BossLandfillHitState(boss);
	}
	
	/// <summary>
	/// Knockback is applied for any hitter except a player outside ranger mode; a null hitter also
	/// gets through.
	/// </summary>
	protected override void DoKnockback(GameEntity hitter, bool stun, float force) {
		OwnRanger r = hitter as OwnRanger;
		if(r == null || r.RangerMode) {
			boss.Forward = hitter.Position - boss.Position;
			EnemyKnockbackState state = boss.KnockbackState;
			state.Stun = stun;
			boss.GetFSM().ChangeState(state);
			boss.OnKnockback();
		}
	}
	
	/// <summary>
	/// A stunned boss always staggers. With no hitter, the -1 or 0 roll gives about even odds.
	/// Otherwise the same ranger rule as knockback applies.
	/// </summary>
	protected override void DoHit(GameEntity hitter) {
		if(boss.Stunned) {
			boss.GetFSM().ChangeState(hitState);
			boss.OnHit();
		}
		else if(hitter == null) {
			int rand = Random.Range(-1, 1);
			if(rand < 0) {
				boss.GetFSM().ChangeState(hitState);
				boss.OnHit();
			}
		}
		else {
			OwnRanger r = hitter as OwnRanger;
			if(r == null || r.RangerMode) {
				boss.GetFSM().ChangeState(hitState);
				boss.OnHit();
			}
		}
	}
	
	protected override void DoDie(GameEntity killer) {
		// A null killer counts as a kill by the ranger.
		boss.KilledByRanger = killer == null || killer.CompareTag(Tags.PLAYER);
		boss.GetFSM().ChangeState(new EnemyDieState());
	}

	/// <summary>
	/// Plays Hit, and after 0.3 seconds goes to the range state if the special is ready, or to
	/// chase otherwise.
	/// </summary>
	private class BossLandfillHitState : State<Enemy> {
		
		private BossLandfill bossLandfill;
		private float elapsedTime;
		
		public BossLandfillHitState(BossLandfill boss) {
			this.bossLandfill = boss;
		}
		
		public void Enter(Enemy enemy) {
			bossLandfill.EnemyAnimation.Play("Hit");
			elapsedTime = 0;
		}
		
		public void Execute(Enemy enemy) {
			elapsedTime += Time.deltaTime;
			if(elapsedTime > .3f) {
				State<Enemy> state;
				if(!bossLandfill.IsSpecialCooldown) {
					state = bossLandfill.RangeState;
				}
				else {
					state = bossLandfill.ChaseState;
				}
				bossLandfill.GetFSM().ChangeState(state);
			}
		}
		
		public void Exit(Enemy enemy) {
			bossLandfill.EnemyAnimation.Stop();
		}
	}
}
