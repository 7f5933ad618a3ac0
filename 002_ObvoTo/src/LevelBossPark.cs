/*
 * Runs a boss fight in which the boss stays invincible until the ranger destroys the box it sits
 * on. Destroying the box knocks the boss down and leaves it open to damage for ten seconds, after
 * which it jumps back and a box returns. While the boss is invulnerable, BossRoutine repeatedly
 * charges a special attack at a lane near the ranger and sinks that column of ground and its
 * neighbours. At the same time, CMiniGame switches the boss's range attack on and off and supplies
 * ammo and enemy waves. When the boss calls OnPhaseEnded, an iron box replaces the normal one, and
 * destroying it brings the normal box back and advances the phase. The coroutines and Resume share
 * destroyingGround, shaking and destroyedColumns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class LevelBossPark : BossMiniGame
{
	const float OFFSET_Y = 0.8f;
	const int SHAKE_SPEED = 20;
	/// <summary>
	/// Sentinel for stunTime. A normal countdown from 10 stops just below zero, so only
	/// OnPhaseEnded produces this value, and it tells the stun coroutine to show the iron box.
	/// </summary>
	const float spawnIronBoxStunTime = -100f;

	BossPark2 boss;
	BossPark2Box bossBox;
	BossPark2Box bossIronBox;
	GameObject specialObj;
	Transform specialTransform;
	GameObject[] columnGroups;

	/// <summary>
	/// Columns sunk by the current attack, kept so Resume can put them back.
	/// </summary>
	List<int> destroyedColumns = new List<int>(3);

	Vector3 spawnPos;

	ParticleSystem boxDestroyedFX;

	int spawnId1;
	int spawnId2;

	float shakeDur;
	bool destroyingGround;
	bool shaking;

	float stunTime;

	float[] healthLimits;

	float ironBoxRangeCooldown;
	int ironBoxSpinArmCount;

	AudioClip tntSFX;
	AudioClip groundShakingSFX;

	public LevelBossPark(RangerType[] rangerTypes, bool hardMode) : base(rangerTypes, true, true, hardMode)
	{
		autoSpawnAmmo = false;
		autoSpawnBox = false;
		autoSpawnWeapon = false;

		// Hard mode shakes the ground for 1 s instead of 2 and uses health limits at 66% and 33%
		// instead of one at 50%. It also spawns enemy ids 4 and 5 instead of 0 and 1, and gives
		// the iron-box phase a 1.5 s range cooldown with one spin arm instead of 3 s and two.
		if (hardMode)
		{
			spawnId1 = 4;
			spawnId2 = 5;

			shakeDur = 1f;
			healthLimits = new float[]{(0.66f),(0.33f)};

			ironBoxRangeCooldown = 1.5f;
			ironBoxSpinArmCount = 1;
		}
		else
		{
			spawnId1 = 0;
			spawnId2 = 1;

			shakeDur = 2f;
			healthLimits = new float[]{0.5f};

			ironBoxRangeCooldown = 3f;
			ironBoxSpinArmCount = 2;
		}

		GameObject temp = (GameObject) GameObject.Instantiate(Resources.Load("Prefabs/Prop/BossPark2Box"));
		temp.transform.parent = enemyManagerTransform;

		bossBox = temp.GetComponent<BossPark2Box>();
		bossBox.MaxHealth = 300;
		bossBox.SetOnBoxDestroyedHandler(OnBossBoxDestroyed);

		temp = (GameObject) GameObject.Instantiate(Resources.Load("Prefabs/Prop/BossPark2IronBox"));
		temp.transform.parent = enemyManagerTransform;

		bossIronBox = temp.GetComponent<BossPark2Box>();
		bossIronBox.MaxHealth = hardMode ? 800 : 600;
		bossIronBox.SetOnBoxDestroyedHandler(OnBossIronBoxDestroyed);
		// Hidden until a phase ends; CStartBossVulnerable shows it.
		temp.SetActive(false);

		tntSFX = SoundManager.LoadSFX("Gameplay/LedakanPendek");
		groundShakingSFX = SoundManager.LoadSFX("Gameplay/tanah rubuh");
	}

	protected override EnemyBoss SpawnBoss()
	{
		GameObject temp = (GameObject) GameObject.Instantiate(Resources.Load("Prefabs/Enemy/Boss/BossPark2"));

		Transform tr = temp.GetComponent<Transform>();
		tr.parent = enemyManagerTransform;

		boss = temp.GetComponent<BossPark2>();
		boss.SpawnVortex = true;
		boss.InitPhase(healthLimits, OnPhaseEnded);

		specialObj = (GameObject) GameObject.Instantiate(Resources.Load("Prefabs/Enemy/Boss/BossPark2Special"));
		specialTransform = specialObj.transform;
		specialObj.SetActive(false);

		boxDestroyedFX = ((GameObject) Object.Instantiate(Resources.Load("Prefabs/Particle/BoxBossPark2FX"))).GetComponent<ParticleSystem>();

		// The boss sits 0.8 above the normal box, and later return jumps land on this point.
		spawnPos = bossBox.Position;
		spawnPos.y += OFFSET_Y;

		boss.Spawn(-1, spawnPos);

		boxDestroyedFX.transform.position = spawnPos;

		return boss;
	}

	void OnPhaseEnded()
	{
		// Setting the sentinel cuts a running stun countdown short, so the boss gets up and shows
		// the iron box.
		stunTime = spawnIronBoxStunTime;

		boss.RangeCooldown = ironBoxRangeCooldown;
		boss.SpinArmCount = ironBoxSpinArmCount;
	}

	void OnBossIronBoxDestroyed()
	{
		StartCoroutine(CChangeToNormalBox());
		boss.NextPhase();
	}

	void OnBossBoxDestroyed()
	{
		SoundManager.PlaySFX(tntSFX);

		boxDestroyedFX.Play();

		StartCoroutine(CStartBossVulnerable());
	}

	protected override IEnumerator CMiniGame()
	{
		boss.Invincible = true;
		// At half speed the Awake clip plays for twice its length; CStartBossVulnerable divides by
		// this speed when it waits.
		boss.EnemyAnimation["Awake"].speed = 0.5f;

		GameObject mapObj = GameObject.FindWithTag("SpecialLevel");

		Transform mt = mapObj.transform;
		// Each child of the SpecialLevel object is one column of ground pieces, indexed in child
		// order.
		columnGroups = new GameObject[mt.childCount];

		int count = 0;
		foreach(Transform tr in mt)
			columnGroups[count++] = tr.gameObject;

		yield return null;

		StartCoroutine(BossRoutine());

		while(gameManager.Playing)
		{
			yield return new WaitForSeconds(1f);

			// With enemies alive the range attack is on; with none, it is off while the box stands
			// and on once it is gone.
			if(boss.IsInvulnerable)
			{
				if(ActiveEnemyCount > 0)
				{
					if(!boss.IsRangeEnabled)
						boss.EnableRange(true);
				}
				else
				{
					if(bossBox.Active)
					{
						if(boss.IsRangeEnabled)
							boss.EnableRange(false);
					}
					else if(!boss.IsRangeEnabled)
						boss.EnableRange(true);

					// With the ranger out of ammo and none lying around, ammo and a small wave
					// follow after one second, unless ground is being destroyed.
					if(activeRanger.Ammo == 0 && ActiveAmmoCount == 0)
					{
						yield return new WaitForSeconds(1f);

						if(boss.IsInvulnerable && !destroyingGround)
						{
							SpawnAmmo();
							SpawnBoredom();
						}
					}
				}
			}
		}
	}

	IEnumerator BossRoutine()
	{
		yield return new WaitForSeconds(2f);
		
		while(gameManager.Playing)
		{
			yield return new WaitForSeconds(1f);
			
			if(!destroyingGround)
			{
				if(boss.IsInvulnerable && ActiveEnemyCount == 0)
				{
					yield return new WaitForSeconds(1f);
					
					// Rechecked after the extra second, because the box may have been destroyed or
					// enemies spawned meanwhile.
					if(boss.IsInvulnerable && !boss.IsDelayRange && ActiveEnemyCount == 0 && bossBox.Active)
					{
						destroyingGround = true;

						float epsilon = 12f;
						Vector3 rangerPos = activeRanger.Position;

						// Columns are 4 units wide from x = -12, so x = -3 gives (12 - 3) / 4 =
						// 2.25, which is column 2, centred at 4 * 2 - 10 = -2 as in lanePos below.
						int rangerColumn = (int) ((epsilon + rangerPos.x) / 4f);

						int min = 0;
						int maxExclusive = columnGroups.Length;

						float health = boss.Health;
						Status stat = boss.Stat;

						float hpRatio = (health / stat.maxHP);

						// Below full health, the window is the ranger's column ± (int)(ratio *
						// 10), so it narrows as health drops. For example, ratio 0.45 and column 2
						// give dist 4, so min is 0 after clamping and maxExclusive is 6.
						if(hpRatio < 1f)
						{
							int dist = (int) (hpRatio * 10f);
							min = rangerColumn - dist;
							maxExclusive = rangerColumn + dist;

							if(min < 0)
								min = 0;

							if(maxExclusive > columnGroups.Length)
								maxExclusive = columnGroups.Length;
						}

						// The lane is drawn from min up to, but not including, maxExclusive.
						int lane = Random.Range(min, maxExclusive);

						// A hit on the ranger's column is redrawn from one side of it. At either
						// edge only one side is open; otherwise a coin flip decides, since
						// Random.Range(-1, 1) returns -1 or 0.
						if(lane == rangerColumn)
						{
							if(rangerColumn == 0)
								lane = Random.Range(1, maxExclusive);
							else if(rangerColumn == columnGroups.Length-1)
								lane = Random.Range(min, rangerColumn);
							else
							{
								bool before = Random.Range(-1, 1) < 0;

								if(before)
									lane = Random.Range(min, rangerColumn);
								else
									lane = Random.Range(rangerColumn + 1, maxExclusive);
							}
						}

						Animation bossAnim = boss.EnemyAnimation;

						bossAnim.CrossFade("ChargeSpecial");

						yield return new WaitForSeconds(bossAnim["ChargeSpecial"].length);

						// If the boss became vulnerable during the charge or the flight, no ground
						// is sunk and destroyingGround is released in the else branches.
						if(boss.IsInvulnerable)
						{
							bossAnim.CrossFade("Special");
							bossAnim.CrossFadeQueued("Idle");
							
							specialObj.SetActive(true);
							
							Vector3 pos = boss.Position;
							Vector3 scale = Vector3.one;
							// Only the flat direction toward the lane centre is kept.
							Vector3 lanePos = new Vector3((lane * 4) - 10, 0, -6);
							Vector3 dir = lanePos - pos;
							dir.y = 0;

							dir.Normalize();
							boss.Forward = dir;

							specialTransform.forward = dir;
							specialTransform.position = pos;
							specialTransform.localScale = scale;

							lanePos = pos + (dir * 20);

							float t = 0;

							// Over 0.5 s, r = t * 2 goes from 0 to 1, moving the special object 20
							// units out from the boss and scaling it from 1 to 5.
							while(t < 0.5f)
							{
								yield return null;
								t += Time.deltaTime;

								float r = t * 2f;

								specialTransform.position = Vector3.Lerp(pos, lanePos, r);

								float s = Mathf.Lerp(1f, 5f, r);

								scale.x = scale.y = scale.z = s;
								specialTransform.localScale = scale;
							}

							specialObj.SetActive(false);

							if(boss.IsInvulnerable)
							{
								shaking = true;

								SoundManager.PlaySFXLoop(groundShakingSFX);

								// The lane and each existing neighbour are sunk, so one attack
								// covers up to three columns.
								int prevLane = lane - 1;
								int nextLane = lane + 1;

								DestroyColumn(lane);

								if(prevLane >= 0 || nextLane < columnGroups.Length)
								{
									if(prevLane >= 0)
										DestroyColumn(prevLane);

									if(nextLane < columnGroups.Length)
										DestroyColumn(nextLane);
								}

								// CDestroyGround clears shaking, which ends the looping sound.
								while(shaking)
									yield return null;
									
								SoundManager.StopSFXLoop(groundShakingSFX);
							
								boss.LookTo(Vector3.back, 0.1f);
							}
							else
								destroyingGround = false;
						}
						else
							destroyingGround = false;
					}
				}
			}
		}
	}
	
	void DestroyColumn(int column)
	{
		// Recorded before the pieces move, so Resume can restore the column.
		destroyedColumns.Add(column);
		
		Transform t = columnGroups[column].transform;
		foreach(Transform child in t)
			StartCoroutine(CDestroyGround(child));
	}
	
	IEnumerator CDestroyGround(Transform groundTransform)
	{
		Vector3 pos = groundTransform.position;
		float startY = pos.y;
		
		float time = 0;
		float dur = shakeDur;
		
		float height = Random.Range(0.1f, 0.5f);
		
		bool up = Random.Range(-1, 1) < 0;
		float t = 0;
		
		while(time < dur && boss.IsInvulnerable)
		{
			yield return null;
			float deltaTime = Time.deltaTime;
			
			if(deltaTime > 0)
			{
				time += deltaTime;
				// With SHAKE_SPEED 20, t passes 1 about every 0.05 s, flipping the easing target
				// between +height and -height. Frames with zero deltaTime leave the piece still.
				t += deltaTime * SHAKE_SPEED;
				
				if(t > 1f)
				{
					up = !up;
					t = 0;
				}
				
				if(up)
					pos.y = Mathf.Lerp(pos.y, height, t);
				else
					pos.y = Mathf.Lerp(pos.y, -height, t);
				
				groundTransform.position = pos;
			}
		}

		// The first piece to end its shake releases BossRoutine.
		if(shaking)
			shaking = false;

		//Eviction
		time = 0;
		dur = 0.5f;
		
		while(time < dur && boss.IsInvulnerable)
		{
			yield return null;
			float deltaTime = Time.deltaTime;
			
			if(deltaTime > 0)
			{
				time += deltaTime;
				
				// Each frame drops the piece by time * 2, so it falls faster until it is hidden.
				float r = time * 2;
				pos.y -= r;
				
				groundTransform.position = pos;
			}
		}
		
		groundTransform.gameObject.SetActive(false);

		time = 0;
		dur = 1.5f;

		while(time < dur && boss.IsInvulnerable)
		{
			yield return null;
			time += Time.deltaTime;
		}

		//Reposition
		yield return StartCoroutine(CRestoreGround(groundTransform, startY, 3f));

		// The first piece to finish restoring clears the record and allows the next attack, even
		// while others are still rising.
		if(destroyingGround)
		{
			destroyedColumns.Clear();

			destroyingGround = false;
		}
	}

	void OnBossVulnerable()
	{
		StartCoroutine(CStartBossVulnerable());
	}

	IEnumerator CStartBossVulnerable()
	{
		boss.SetStun(true);
		boss.GetFSM().ChangeState(EnemyBusyState.Instance);

		yield return null;

		playGUI.ShowChat(boss, "o-o-miaw!", 3f);

		Animation bossAnim = boss.EnemyAnimation;

		bossAnim.CrossFade("Fall");

		SoundManager.PlayVA(SoundManager.LoadVA("Boss Kucing/1"));

		// t runs to 0.5 toward a point 3 units up at the box's x and z 0. The target then drops to
		// y 0 and t runs on to 1.
		Vector3 fromPos = boss.Position;
		Vector3 toPos = bossBox.Position;
		toPos.y = 3f;
		toPos.z = 0f;

		float t = 0;
		
		while(t < 0.5f)
		{
			yield return null;
			t += Time.deltaTime;
			boss.Position = Vector3.Lerp(fromPos, toPos, t);
		}
		
		toPos.y = 0;
		
		while(t < 1)
		{
			yield return null;
			t += Time.deltaTime;
			boss.Position = Vector3.Lerp(fromPos, toPos, t);
		}

		boss.DoStun();

		stunTime = 10f;

		boss.Invincible = false;

		bossAnim.CrossFade("Awake", 0.1f);
		
		// Given the 0.5 speed set in CMiniGame, this waits twice the clip length.
		yield return new WaitForSeconds(bossAnim["Awake"].length / bossAnim["Awake"].speed);
		
		bossAnim.CrossFadeQueued("Stun");

		yield return null;
		
		while(stunTime > 0f)
		{
			stunTime -= Time.deltaTime;
			yield return null;
		}

		boss.DoStun(false);
		
		boss.Invincible = true;

		bossAnim.CrossFade("StandUp");

		SoundManager.PlayVA(SoundManager.LoadVA("Boss Kucing/5"));

		yield return new WaitForSeconds(boss.EnemyAnimation["StandUp"].length);

		playGUI.ShowChat(boss, "Rawr...", 3f);

		boss.LookTo(Vector3.back, 0.1f);
		bossAnim.CrossFade("JumpUp");

		// An exact comparison is used; nothing changes stunTime between the loop's end and this
		// check.
		if(stunTime == spawnIronBoxStunTime)
		{
			bossIronBox.gameObject.SetActive(true);
		}
		else
		{
			bossBox.gameObject.SetActive(true);
		}

		yield return null;

		fromPos = boss.Position;
		toPos = spawnPos;
		
		toPos.y = 3f;
		
		t = 0;
		
		while(t < 0.5f)
		{
			yield return null;
			t += Time.deltaTime;
			boss.Position = Vector3.Lerp(fromPos, toPos, t);
		}
		
		bossAnim.CrossFade("JumpDown");
		toPos.y = spawnPos.y;
		
		while(t < 1)
		{
			yield return null;
			t += Time.deltaTime;
			boss.Position = Vector3.Lerp(fromPos, toPos, t);
		}

		boss.SetStun(false);

		boss.GetFSM().ChangeState(boss.WanderState);

		// Reinforcements follow every stun once health is at or below half, and every stun in hard
		// mode.
		if(boss.Health <= boss.Stat.maxHP / 2 || HardMode)
			SpawnBoredom();
	}

	IEnumerator CChangeToNormalBox()
	{
		boss.SetStun(true);
		boss.GetFSM().ChangeState(EnemyBusyState.Instance);

		yield return null;

		Animation bossAnim = boss.EnemyAnimation;

		bossAnim.CrossFade("JumpUp");

		Vector3 fromPos = boss.Position;
		Vector3 toPos = fromPos;
		toPos.y = 7;

		float t = 0;
		
		while(t < 0.5f)
		{
			yield return null;
			t += Time.deltaTime;
			// Lerping from the current position with factor t * 2 eases the boss up toward y 7,
			// and the box reappears beneath it while it is in the air.
			boss.Position = Vector3.Lerp(boss.Position, toPos, t * 2f);
		}

		bossBox.gameObject.SetActive(true);

		yield return new WaitForSeconds(0.1f);

		bossAnim.CrossFade("JumpDown");

		fromPos = toPos;
		toPos.y = spawnPos.y;
		
		t = 0;
		
		while(t < 0.5f)
		{
			yield return null;
			t += Time.deltaTime;
			boss.Position = Vector3.Lerp(fromPos, toPos, t * 2f);
		}

		boss.SetStun(false);

		boss.GetFSM().RevertState();
	}

	void SpawnBoredom()
	{
		// Spawns rand (2 to 4) enemies, rand2 of them spawnId1 and the rest spawnId2. For example,
		// rand 4 with rand2 3 gives three and one, and rand 2 gives two and none.
		int rand = Random.Range(2, 5);
		int rand2 = Random.Range(2, rand + 1);

		GameLevel.WaveEnemy we = new GameLevel.WaveEnemy(spawnId1, rand2);
		GameLevel.WaveEnemy we2 = new GameLevel.WaveEnemy(spawnId2, rand - rand2);

		SpawnWaveEnemy(we, we2);
	}

	IEnumerator CRestoreGround(Transform groundTransform, float endY, float dur)
	{
		groundTransform.gameObject.SetActive(true);

		Vector3 pos = groundTransform.position;

		float t = 0;
		// r = t / dur reaches 1 on the last frame, so the piece ends exactly at endY.
		float mod = 1f / dur;

		while(t < dur)
		{
			yield return null;
			float deltaTime = Time.deltaTime;
			
			if(deltaTime > 0)
			{
				t += deltaTime;
				float r = t * mod;
				
				pos.y = Mathf.Lerp(pos.y, endY, r);
				groundTransform.position = pos;
			}
		}
	}

	protected override void Resume()
	{
		base.Resume();

		if(specialObj.activeSelf)
			specialObj.SetActive(false);

		// An interrupted attack has every recorded column shown again at y 0 at once, and the
		// attack flag is released.
		if(destroyingGround)
		{
			if(destroyedColumns.Count > 0)
			{
				foreach(int i in destroyedColumns)
				{
					Transform t = columnGroups[i].transform;

					foreach(Transform child in t)
					{
						child.gameObject.SetActive(true);
						Vector3 childPos = child.position;
						childPos.y = 0;
						child.position = childPos;
					}
				}
				destroyedColumns.Clear();
			}

			destroyingGround = false;
		}
	}

	public override GameEntity[] GetMeleeableEnemies(OwnRanger caller)
	{
		GameEntity[] sEnemies = GetMeleeableEnemies();

		GameEntity[] all;

		// The boss is appended as a melee target only while alive and not invincible.
		if(boss != null && boss.Health > 0 && !boss.Invincible)
		{
			int count = sEnemies.Length;
			all = new GameEntity[count + 1];

			System.Array.Copy(sEnemies, 0, all, 0, count);
			all[count] = boss;
		}
		else
			all = sEnemies;

		return all;
	}

	protected override List<Destructible> GetActivePropList()
	{
		List<Destructible> list = base.GetActivePropList();

		if(bossBox.Active)
			list.Add(bossBox);

		return list;
	}
}
