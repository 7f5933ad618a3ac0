/*
 * Defines a runner enemy whose combo state is RafflesiaEmitState, built around a poison gas burst.
 * EmitPoisonGas emits 30 particles, plays the PoisonGas clip and returns its length.
 * OnPoisonGasFinished starts a cooldown that swaps the chase state for FleeState and shrinks the
 * sight radius. When the cooldown ends, it restores both and sends the FSM to wander. OnPreSpawn
 * undoes any cooldown left over from a previous life.
 */
using UnityEngine;
using System.Collections;

public class BoredRafflesia : EnemyRunner {
	private const float MIN_DELAY_POISON_GAS = 4;
	private const float MAX_DELAY_POISON_GAS = 7;
	
	private const float DEFAULT_SQ_SIGHT_RADIUS = 400;
	private const float COOLDOWN_SQ_SIGHT_RADIUS = 100;
	
	private const int EXP = 35;
	private const float HP_MOD = 3.0f, ATK_MOD = 1.0f, DEF_MOD = 1.5f, SPD_MOD = 1.0f;
	
	private ParticleSystem poisonParticle;
	
	private State<Enemy> oriChaseState;
	
	public BoredRafflesia() {}
	 
	protected override void Awake() {
		this.status = Enemy.GetStatus(BoredRafflesia.HP_MOD, BoredRafflesia.ATK_MOD, 
			BoredRafflesia.DEF_MOD, BoredRafflesia.SPD_MOD);
		this.Experience = BoredRafflesia.EXP;
		
		Type = EnemyType.BoredRafflesia;
		KnockDashType = BoredRafflesia.KnockDash.Moderate;
		sqSightRadius = BoredRafflesia.DEFAULT_SQ_SIGHT_RADIUS;
		meleeSqDistance = 9.0f;
		
		// The original chase state is saved before base.Awake so the cooldown can swap it out and
		// put it back.
		oriChaseState = ChaseState;
		chaseState = oriChaseState;
		comboState = new RafflesiaEmitState(this);

		base.Awake();
		
		poisonParticle = entityTransform.Find("PoisonGas").particleSystem;
		
		AddDropItem(CrystalColor.Yellow, 10, 20);
		AddDropItem(CrystalColor.Green, 5, 40);
		AddDropItem(CrystalColor.Blue, 2, 30);
		AddDropItem(ItemType.Coin,  1, 1);
		
		SetDropBall(0, 3, 1);
	}
	
	override internal void PlayIdle() {
		enemyAnimation.CrossFade("Idle", 0.2f);
	}
	
	protected override void OnPreSpawn() {
		// A respawn during a cooldown would otherwise keep FleeState and the radius of 100.
		chaseState = oriChaseState;
		sqSightRadius = BoredRafflesia.DEFAULT_SQ_SIGHT_RADIUS;
		poisonParticle.Clear();
		poisonParticle.Stop();
	}
	
	override protected IEnumerator Die() {
		if (poisonParticle.isPlaying) {
			poisonParticle.Stop();
		}
		
		yield return StartCoroutine(base.Die());
		
		yield return new WaitForSeconds(0.5f);
	}
	
	/** Returns duration of poison gas */
	internal float EmitPoisonGas() {
		poisonParticle.Emit(30);
		enemyAnimation.Play("PoisonGas");
		return enemyAnimation["PoisonGas"].length;
	}
	
	internal void OnPoisonGasFinished() {
		StartCoroutine(CPoisonGasCooldown());
	}
	
	private IEnumerator CPoisonGasCooldown() {
		chaseState = FleeState;
		sqSightRadius = BoredRafflesia.COOLDOWN_SQ_SIGHT_RADIUS;
		
		// Float Range gives a random 4 to 7 seconds, during which it flees and sees only within
		// 100 instead of 400.
		yield return new WaitForSeconds(Random.Range(MIN_DELAY_POISON_GAS, 
			MAX_DELAY_POISON_GAS));
		
		sqSightRadius = BoredRafflesia.DEFAULT_SQ_SIGHT_RADIUS;
		chaseState = oriChaseState;
		stateMachine.ChangeState(WanderState);
	}
}
