/*
 * Defines a melee enemy carrying a countdown bomb. After each spawn, WaitToExplode shows a
 * floating number and lowers it once per second unless the enemy is stunned. If the enemy is still
 * alive at zero, StartExplode deals a knockback hit of 30× attack through the ExplodeFX collider,
 * then removes the enemy and reports its death to the GameManager. OnPreSpawn hides the timer and
 * disarms the collider so a reused instance starts clean. Hiding the timer also ends the
 * camera-facing coroutine.
 */
using UnityEngine;
using System.Collections;

public class BoredLadybug : Enemy {	
	private const int EXP = 25;
	private const float HP_MOD = 1.0f, ATK_MOD = 0.5f, DEF_MOD = 0.8f, SPD_MOD = 2.0f;
	
	private bool _flying;
	public bool Flying {
		get { return _flying; }
		set { _flying = value; }
	}
	
	private Combo[] chainCombos;
	
	// Explode
	private ParticleSystem explodeFX;
	private Collider explodeCollider;
	private Combo explodeCombo;
	private float timeToExplode;
	private TextMesh explodeTimer;
	
	public BoredLadybug() {}

	protected override void Awake() {
		this.status = Enemy.GetStatus(BoredLadybug.HP_MOD, BoredLadybug.ATK_MOD, 
			BoredLadybug.DEF_MOD, BoredLadybug.SPD_MOD);
		this.Experience = BoredLadybug.EXP;
		
		Type = EnemyType.BoredLadybug;
		KnockDashType = BoredLadybug.KnockDash.Strong;
		sqSightRadius = 3200;
		meleeSqDistance = 6f;
		attackDelay = 1.0f;
		Flying = false;
		
		wanderState = new LadybugWanderState(this);
		chaseState = new LadybugChaseState(this);
		base.Awake();
		
		chainCombos = new Combo[] {
			new Combo("Attack", status.attack, AttackType.Normal,
				entityTransform.Find("ArmaDeKepik").Find("Base").Find("Body0")
					.Find("Body2").Find("Head").Find("EAttackTrigger").collider, 0.25f, 0.38f)
		};
		
		// Explode
		Transform explode = entityTransform.Find("ExplodeFX");
		explodeFX = explode.particleSystem;
		explodeCollider = explode.collider;
		explodeCollider.enabled = false;
		// Explosion damage is 30 times the normal attack. The collider stays disabled until
		// StartExplode arms it.
		explodeCombo = new Combo("Explode", status.attack * 30, AttackType.Knockback,
			explodeCollider, 0, 100);
		
		AddDropItem(CrystalColor.Orange, 10, 40);
		AddDropItem(CrystalColor.Yellow, 6, 40);
		AddDropItem(CrystalColor.Green, 3, 10);
		AddDropItem(ItemType.Coin,  1, 1);
		
		SetDropBall(10, 0, 0);
		
		explodeTimer = entityTransform.Find("ExplodeTimer").GetComponent<TextMesh>();
		explodeTimer.gameObject.SetActive(false);
	}
	
	override internal Combo[] GetCombos() {
		return chainCombos;
	}
	
	protected override void OnPreSpawn() {
		explodeCollider.enabled = false;
		explodeTimer.gameObject.SetActive(false);
	}
	
	protected override void OnPostSpawn() {
		base.OnPostSpawn();
		StartCoroutine(WaitToExplode());
	}
	
	private IEnumerator WaitToExplode() {
		explodeTimer.gameObject.SetActive(true);
		StartCoroutine(UpdateTimerDirection());
		// The integer Range excludes its upper bound, so the fuse is 10 to 20 whole seconds. For
		// example, a fuse of 12 shows "12" and reaches 0 after twelve unstunned seconds.
		timeToExplode = Random.Range(10, 21);
		explodeTimer.text = timeToExplode.ToString();
		while (timeToExplode > 0) {
			yield return new WaitForSeconds(1);
			if (!Stunned) { // pause countdown when stunned
				--timeToExplode;
				explodeTimer.text = timeToExplode.ToString();
			}
		}
		
		// Dying during the countdown doesn't stop the loop, but it does skip the explosion.
		if (Health > 0) {
			StartCoroutine(StartExplode());
		}
	}
	
	// just update the timer direction so it always faces the camera
	private IEnumerator UpdateTimerDirection() {
		GameObject timerObj = explodeTimer.gameObject;
		Transform timerTransform = timerObj.transform;
		Transform cameraTransform = Camera.main.transform;
		
		while (timerObj.activeSelf) {
			yield return null;
			
			// Points the text's forward away from the camera, which is the orientation in which a
			// TextMesh reads correctly.
			timerTransform.forward = timerTransform.position - cameraTransform.position;
		}
	}
	
	private IEnumerator StartExplode() {
		// The busy state and invincibility keep the FSM and incoming damage from interrupting the
		// sequence.
		GetFSM().ChangeState(EnemyBusyState.Instance);
		Invincible = true;

		// play explode animation
		enemyAnimation.Play(explodeCombo.name);
		while (enemyAnimation.isPlaying) {
			yield return null;
		}
		explodeTimer.gameObject.SetActive(false);

		// explode and go away
		Attacking = true;
		CurrentCombo = explodeCombo;
		explodeCollider.enabled = true;
		SoundManager.PlaySFX(SoundManager.LoadSFX("Gameplay/suara bom"));
		explodeFX.Play();
		while (explodeFX.isPlaying) {
			yield return null;
		}
		
		explodeCollider.enabled = false;
		CurrentCombo = Combo.None;
		Attacking = false;
		Invincible = false;
		// Health is forced to 0 and the object deactivated here, and the death is reported with
		// this SpawnId.
		Health = 0;
		
		GetFSM().ChangeState(new EnemyDieState());
		enemyAnimation.Stop();
		gameObject.SetActive(false);
		GameManager.Instance.NotifyEnemyDead(SpawnId);
	}
}
