/*
 * Runs a stationary summoner that spawns BoredBee enemies. SummonAllowed caps live bees at five
 * through slaveCount. SummonSlave raises the count for each successful spawn. CheckSlave lowers it
 * once the game manager no longer sees that bee.
 */
using UnityEngine;
using System.Collections;

public class BoredHive : EnemySummoner {
	private const int EXP = 50;
	private const float HP_MOD = 8.0f, ATK_MOD = 0.0f, DEF_MOD = 8.0f, SPD_MOD = 0.8f;
	
	private ParticleSystem particle;
	
	private int slaveCount;
	
	public BoredHive() {}

	protected override void Awake() {
		this.status = Enemy.GetStatus(BoredHive.HP_MOD, BoredHive.ATK_MOD, 
			BoredHive.DEF_MOD, BoredHive.SPD_MOD);
		this.Experience = BoredHive.EXP;
		
		Type = EnemyType.BoredHive;
		KnockDashType = BoredHive.KnockDash.Slight;
		sqSightRadius = 100;
		SummonDelay = 15;
		spawnState = new StaticEnemySpawnState();
		
		base.Awake();
		
		AddDropItem(CrystalColor.Orange, 15, 20);
		AddDropItem(CrystalColor.Yellow, 8, 40);
		AddDropItem(CrystalColor.Green,  5, 20);
		AddDropItem(CrystalColor.Blue,  2, 10);
		AddDropItem(ItemType.Coin,  1, 1);
		
		SetDropBall(0, 0, 2);
	}
	
	override internal Combo[] GetCombos() {
		return null;
	}
	
	protected override bool SummonAllowed {
		get {
			return slaveCount < 5;
		}
	}
	
	protected override IEnumerator SummonSlave() {
		enemyAnimation.Play("Summon");
		AnimationState summonAnim = enemyAnimation["Summon"];
		
		// Replays Summon if it stops early, so the spawn still waits for the clip to pass 1 s.
		while (summonAnim.time < 1.0f) {
			yield return null;
			if (!enemyAnimation.IsPlaying("Summon")) {
				enemyAnimation.Play("Summon");
			}
		}
		
		// The bee appears 2 units along −z from summonPos.
		Vector3 exitPos = summonPos;
		exitPos.z -= 2;
		int spawnID = GameManager.Instance.SpawnEnemy(EnemyType.BoredBee, exitPos, false);
		// A negative ID means nothing spawned; then the count stays as it is and no watcher
		// starts.
		if (spawnID >= 0) {
			slaveCount++;
			while (enemyAnimation.isPlaying) {
				yield return null;
			}
			StartCoroutine(CheckSlave(spawnID));
		}
		
		PlayIdle();
	}
	
	IEnumerator CheckSlave(int spawnID) {
		// Skips one frame before polling. It decrements only when the bee stops being seen, which
		// frees a slot under the cap of five.
		yield return null;
		while (gameManager.IsEnemySeen(spawnID)) {
			yield return null;
		}
		--slaveCount;
	}
}
