/*
 * Defines a melee enemy that catches fire and lights candle enemies. A few seconds after spawning
 * it reaches a pre-lit stage: the texture swaps, the fire starts and its combo becomes litCombo.
 * On each wave spawn it may collect unlit, living candles and enter LitCandleState aimed at the
 * first one. Touching an unlit candle lights it, passing through the pre-lit stage first if
 * needed, up to three times per spawn. OnPreSpawn resets all of this, and Die unsubscribes from
 * wave events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BoredMatch : Enemy {
	private const int EXP = 20;
	private const float HP_MOD = 1.5f, ATK_MOD = 2, DEF_MOD = 0.5f, SPD_MOD = 2;
	
	private Combo[] chainCombos;
	private Combo normalCombo, litCombo;
	private Material bodyMat;
	private Texture normalTex, litTex, burnTex;
	private ParticleSystem fireParticle;
	
	// lit candle
	private LitCandleState litCandleState;
	/// <summary>
	/// Filtered candle queue. TargetCandle is taken from index 0, and OnCandleLit removes that
	/// entry.
	/// </summary>
	private List<BoredCandle> candleList;
	/// <summary>
	/// litCount counts candles lit by touch, capped by NotExtinguished. preLit marks the fire stage
	/// as reached. lit blocks overlapping Lit animations.
	/// </summary>
	private int litCount;
	private bool preLit;
	private bool lit;
	 
	public BoredMatch() {}

	protected override void Awake() {
		status = Enemy.GetStatus(HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD);
		this.Experience = BoredMatch.EXP;
		
		Type = EnemyType.BoredMatch;
		KnockDashType = BoredMatch.KnockDash.Strong;
		sqSightRadius = 400;
		meleeSqDistance = 8;
		base.Awake();
		
		Transform deKorek = entityTransform.Find("ArmaDeKorek").Find("Body1").Find("Body2");
		Collider eAtkTrigger = deKorek.Find("EAttackTrigger").collider;
		normalCombo = new Combo("Attack", status.attack, AttackType.Normal, eAtkTrigger, 0.54f, 0.67f);
		litCombo = new Combo("Attack", (int)(status.attack * HP_MOD), AttackType.Normal, eAtkTrigger, 0.54f, 0.67f);
		// Index 0 is swapped between normalCombo and litCombo, so callers of GetCombos see the
		// current one.
		chainCombos = new Combo[] { normalCombo };
		
		InitMaterial();
		fireParticle = deKorek.Find("Fire").particleSystem;
		
		AddDropItem(CrystalColor.Yellow, 10, 35);
		AddDropItem(CrystalColor.Green, 5, 30);
		AddDropItem(CrystalColor.Blue, 2, 25);
		AddDropItem(ItemType.Coin,  1, 1);
	}
	
	void InitMaterial() {
		bodyMat = entityTransform.Find("DeKorek").renderer.material;
		normalTex = GameUtil.LoadTexture("Enemy/DeKorek1");
		litTex = GameUtil.LoadTexture("Enemy/DeKorek2");
		burnTex = GameUtil.LoadTexture("Enemy/DeKorek3");
	}
	
	override internal Combo[] GetCombos() {
		return chainCombos;
	}
	
	/// <summary>
	/// Restores the unlit texture, the counters and the normal combo, and clears the fire particle,
	/// so a reused instance starts fresh.
	/// </summary>
	protected override void OnPreSpawn() {
		bodyMat.mainTexture = normalTex;
		litCount = 0;
		preLit = false;
		lit = false;
		chainCombos[0] = normalCombo;
		fireParticle.Clear();
		fireParticle.Stop();
	}
	
	protected override void OnPostSpawn() {
		base.OnPostSpawn();
		StartCoroutine(StartBurn());
		
		// Registered on every spawn; Die removes the handler.
		gameManager.AddWaveSpawnedListener(HandleOnWaveSpawned);
	}
	
	private IEnumerator StartBurn() {
		// random time to go to pre-lit state
		yield return new WaitForSeconds(UnityEngine.Random.Range(4, 16));
		
		// Skipped if a candle touch already started the pre-lit stage or the enemy died while
		// waiting.
		if (!preLit && Health > 0) {
			GetFSM().ChangeState(EnemyBusyState.Instance);
			Invincible = true;
			yield return StartCoroutine(PreLit());
			Invincible = false;
			GetFSM().RevertState();
		}
	}
	
	override protected IEnumerator Die() {
		gameManager.RemoveWaveSpawnedListener(HandleOnWaveSpawned);
		
		// candleList stays null until the first wave handler has run.
		if (candleList != null) {
			candleList.Clear();
		}
		
		bodyMat.mainTexture = burnTex;
		fireParticle.Stop();
		
		yield return StartCoroutine(base.Die());
		
		yield return new WaitForSeconds(0.5f);
	}
	
	private LitCandleState LitCandleState {
		get {
			if (litCandleState == null)
				litCandleState = new LitCandleState(this);
			return litCandleState;
		}
	}
	
	internal BoredCandle TargetCandle { get; private set; }
	
	private void HandleOnWaveSpawned() {
		StartCoroutine(TryLitCandle());
	}
	
	private IEnumerator TryLitCandle() {
		// Waits 3 to 9 whole seconds before reading candles.
		yield return new WaitForSeconds(UnityEngine.Random.Range(3, 10));
		
		candleList = gameManager.GetCandles();
		// remove lit or extinguished candles
		for (int i = candleList.Count - 1; i >= 0; i--) {
			BoredCandle candle = candleList[i];
			if (candle.IsLit || candle.Health == 0) {
				candleList.RemoveAt(i);
			}
		}
		
		if (LitAnyCandle()) {
			GetFSM().ChangeState(LitCandleState);
		}
	}
	
	/// <summary>
	/// Called once the target is lit. It drops the target and aims at the next candle, or returns
	/// to wander when none remain.
	/// </summary>
	internal void OnCandleLit() {
		candleList.RemoveAt(0);
		
		if (!LitAnyCandle()) {
			GetFSM().ChangeState(WanderState);
		}
	}
	
	private bool LitAnyCandle() {
		bool result = candleList.Count > 0;
		if (result) {
			TargetCandle = candleList[0];
		}
		
		return result;
	}
	
	private bool NotExtinguished {
		get {
			// After three touch-lit candles, further collisions are ignored until OnPreSpawn
			// resets litCount.
			return litCount < 3;
		}
	}
	
	void OnCollisionEnter(Collision c) {
		if (NotExtinguished) {
			GameObject gameObject = c.gameObject;
			if (gameObject.CompareTag("Enemy")) {
				BoredCandle boredCandle = gameObject.GetComponent<BoredCandle>();
				if (boredCandle != null && !boredCandle.IsLit) {
					Lit(boredCandle);
				}
			}
		}
	}
	
	/// <summary>
	/// The count rises at once, before any animation runs.
	/// </summary>
	void Lit(BoredCandle candle) {
		litCount++;
		StartCoroutine(StartLit(candle));
	}
	
	IEnumerator StartLit(BoredCandle candle) {
		// A first contact before the fire stage plays PreLit, lights the candle, then plays Lit.
		// Later contacts light the candle at once and play Lit only if it isn't already running.
		if (!preLit) {
			GetFSM().ChangeState(EnemyBusyState.Instance);
			Invincible = true;
			yield return StartCoroutine(PreLit());
			candle.Lit();
			yield return StartCoroutine(Lit());
			Invincible = false;
			GetFSM().RevertState();
		}
		else {
			candle.Lit();
			
			if (!lit) {
				GetFSM().ChangeState(EnemyBusyState.Instance);
				Invincible = true;
				yield return StartCoroutine(Lit());
				Invincible = false;
				GetFSM().RevertState();
			}
		}
	}
	
	IEnumerator PreLit() {
		// Set before waiting, so StartBurn and StartLit both see the stage as taken and won't
		// start it twice.
		preLit = true;
		enemyAnimation.Play("PreLit");
		while (enemyAnimation.isPlaying) {
			yield return null;
		}
		
		bodyMat.mainTexture = litTex;
		chainCombos[0] = litCombo;
		fireParticle.Play();
	}
	
	IEnumerator Lit() {
		// Stays true for the whole Lit then PostLit sequence.
		lit = true;
		enemyAnimation.Play("Lit");
		while (enemyAnimation.isPlaying) {
			yield return null;
		}
		
		enemyAnimation.Play("PostLit");
		while (enemyAnimation.isPlaying) {
			yield return null;
		}
		
		lit = false;
	}
}
