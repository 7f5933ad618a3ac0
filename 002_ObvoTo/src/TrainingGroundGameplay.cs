/*
 * Runs an endless tutorial-mode training level with a single ranger. When the first wave starts, a
 * coroutine may play a one-time introduction with an Ovo companion. It then spawns random enemy
 * waves, where the mix depends on KillCount and the last unlocked stage, and waits while
 * weSpawnCount stays above zero. When the active ranger dies, stopSpawn halts the spawn loop, and
 * any remaining enemies are frozen and killed without item drops. The companion then reports the
 * kill total and hands out every reward tier reached before the level is won.
 */
using System.Collections;
using UnityEngine;

internal class TrainingGroundGameplay : Gameplay
{
	private Ovo ovo;

	private bool stopSpawn;

	private GameObject ovoObj;

	private int startKill;

	/// <summary>
	/// Builds the level from an empty GameLevel that allows only the given ranger type, in tutorial
	/// mode. The handlers hooked here drive the rest: the first wave start launches the training
	/// coroutine, and each enemy death refreshes the mission text.
	/// </summary>
	public TrainingGroundGameplay(RangerType type)
		: base(GameLevel.GetEmptyLevel(new RangerType[1] { type }, true, true, GameMode.Tutorial, 20))
	{
		WaveStarted += OnWaveStarted;
		EnemyDeadHandler = OnEnemyDead;
		stopSpawn = false;
	}

	/// <summary>
	/// Returns false on every call, so this level never reports a last enemy.
	/// </summary>
	public override bool LastEnemy => false;

	private void OnEnemyDead(Enemy e)
	{
		UpdateMissionText();
	}

	private void OnWaveStarted(int wave)
	{
		// Unsubscribing before starting the coroutine means a later wave start cannot launch a
		// second spawn loop beside the first.
		WaveStarted -= OnWaveStarted;
		UpdateMissionText();
		StartCoroutine(CTrainingGround());
	}

	private IEnumerator CTrainingGround()
	{
		// The introduction runs only while the saved flag is false, and the flag is set only after
		// the farewell jump. If the coroutine is stopped earlier, the introduction plays again
		// next time.
		if (!PersonalManager.Instance.TutorialTrainingGround)
		{
			SpawnOvo();
			yield return new WaitForSeconds(0.1f);
			yield return StartCoroutine(ShowChatAndWait("Welcome to the ruins"));
			yield return StartCoroutine(ShowChatAndWait("The boredom will keep coming out in this area"));
			yield return StartCoroutine(ShowChatAndWait("Try to defeat as many boredom as you can and you will be rewarded"));
			yield return StartCoroutine(ShowChatAndWait("Try to 10 boredoms and get Strawberry as reward"));
			// The farewell chat lasts as long as the HappyJump clip, and the wait below uses the
			// same length, so the companion is hidden just as the jump ends.
			float jumpLength = ovo.animation["HappyJump"].length;
			ShowOvoChat("Good luck", jumpLength);
			ovo.animation.CrossFade("HappyJump");
			yield return new WaitForSeconds(jumpLength);
			ovoObj.SetActive(false);
			PersonalManager.Instance.TutorialTrainingGround = true;
		}
		// stopSpawn is checked only between waves; if it is set during the polling wait, the loop
		// still waits for weSpawnCount to reach zero before exiting.
		while (true)
		{
			if (stopSpawn)
			{
				yield break;
			}
			SpawnBoredom();
			while (weSpawnCount > 0)
			{
				yield return new WaitForSeconds(0.5f);
			}
		}
	}

	protected override void Resume()
	{
		base.Resume();
		// Restarts the training coroutine. If the introduction already finished, the saved flag
		// sends it straight to the spawn loop.
		StartCoroutine(CTrainingGround());
	}

	private void SpawnBoredom()
	{
		// enemyCount is 2..4 enemies per wave (Random.Range excludes the int upper bound);
		// firstCount is 2..enemyCount, so enemyCount - firstCount is never negative. Example:
		// enemyCount 4, firstCount 3 gives 3 of one type and 1 of the other.
		int enemyCount = Random.Range(2, 5);
		int firstCount = Random.Range(2, enemyCount + 1);
		int roll = Random.Range(0, 100);
		GameLevel.WaveEnemy[] waveEnemies = null;
		// Rare single-enemy waves only appear after more than 100 defeats; roll in 0..99 gives a
		// 10% chance, split 5/2/2/1 across the four types.
		if (roll < 10 && KillCount > 100)
		{
			if (roll < 5)
			{
				waveEnemies = new GameLevel.WaveEnemy[1]
				{
					new GameLevel.WaveEnemy(30, 1)
				};
			}
			else if (roll < 7)
			{
				waveEnemies = new GameLevel.WaveEnemy[1]
				{
					new GameLevel.WaveEnemy(33, 1)
				};
			}
			else if (roll < 9)
			{
				waveEnemies = new GameLevel.WaveEnemy[1]
				{
					new GameLevel.WaveEnemy(32, 1)
				};
			}
			else
			{
				waveEnemies = new GameLevel.WaveEnemy[1]
				{
					new GameLevel.WaveEnemy(31, 1)
				};
			}
		}
		else if (KillCount < 25)
		{
			// Under 25 kills, waves mix types 0 and 1. Each later tier (25, 50, 100, 200, 350)
			// swaps in other types, and several tiers add different types when the last unlocked
			// stage is Canyon.
			waveEnemies = new GameLevel.WaveEnemy[2]
			{
				new GameLevel.WaveEnemy(0, firstCount),
				new GameLevel.WaveEnemy(1, enemyCount - firstCount)
			};
		}
		else if (KillCount < 50)
		{
			waveEnemies = new GameLevel.WaveEnemy[2]
			{
				new GameLevel.WaveEnemy(2, firstCount),
				new GameLevel.WaveEnemy(3, enemyCount - firstCount)
			};
		}
		else if (KillCount < 100)
		{
			// From 50 to 99 kills, Canyon splits the wave between types 4 and 7; otherwise all
			// enemyCount enemies are type 4.
			if (PersonalManager.Instance.GetLastUnlockedStage() == StageType.Canyon)
			{
				waveEnemies = new GameLevel.WaveEnemy[2]
				{
					new GameLevel.WaveEnemy(4, firstCount),
					new GameLevel.WaveEnemy(7, enemyCount - firstCount)
				};
			}
			else
			{
				waveEnemies = new GameLevel.WaveEnemy[1]
				{
					new GameLevel.WaveEnemy(4, enemyCount)
				};
			}
		}
		else if (KillCount < 200)
		{
			// Since enemyCount never exceeds 4, this branch is always taken and the else branches
			// below do not run; 5 - enemyCount then adds 1 to 3 extra enemies.
			if (enemyCount < 5)
			{
				// Three-type waves always total 5: firstCount + (enemyCount - firstCount) + (5 -
				// enemyCount). For example, with enemyCount 3 and firstCount 2, this gives 2 of
				// type 5, 1 of type 7 and 2 of type 3.
				if (PersonalManager.Instance.GetLastUnlockedStage() == StageType.Canyon)
				{
					waveEnemies = new GameLevel.WaveEnemy[3]
					{
						new GameLevel.WaveEnemy(5, firstCount),
						new GameLevel.WaveEnemy(7, enemyCount - firstCount),
						new GameLevel.WaveEnemy(3, 5 - enemyCount)
					};
				}
				else
				{
					// Without Canyon this drops the middle group, so the total is firstCount + 5 -
					// enemyCount. For example, enemyCount 4 and firstCount 3 gives 3 + 1.
					waveEnemies = new GameLevel.WaveEnemy[2]
					{
						new GameLevel.WaveEnemy(5, firstCount),
						new GameLevel.WaveEnemy(3, 5 - enemyCount)
					};
				}
			}
			else if (PersonalManager.Instance.GetLastUnlockedStage() == StageType.Canyon)
			{
				waveEnemies = new GameLevel.WaveEnemy[2]
				{
					new GameLevel.WaveEnemy(7, firstCount),
					new GameLevel.WaveEnemy(5, enemyCount - firstCount)
				};
			}
			else
			{
				waveEnemies = new GameLevel.WaveEnemy[2]
				{
					new GameLevel.WaveEnemy(4, firstCount),
					new GameLevel.WaveEnemy(5, enemyCount - firstCount)
				};
			}
		}
		else if (KillCount < 350)
		{
			// As in the previous tier, enemyCount is at most 4, so only this branch is reached
			// from 200 to 349 kills.
			if (enemyCount < 5)
			{
				if (PersonalManager.Instance.GetLastUnlockedStage() == StageType.Canyon)
				{
					waveEnemies = new GameLevel.WaveEnemy[3]
					{
						new GameLevel.WaveEnemy(7, firstCount),
						new GameLevel.WaveEnemy(8, enemyCount - firstCount),
						new GameLevel.WaveEnemy(2, 5 - enemyCount)
					};
				}
				else
				{
					waveEnemies = new GameLevel.WaveEnemy[3]
					{
						new GameLevel.WaveEnemy(4, firstCount),
						new GameLevel.WaveEnemy(3, enemyCount - firstCount),
						new GameLevel.WaveEnemy(2, 5 - enemyCount)
					};
				}
			}
			else if (PersonalManager.Instance.GetLastUnlockedStage() == StageType.Canyon)
			{
				waveEnemies = new GameLevel.WaveEnemy[2]
				{
					new GameLevel.WaveEnemy(9, firstCount),
					new GameLevel.WaveEnemy(4, enemyCount - firstCount)
				};
			}
			else
			{
				waveEnemies = new GameLevel.WaveEnemy[2]
				{
					new GameLevel.WaveEnemy(5, firstCount),
					new GameLevel.WaveEnemy(4, enemyCount - firstCount)
				};
			}
		}
		else if (enemyCount < 5)
		{
			// From 350 kills upward, enemyCount < 5 likewise always holds, so the final two
			// branches are not reached.
			if (PersonalManager.Instance.GetLastUnlockedStage() == StageType.Canyon)
			{
				waveEnemies = new GameLevel.WaveEnemy[3]
				{
					new GameLevel.WaveEnemy(4, firstCount),
					new GameLevel.WaveEnemy(9, enemyCount - firstCount),
					new GameLevel.WaveEnemy(2, 5 - enemyCount)
				};
			}
			else
			{
				// For example, enemyCount 2 and firstCount 2 gives 2 of type 4 plus 3 of type 5.
				waveEnemies = new GameLevel.WaveEnemy[2]
				{
					new GameLevel.WaveEnemy(4, firstCount),
					new GameLevel.WaveEnemy(5, 5 - enemyCount)
				};
			}
		}
		else if (PersonalManager.Instance.GetLastUnlockedStage() == StageType.Canyon)
		{
			waveEnemies = new GameLevel.WaveEnemy[2]
			{
				new GameLevel.WaveEnemy(5, firstCount),
				new GameLevel.WaveEnemy(9, enemyCount - firstCount)
			};
		}
		else
		{
			waveEnemies = new GameLevel.WaveEnemy[2]
			{
				new GameLevel.WaveEnemy(5, firstCount),
				new GameLevel.WaveEnemy(4, enemyCount - firstCount)
			};
		}
		// Every branch above assigns an array, so a wave is spawned on each call.
		if (waveEnemies != null)
		{
			SpawnWaveEnemy(waveEnemies);
		}
	}

	protected override string GetMissionText()
	{
		// KillCount is read each time the text is built, so each UpdateMissionText call shows the
		// current total.
		return "Defeat as many boredom as you can!\n" + KillCount + " boredom defeated";
	}

	private void DisableEnemy(Enemy[] activeEnemies)
	{
		// Only living enemies are frozen: their coroutines stop, their state machine is forced
		// into the busy state, the component is disabled and damage is blocked.
		foreach (Enemy enemy in activeEnemies)
		{
			if (enemy.Health > 0)
			{
				enemy.StopAllCoroutines();
				enemy.GetFSM().ChangeState(EnemyBusyState.Instance);
				enemy.enabled = false;
				enemy.Invincible = true;
			}
		}
	}

	public override void NotifyRangerDead(OwnRanger r)
	{
		// Only the active ranger's death ends the session. The finish sequence runs on gameManager
		// after its other coroutines are stopped.
		if (r == activeRanger)
		{
			gameManager.StopAllCoroutines();
			gameManager.StartCoroutine(TrainingGroundFinish());
		}
	}

	private void ShowOvoChat(string text, float duration = -1f)
	{
		// The default of -1 is passed unchanged to ShowChat, and ShowChatAndWait always uses it.
		playGUI.ShowChat(ovo, text, duration);
	}

	private IEnumerator WaitForUser()
	{
		while (true)
		{
			// Yielding before the first check means a click in the frame the chat opened is not
			// counted.
			yield return null;
			if (Input.GetMouseButtonDown(0))
			{
				break;
			}
		}
	}

	private IEnumerator ShowChatAndWait(string text)
	{
		ShowOvoChat(text);
		yield return StartCoroutine(WaitForUser());
	}

	private void AddItem(ItemType item)
	{
		// If the inventory refuses the item, it goes to storage instead.
		if (Inventory.Instance.Add(item))
		{
			playGUI.UpdateInventory();
		}
		else
		{
			PersonalManager.Instance.AddStorageItem(item, 1);
		}
	}

	private void SpawnOvo()
	{
		// The prefab is instantiated once and reused; later calls only reactivate it. Warping the
		// NavMeshAgent keeps the agent at the same spot as the 2-unit x offset from the ranger.
		if (ovoObj == null)
		{
			ovoObj = (GameObject)Object.Instantiate(Resources.Load("Prefabs/OVO"));
			ovoObj.transform.Rotate(new Vector3(0f, 180f, 0f));
			ovo = ovoObj.GetComponent<Ovo>();
		}
		else
		{
			ovoObj.SetActive(true);
		}
		Vector3 position = activeRanger.Position;
		position.x += 2f;
		ovo.Position = position;
		ovoObj.GetComponent<NavMeshAgent>().Warp(position);
		ovo.Target = activeRanger;
	}

	private IEnumerator TrainingGroundFinish()
	{
		Debug.Log("Ranger health " + activeRanger.Health);
		// A ranger that is not grounded is revived and moved to a random spawn point. The
		// exclusive upper bound of Random.Range covers every index.
		if (!activeRanger.IsGrounded)
		{
			activeRanger.Revive();
			activeRanger.Position = rangerSpawnPos[Random.Range(0, rangerSpawnPos.Length)];
		}
		activeRanger.ChangeExpression(OwnRanger.Expression.Normal, true);
		activeRanger.GetFSM().ChangeState(activeRanger.IdleState);
		// Setting this before killing enemies lets the spawn loop exit instead of starting another
		// wave.
		stopSpawn = true;
		Enemy[] activeEnemies = GetActiveEnemies();
		DisableEnemy(activeEnemies);
		if (activeEnemies.Length > 0)
		{
			// ItemDrop is static and cleared here, so these forced deaths give no item drops.
			Enemy.ItemDrop = false;
			Enemy[] array = activeEnemies;
			foreach (Enemy enemy in array)
			{
				if (enemy.Health > 0)
				{
					enemy.DoDie();
				}
			}
		}
		camera.Reset();
		// Polls until every forced death is processed, so the companion appears on an empty field.
		while (ActiveEnemyCount > 0)
		{
			yield return new WaitForSeconds(0.5f);
		}
		SpawnOvo();
		yield return StartCoroutine(ShowChatAndWait("Congratulations!\nYou have defeated\n" + KillCount + " boredoms"));
		// startKill holds the next threshold, and each tier pays out all lower tiers too. For
		// example, 60 kills gives Strawberry, Candy, then Candy and Carrot, and stops at startKill
		// 100. Exactly 10 kills earns nothing, because each check is strict.
		startKill = 10;
		if (KillCount > startKill)
		{
			AddItem(ItemType.Strawberry);
			yield return StartCoroutine(ShowChatAndWait("You get a " + ItemType.Strawberry + " as a reward"));
			startKill = 25;
			if (KillCount > 25)
			{
				AddItem(ItemType.Candy);
				yield return StartCoroutine(ShowChatAndWait("You get a " + ItemType.Candy + " as a reward"));
				startKill = 50;
				if (KillCount > 50)
				{
					AddItem(ItemType.Candy);
					AddItem(ItemType.Carrot);
					yield return StartCoroutine(ShowChatAndWait("You get a " + ItemType.Carrot + " and\na " + ItemType.Candy + " as a reward"));
					startKill = 100;
					if (KillCount > 100)
					{
						AddItem(ItemType.Banana);
						AddItem(ItemType.Banana);
						yield return StartCoroutine(ShowChatAndWait("You get 2 " + ItemType.Banana + " as a reward"));
						startKill = 200;
						if (KillCount > 200)
						{
							AddItem(ItemType.Banana);
							AddItem(ItemType.IceCream);
							yield return StartCoroutine(ShowChatAndWait("You get a " + ItemType.Banana + " and\nan " + ItemType.IceCream + " as a reward"));
							startKill = 350;
							if (KillCount > 350)
							{
								AddItem(ItemType.Melon);
								AddItem(ItemType.IceCream);
								yield return StartCoroutine(ShowChatAndWait("You get a " + ItemType.Melon + " and\nan " + ItemType.IceCream + " as a reward"));
								startKill = 500;
								if (KillCount > 500)
								{
									AddItem(ItemType.Peach);
									AddItem(ItemType.Lollipop);
									yield return StartCoroutine(ShowChatAndWait("You get a " + ItemType.Peach + " and\na " + ItemType.Lollipop + " as a reward"));
									// -1 marks every tier as earned and suppresses the "defeat
									// more" hint.
									startKill = -1;
								}
							}
						}
					}
				}
			}
		}
		if (startKill != -1)
		{
			yield return StartCoroutine(ShowChatAndWait("Defeat " + startKill + " boredoms to get more rewards!"));
		}
		// The chat is closed before OnWin, so the companion's last message does not stay on
		// screen.
		playGUI.CloseChat(ovo);
		OnWin();
	}
}
