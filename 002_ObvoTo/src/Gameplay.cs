/*
 * Runs one level session as an abstract, non-MonoBehaviour base that subclasses finish through
 * GetMissionText, LastEnemy and the virtual hooks. The constructor clears the static events, reads
 * the level settings and calls Init, which collects scene markers and props, builds the enemy
 * pools and creates the rangers. StartWave spawns the first wave and starts the box, ammo and
 * weapon coroutines, which loop until Win or Lose is set. Each wave is a linked list of spawn
 * entries, one coroutine per entry, and weSpawnCount counts the entries still running.
 * NotifyEnemyDead starts the next wave once that count and the active enemy count are both zero.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

abstract class Gameplay
{
	const int SWITCH_DELAY = 15;

	/// <summary>
	/// CAutoSpawnAmmo spawns ammo only while fewer than this many ammo pickups are counted; at the
	/// limit it waits 20 seconds before it checks again.
	/// </summary>
	const int MAX_AMMO = 5;
	const int MINSPAWN_BOX = 10;
	const int MAXSPAWN_BOX = 20;
	const int MINSPAWN_CHIP = 30;
	const int MAXSPAWN_CHIP = 50;
	const int MINSPAWN_AMMO = 10;
	const int MAXSPAWN_AMMO = 20;
	const int MINSPAWN_WEAPON = 25;
	const int MAXSPAWN_WEAPON = 50;

	/// <summary>
	/// The weapon loop only spawns while fewer than this many weapon pickups are counted, so at
	/// most one is out at a time from that loop.
	/// </summary>
	const int MAX_WEAPON = 1;

	const float AUTO_SPAWN_DELAY_MIN = 5f;
	const float AUTO_SPAWN_DELAY_MAX = 10f;

	/// <summary>
	/// These counters go up in SpawnAmmo and SpawnWeapon and down in NotifyRecycleItem, and they
	/// gate the two auto-spawn loops.
	/// </summary>
	private int nActiveAmmo, nActiveWeapon;

	/// <summary>
	/// AllowSwitch reads true only while this is zero.
	/// </summary>
	private int switchDelay;
	public static event UnityAction<int> SwitchDelayChanged;
	public static event UnityAction<OwnRanger> RangerChanged;

	private bool AllowSwitch
	{
		get
		{
			return switchDelay == 0;
		}
	}

	/// <summary>
	/// Set once by OnWin; it ends the auto-spawn loops, the infinite wave spawns and the play-time
	/// counter.
	/// </summary>
	public bool Win
	{
		get;
		private set;
	}

	/// <summary>
	/// Set by OnLose and cleared by ResumeLose. CCountPlayTime checks only Win, so play time keeps
	/// counting while lost.
	/// </summary>
	private bool Lose
	{
		get;
		set;
	}

	protected CameraControl camera;
	protected Transform enemyManagerTransform;
	protected GameManager gameManager;
	private ItemManager itemManager;
	protected OwnRanger activeRanger;

	// Bot for Ranger-and-the-Bot
	public static event UnityAction<RangerBot> BotSpawned;
	public static event UnityAction BotDead;

	// Enemies
	private int nActiveEnemy;
	/// <summary>
	/// Fixed-size slots of maxEnemyCount entries; the slot index is the spawn id given to
	/// Enemy.Spawn and expected back by NotifyEnemyDead, and a null slot is free.
	/// </summary>
	private Enemy[] activeEnemies;
	/// <summary>
	/// One pool per enemy type, indexed by the type cast to int; NotifyEnemyDead returns enemies
	/// here and GetEnemy takes them back out before it instantiates anything new.
	/// </summary>
	private ObjectPool<Enemy>[] poolEnemies;
	protected event UnityAction<Enemy> EnemySpawned;
	/// <summary>
	/// Replaced by level.MaxEnemy when that is positive; it sizes activeEnemies and throttles wave
	/// spawning.
	/// </summary>
	protected int maxEnemyCount = 6;

	/// <summary>
	/// wave is the number of waves started so far: after the first SpawnNextWave it is 1.
	/// </summary>
	protected int wave, enemyKillCount, crystalCollected, coinsCollected, rangerModeCount;

	// Path holder
	protected Vector3[] enemySpawnPos, otherSpawnPos;
	protected Transform rangerParent;

	// Props
	public static event UnityAction<Collectible> GetItem;
	public static event UnityAction<ItemType> AddStorageItem;
	public event UnityAction<int> WaveStarted;
	public event UnityAction WaveSpawned;

	/// <summary>
	/// autoSpawnAmmo is overwritten by level.AllowGun in the constructor.
	/// </summary>
	protected bool autoSpawnAmmo = true, autoSpawnBox = true, autoSpawnWeapon = true;
	/// <summary>
	/// Extra props slots beyond the scene props, reserved for spawned boxes; Init also sizes
	/// boxPool with it.
	/// </summary>
	protected int maxDynamicProp = 5;
	private int nProp;
	/// <summary>
	/// Scene props take indices 0 to n-1 with Id equal to their index; spawned boxes fill the
	/// remaining slots, and NotifyPropDestroyed nulls a slot so GetPropId can reuse it.
	/// </summary>
	private Destructible[] props;
	protected UnityAction<PropType> PropDestroyedHandler;
	protected GameObject boxPrefab;
	private WoodenBox[] boxPool;

	protected GameLevel level;

	/// <summary>
	/// Whole seconds counted by CCountPlayTime.
	/// </summary>
	private int playTime;

	protected int ActiveAmmoCount
	{
		get
		{
			return nActiveAmmo;
		}
	}

	protected GameplayGUI playGUI;

	/// <summary>
	/// ResetEvent runs first so handlers left on the static events by an earlier session are
	/// dropped before anything new subscribes. Init is virtual and called here, so a subclass
	/// override runs before the subclass constructor body.
	/// </summary>
	protected Gameplay(GameLevel lv)
	{
		ResetEvent();

		level = lv;
		
		gameManager = GameManager.Instance;
		itemManager = ItemManager.Instance;
		playGUI = gameManager.PlayGUI;

		autoSpawnAmmo = lv.AllowGun;

		if (level.MaxEnemy > 0)
		{
			maxEnemyCount = level.MaxEnemy;
		}

		Init();

		playTime = 0;
		// The coroutine yields one frame before UpdateMissionText, so the abstract GetMissionText
		// runs after the subclass constructor has finished.
		StartCoroutine(CUpdateMission());
	}

	/// <summary>
	/// Needs objects tagged Controller and EnemyManager, because FindWithTag results are
	/// dereferenced directly. Spawn markers are read into arrays and then destroyed. Enemy storage
	/// is built before InitRanger runs, and the box prefab is loaded last.
	/// </summary>
	protected virtual void Init()
	{
		camera = Camera.main.GetComponent<CameraControl>();

		rangerParent = GameObject.FindWithTag("Controller").transform;

		// Enemies
		enemyManagerTransform = GameObject.FindWithTag("EnemyManager").transform;

		// boxPool takes the value of maxDynamicProp at this moment, so SpawnBox can never keep
		// more boxes than this.
		boxPool = new WoodenBox[maxDynamicProp];

		// Spawn position
		var respawn = GameObject.FindGameObjectWithTag("Respawn");
		if (respawn != null)
		{
			Transform respawnPath = respawn.transform;
			// Wave spawning reads this array, so a level that spawns waves needs a Respawn object
			// with children.
			enemySpawnPos = new Vector3[respawnPath.childCount];
			int k = 0;
			foreach (Transform t in respawnPath)
			{
				enemySpawnPos[k++] = t.position;
			}

			GameObject.Destroy(respawn);
		}

		// Other spawn position
		var ospawn = GameObject.FindGameObjectWithTag("OtherSpawn");
		if (ospawn != null)
		{
			Transform ospawnPath = ospawn.transform;
			int count = ospawnPath.childCount;
			// With no children the array stays null and automatic pickup spawning is skipped.
			if (count > 0)
			{
				otherSpawnPos = new Vector3[count];
				int k = 0;
				foreach (Transform t in ospawnPath)
				{
					otherSpawnPos[k++] = t.position;
				}
			}

			GameObject.Destroy(ospawn);
		}
		
		InitDestructible();

		activeEnemies = new Enemy[maxEnemyCount];
		// One pool per index; NotifyEnemyDead and GetEnemy index it by (int)EnemyType, so every
		// enemy type value must be below the array length.
		poolEnemies = new ObjectPool<Enemy>[34];
		for (int i = 0; i < poolEnemies.Length; i++)
		{
			poolEnemies[i] = new ObjectPool<Enemy>();
		}
		nActiveEnemy = 0;

		InitRanger();
		
		boxPrefab = Resources.Load<GameObject>("Prefabs/Prop/WoodenBox");
	}

	/// <summary>
	/// Every Prop-tagged object must carry a Destructible, because its Id is set without a null
	/// check; Ids equal the array index.
	/// </summary>
	private void InitDestructible()
	{
		var tagObjs = GameObject.FindGameObjectsWithTag("Prop");
		props = new Destructible[tagObjs.Length + maxDynamicProp];
		for (int i = 0; i < tagObjs.Length; i++)
		{
			var tag = tagObjs[i];
			var des = tag.GetComponent<Destructible>();
			des.Id = i;
			props[i] = des;
		}
		nProp = tagObjs.Length;
	}

	private IEnumerator CUpdateMission()
	{
		yield return null;
		UpdateMissionText();
	}



	// ----------------------------------------------
	// Ammo
	// ----------------------------------------------
	IEnumerator CAutoSpawnAmmo()
	{
		if (GameManager.BattleLab)
		{
			yield return new WaitForSeconds(Random.Range(2, 5));
		}
		else
		{
			yield return new WaitForSeconds(Random.Range(5, 10));
		}

		while (!Win && !Lose)
		{
			if (nActiveAmmo < MAX_AMMO)
			{
				SpawnAmmo();
				yield return new WaitForSeconds(Random.Range(10, 20));
			}
			else
			{
				yield return new WaitForSeconds(20);
			}
		}
	}

	/// <summary>
	/// Picks a random OtherSpawn point and moves it up to 3 units on x and z.
	/// </summary>
	protected void SpawnAmmo()
	{
		Vector3 pos = otherSpawnPos[Random.Range(0, otherSpawnPos.Length)];
		pos.x += Random.Range(-3f, 3f);
		pos.z += Random.Range(-3f, 3f);
		SpawnAmmo(pos);
	}

	protected virtual Collectible SpawnAmmo(Vector3 pos)
	{
		// Only the first item returned by SpawnItem is returned and counted.
		Collectible ammo = itemManager.SpawnItem(ItemType.Ammo, pos)[0];
		nActiveAmmo++;
		return ammo;
	}



	// ----------------------------------------------
	// Weapon
	// ----------------------------------------------
	IEnumerator CAutoSpawnWeapon()
	{
		if(GameManager.BattleLab)
		{
			yield return new WaitForSeconds(Random.Range(12, 25));
		}
		else
		{
			yield return new WaitForSeconds(Random.Range(25, 50));
		}

		while (!Win && !Lose)
		{
			if (nActiveWeapon < MAX_WEAPON && !activeRanger.IsUsingCustomWeapon)
			{
				Vector3 pos = otherSpawnPos[Random.Range(0, otherSpawnPos.Length)];
				pos.x += Random.Range(-3f, 3f);
				pos.z += Random.Range(-3f, 3f);
				SpawnWeapon((ItemType)((int)ItemType.Pistol + Random.Range(0, 100) % 3), pos);
				yield return new WaitForSeconds(Random.Range(25, 50));
			}
			else
			{
				yield return new WaitForSeconds(50);
			}
		}
	}

	/// <summary>
	/// A type outside Pistol..Bazooka is ignored and not counted, so nActiveWeapon matches the
	/// range that NotifyRecycleItem decrements.
	/// </summary>
	protected virtual void SpawnWeapon(ItemType weaponType, Vector3 pos)
	{
		if ((int)weaponType >= (int)ItemType.Pistol && (int)weaponType <= (int)ItemType.Bazooka)
		{
			itemManager.SpawnItem(weaponType, pos);
			nActiveWeapon++;
		}
	}



	// ----------------------------------------------
	// Wooden Box
	// ----------------------------------------------
	IEnumerator CAutoSpawnBox()
	{
		if(GameManager.BattleLab)
		{
			yield return new WaitForSeconds(Random.Range(2, 5));
		}
		else
		{
			yield return new WaitForSeconds(Random.Range(5, 10));
		}
		while (!Win && !Lose)
		{
			Vector3 pos = otherSpawnPos[Random.Range(0, otherSpawnPos.Length)];
			pos.x += Random.Range(-4f, 4f);
			pos.z += Random.Range(-4f, 4f);
			SpawnBox(pos);
			yield return new WaitForSeconds(Random.Range(10, 20));
		}
	}
	
	/// <summary>
	/// A props slot is taken before a box, and the box is recorded only if GetBox returns one.
	/// Height is forced to 6 whatever the spawn point's y is.
	/// </summary>
	protected virtual WoodenBox SpawnBox(Vector3 pos)
	{
		int id = GetPropId();
		if (id >= 0)
		{
			WoodenBox box = GetBox();
			if (box != null)
			{
				box.name = "Box#" + id;
				box.Id = id;
				pos.y = 6;
				box.Position = pos;
				props[id] = box;
				nProp++;
			}
			return box;
		}

		return null;
	}

	/// <summary>
	/// Returns the first null props slot, or -1 when nProp already equals capacity.
	/// </summary>
	private int GetPropId()
	{
		if (nProp < props.Length)
		{
			for (int i = 0; i < props.Length; i++)
			{
				if (props[i] == null)
				{
					return i;
				}
			}
			Debug.LogError("ID not found");
		}
		
		return -1;
	}
	
	/// <summary>
	/// Fills boxPool from the front: the first null entry gets a new instance and an inactive entry
	/// is reactivated. It returns null when every entry exists and is active.
	/// </summary>
	private WoodenBox GetBox()
	{
		for (int i = 0, imax = boxPool.Length; i < imax; i++)
		{
			WoodenBox box = boxPool[i];
			if (box == null)
			{
				// No one in pool, create new one!
				GameObject boxObj = (GameObject)GameObject.Instantiate(boxPrefab);
				box = boxObj.GetComponent<WoodenBox>();
				boxPool[i] = box;
				return box;
			}
			else if (box.gameObject.activeSelf == false)
			{
				box.gameObject.SetActive(true);
				return box;
			}
		}
		return null;
	}



	// ----------------------------------------------
	// Enemy
	// ----------------------------------------------
	// Spawn one enemy
	private void SpawnEnemy(EnemyType t, Vector3 pos)
	{
		SpawnEnemy(t, pos, true);
	}

	/// <summary>
	/// Returns the slot used, or -1 without spawning when every slot is taken.
	/// </summary>
	public int SpawnEnemy(EnemyType t, Vector3 pos, bool vortex, bool forceJumpSpawn = false)
	{
		if (nActiveEnemy < activeEnemies.Length)
		{
			int spawnId = GetSpawnId();
			SpawnEnemy(spawnId, t, pos, vortex, forceJumpSpawn);
			return spawnId;
		}

		return -1;
	}

	/// <summary>
	/// Moves the position by -4 to 5 units on x and z before spawning.
	/// </summary>
	public int SpawnEnemyScatter(EnemyType t, Vector3 pos, bool vortex = true, bool forceJumpSpawn = false)
	{
		pos.x += Random.Range(-4f, 5f);
		pos.z += Random.Range(-4f, 5f);
		return SpawnEnemy(t, pos, vortex, forceJumpSpawn);
	}

	/// <summary>
	/// wave is reset to 0 and SpawnNextWave raises it, so the first WaveStarted call receives 1.
	/// Play time is counted through gameManager.StartGameCoroutine, not the StartCoroutine wrapper.
	/// </summary>
	public void StartWave()
	{
		wave = 0;
		SpawnNextWave();

		if (otherSpawnPos != null)
		{
			if (autoSpawnBox)
			{
				StartCoroutine(CAutoSpawnBox());
			}

			if (autoSpawnAmmo)
			{
				StartCoroutine(CAutoSpawnAmmo());
			}

			if (autoSpawnWeapon)
			{
				StartCoroutine(CAutoSpawnWeapon());
			}
		}
		gameManager.StartGameCoroutine(CCountPlayTime());
	}

	private IEnumerator CCountPlayTime()
	{
		while (!Win)
		{
			yield return new WaitForSeconds(1);
			playTime++;
		}
	}

	///<summary>
	/// False: Spawning
	/// True: Done Spawning
	/// </summary>
	protected bool IsWaveSpawned
	{
		get;
		private set;
	}

	/// <summary>
	/// GetWave gets the index before the increment: the first call reads wave 0 and leaves wave at
	/// 1. A null wave spawns nothing, but WaveStarted still fires.
	/// </summary>
	void SpawnNextWave()
	{
		GameLevel.Wave w = level.GetWave(wave++);
		if (w != null)
		{
			var wEnemies = w.enemies;
			SpawnWaveEnemy(wEnemies);
		}

		if (WaveStarted != null)
		{
			WaveStarted(wave);
		}
	}

	/// <summary>
	/// One wave entry: its type, the point it spawns around, and a count that goes down per spawn,
	/// where -1 means spawn without end.
	/// </summary>
	private class SpawnEnemyInfo
	{
		public readonly EnemyType Type;
		private int n;
		public readonly Vector3 SpawnPos;

		public SpawnEnemyInfo(EnemyType type, int count, Vector3 pos)
		{
			Type = type;
			n = count;
			SpawnPos = pos;
		}

		public int Count
		{
			get
			{
				return n;
			}
		}

		public void Decrement()
		{
			n--;
		}
	}

	private LinkedList<SpawnEnemyInfo> spawnList = new LinkedList<SpawnEnemyInfo>();

	/// <summary>
	/// Replaces spawnList and sets weSpawnCount to the number of entries. Each entry takes a
	/// distinct spawn point while any are left, then reuses random ones: with 2 points and 3
	/// entries, the third repeats one. The return value counts a negative n as 1, but the entry
	/// keeps the raw n, so entries of 3 and -1 return 4 while the second spawns until the game
	/// ends.
	/// </summary>
	protected int SpawnWaveEnemy(params GameLevel.WaveEnemy[] wEnemies)
	{
		if (spawnList.Count > 0)
		{
			spawnList.Clear();
		}

		weSpawnCount = wEnemies.Length;
		IsWaveSpawned = false;

		List<Vector3> spawns = new List<Vector3>(enemySpawnPos.Length);
		for (int i = 0; i < enemySpawnPos.Length; i++)
		{
			spawns.Add(enemySpawnPos[i]);
		}

		PersonalManager subManager = PersonalManager.Instance;
		int waveEnemyCount = 0;
		for (int i = 0; i < wEnemies.Length; i++)
		{
			GameLevel.WaveEnemy we = wEnemies[i];

			int n = we.n;

			if (n < 0)
			{
				n = 1;
			}

			waveEnemyCount += n;
			Vector3 spawnPos;
			if (spawns.Count > 0)
			{
				int spawnPosId = Random.Range(0, spawns.Count);
				spawnPos = spawns[spawnPosId];
				spawns.RemoveAt(spawnPosId);
			}
			else
			{
				int spawnPosId = Random.Range(0, enemySpawnPos.Length);
				spawnPos = enemySpawnPos[spawnPosId];
			}

			// Negative heights are raised to 0.
			if (spawnPos.y < 0)
			{
				spawnPos.y = 0;
			}

			var newNode = spawnList.AddLast(new SpawnEnemyInfo(we.type, we.n, spawnPos));

			EnemyType et = we.type;
			if (!subManager.IsAlmanacUnlocked(et))
			{
				subManager.UnlockAlmanac(et);
			}
		}

		// Node coroutines start from SpawnEnemyOne after this call has built the whole list.
		StartCoroutine(SpawnEnemyOne());

		return waveEnemyCount;
	}

	/// <summary>
	/// Spawns one entry on a 3 by 3 grid, 4 units apart, around its point; the index is a roll of
	/// 0..99 mod 9. Finite counts spawn 2 seconds apart and wait in 0.5 second steps while
	/// maxEnemyCount enemies are active.
	/// </summary>
	IEnumerator SpawnWaveEnemy(LinkedListNode<SpawnEnemyInfo> node)
	{
		yield return null;

		SpawnEnemyInfo we = node.Value;
		int n = we.Count;
		if (n != 0)
		{
			Vector3 spawnPos = we.SpawnPos;
			List<Vector3> spawnPosList = new List<Vector3>(16);
			for (int x = -4; x <= 4; x += 4)
			{
				for (int z = -4; z <= 4; z += 4)
				{
					Vector3 pos = spawnPos;
					pos.x += x;
					pos.z += z;
					spawnPosList.Add(pos);
				}
			}

			if (n > 0)
			{
				EnemyType t = we.Type;

				// Spawn all ~
				for (int i = 0; i < n; i++)
				{
					if (i > 0)
					{
						yield return new WaitForSeconds(2);
					}

					while (nActiveEnemy >= maxEnemyCount)
					{
						yield return new WaitForSeconds(0.5f);
					}

					int idx = Random.Range(0, 100) % spawnPosList.Count;
					SpawnEnemy(t, spawnPosList[idx]);
					we.Decrement();
				}
			}
			else if (n == -1)
			{
				EnemyType t = we.Type;

				// Spawn infinite ~
				while (!Win && !Lose)
				{
					int idx = Random.Range(0, 100) % spawnPosList.Count;
					Vector3 rPos = spawnPosList[idx];

					while (nActiveEnemy >= maxEnemyCount)
					{
						yield return new WaitForSeconds(0.5f);
					}

					SpawnEnemy(t, rPos);

					yield return new WaitForSeconds(Random.Range(5f, 11f));
				}

				yield break;
			}
		}
		
		// Finished spawn
		spawnList.Remove(node);

		weSpawnCount--;
		// Only the last entry to finish checks that the list is empty, then waits 2 seconds before
		// marking the wave spawned.
		if (weSpawnCount == 0)
		{
			if (spawnList.Count > 0)
			{
				throw new UnityException("Spawn list should be zero: " + spawnList.Count);
			}

			yield return new WaitForSeconds(2);
			IsWaveSpawned = true;
			if(WaveSpawned != null)
			{
				WaveSpawned();
			}
		}
	}

	/// <summary>
	/// A negative id is ignored. Otherwise the slot is freed for reuse by spawned boxes, and the
	/// handler gets the prop's type.
	/// </summary>
	public void NotifyPropDestroyed(int propId)
	{
		if (propId < 0)
		{
			return;
		}
		
		Destructible prop = props[propId];
		props[propId] = null;
		nProp--;

		if (PropDestroyedHandler != null)
		{
			PropDestroyedHandler(prop.Type);
		}
	}

	/// <summary>
	/// Returns the enemy to its type's pool and frees its slot. A negative id touches no slot,
	/// counts as a ranger kill, and gives EnemyDeadHandler a null enemy.
	/// </summary>
	public void NotifyEnemyDead(int spawnId)
	{
		bool enemyKilledByRanger;
		Enemy enemy = null;

		if (spawnId >= 0)
		{
			enemy = activeEnemies[spawnId];

			if (enemy.KilledByRanger)
			{
				AddExperience(enemy.Experience);
			}
			poolEnemies[(int)enemy.Type].Add(enemy);
			activeEnemies[spawnId] = null;
			nActiveEnemy--;

			enemyKilledByRanger = enemy.KilledByRanger;
		}
		else
		{
			enemyKilledByRanger = true;
		}

		if (enemyKilledByRanger)
		{
			enemyKillCount++;
		}

		if (EnemyDeadHandler != null)
		{
			EnemyDeadHandler(enemy);
		}

		// The next wave is queued only when no slot enemy is alive, every wave entry has finished,
		// OnWaveEnd allows more, and the game is neither won nor lost.
		if (nActiveEnemy == 0 && weSpawnCount == 0)
		{
			if (OnWaveEnd() && !Win && !Lose)
			{
				StartCoroutine(WaitSpawnNextWave());
			}
		}
		else
		{
			Debug.Log("lala " + nActiveEnemy + " " + weSpawnCount);
		}
	}

	/// <summary>
	/// Updates experience, kill count and the handler only; it frees no slot, returns nothing to a
	/// pool and never checks for wave end.
	/// </summary>
	public void NotifyEnemyDead (Enemy  e)
	{
		bool enemyKilledByRanger;

		Enemy enemy = e;
		if (enemy.KilledByRanger)
		{
			AddExperience(enemy.Experience);
		}
		enemyKilledByRanger = enemy.KilledByRanger;
		
		if (enemyKilledByRanger)
		{
			enemyKillCount++;
		}
		
		if (EnemyDeadHandler != null)
		{
			EnemyDeadHandler(enemy);
		}
	}

	protected void AddExperience(int exp)
	{
		activeRanger.AddExperience(exp);
	}

	protected UnityAction<Enemy> EnemyDeadHandler;
	/// <summary>
	/// Number of entries of the current wave whose spawn coroutines have not finished.
	/// </summary>
	protected int weSpawnCount;

	/// <summary>
	/// Defers the next wave by one frame.
	/// </summary>
	IEnumerator WaitSpawnNextWave()
	{
		yield return null;

		SpawnNextWave();
	}

	// ----------------------------------------------
	// Via TargetInfo
	// ----------------------------------------------
	public float GetActiveRangerSqDistance(Vector3 pos)
	{
		return GameUtil.GetSqDistance(activeRanger.Position, pos);
	}

	protected RangerBot activeBot;

	/// <summary>
	/// Returns -1 when there is no bot.
	/// </summary>
	float GetActiveBotSqDistance(Vector3 pos)
	{
		if (activeBot == null)
		{
			return -1f;
		}
		return GameUtil.GetSqDistance(activeBot.Position, pos);
	}

	public TargetInfo GetActiveRangerInfo(Vector3 pos)
	{
		float dist = GetActiveRangerSqDistance(pos);
		return new TargetInfo(activeRanger, dist);
	}

	public TargetInfo GetActiveBotInfo(Vector3 pos)
	{
		float dist = activeBot == null ? -1f : GetActiveBotSqDistance(pos);
		return new TargetInfo(activeBot, dist);
	}

	/// <summary>
	/// The direction is flattened to the horizontal plane first. For a unit forward vector lying
	/// flat, a dot product above 0.5 means within 60 degrees of forward.
	/// </summary>
	protected bool IsForward(Vector3 p1, Vector3 p2, Vector3 forward)
	{
		Vector3 dir = (p2 - p1);
		dir.y = 0;
		dir.Normalize();
		return Vector3.Dot(forward, dir) > 0.5f;
	}

	public virtual OwnRanger GetClosestOpponentPlayer(OwnRanger caller, Vector3 pos)
	{
		return null;
	}

	public virtual OwnRanger GetClosestPlayer(Vector3 pos)
	{
		return activeRanger;
	}

	/// <summary>
	/// Considers only the active ranger, and only while its health is above zero. The radius test
	/// is inclusive; with no match the target is null and the distance 100000.
	/// </summary>
	public virtual TargetInfo GetClosestRanger(Vector3 pos, float sqRadius)
	{
		GameEntity e = null;
		float dist = 100000;
		if (activeRanger.Health > 0)
		{
			float curDist = GameUtil.GetSqDistance(activeRanger.Position, pos);
			if (curDist <= sqRadius)
			{
				e = activeRanger;
				dist = curDist;
			}
		}
		return new TargetInfo(e, dist);
	}

	public virtual TargetInfo GetClosestEnemy(GameEntity entity, float sqRadius)
	{
		return GetClosestEnemy(entity.Position, sqRadius);
	}

	/// <summary>
	/// The list includes summoner slaves. The test is strict: with sqRadius 25 and enemies at
	/// squared distances 9 and 16, the one at 9 wins. With no match the distance stays 100000 and
	/// the target is null.
	/// </summary>
	public virtual TargetInfo GetClosestEnemy(Vector3 pos, float sqRadius)
	{
		int retId = -1;
		float dist = 100000;

		var enemies = GetActiveEnemyList();
		int imax = enemies.Count;
		for (int i = 0; i < imax; i++)
		{
			float curDist = GameUtil.GetSqDistance(pos, enemies[i].Position);
			if (curDist < sqRadius && curDist < dist)
			{
				retId = i;
				dist = curDist;
			}
		}

		var e = retId >= 0 ? enemies[retId] : null;
		
		return new TargetInfo(e, dist);
	}

	public virtual TargetInfo GetClosestEnemyForward(GameEntity entity, float sqRadius)
	{
		return GetClosestEnemyForward(entity.Position, sqRadius, entity.Forward);
	}

	protected virtual TargetInfo GetClosestEnemyForward(Vector3 pos, float sqRadius, Vector3 forward)
	{
		int retId = -1;
		float dist = 100000;

		var enemies = GetActiveEnemyList();
		int imax = enemies.Count;
		for (int i = 0; i < imax; i++)
		{
			Vector3 fPos = enemies[i].Position;
			float curDist = GameUtil.GetSqDistance(pos, fPos);
			if (curDist < sqRadius && curDist < dist && IsForward(pos, fPos, forward))
			{
				retId = i;
				dist = curDist;
			}
		}

		var e = retId >= 0 ? enemies[retId] : null;

		return new TargetInfo(e, dist);
	}

    /// <summary>
    /// Skips empty slots and props with no health. Unlike the enemy searches, a miss reports
    /// distance -1.
    /// </summary>
    public TargetInfo GetClosestProp(Vector3 pos, float sqRadius)
    {
        int retId = -1;
        float dist = 100000;
        for (int i = 0; i < props.Length; i++)
        {
            if (props[i] != null && props[i].Health > 0)
            {
                float curDist = GameUtil.GetSqDistance(pos, props[i].Position);
                if (curDist < sqRadius && curDist < dist)
                {
                    retId = i;
                    dist = curDist;
                }
            }
        }

		return retId >= 0 ? new TargetInfo(props[retId], dist) : new TargetInfo(null, -1);
    }

    public TargetInfo GetClosestPropForward(Vector3 pos, float sqRadius, Vector3 forward)
    {
        int retId = -1;
        float dist = 100000;
        for (int i = 0; i < props.Length; i++)
        {
            if (props[i] != null && props[i].Health > 0)
            {
                Vector3 fPos = props[i].Position;
                float curDist = GameUtil.GetSqDistance(pos, fPos);
                if (curDist < sqRadius && curDist < dist && IsForward(pos, fPos, forward))
                {
                    retId = i;
                    dist = curDist;
                }
            }
        }

		return retId >= 0 ? new TargetInfo(props[retId], dist) : new TargetInfo(null, -1);
    }



    // ----------------------------------------------
    // Enemies
    // ----------------------------------------------
    private void SpawnEnemy(int spawnId, EnemyType t)
	{
		Vector3 pos = enemySpawnPos[Random.Range(0, enemySpawnPos.Length)];
		SpawnEnemy(spawnId, t, pos, true);
	}

	/// <summary>
	/// Slaves get spawn id -1 and are not placed in activeEnemies, so they count toward neither the
	/// enemy cap nor the wave end. They still reach GetActiveEnemyList through their summoner.
	/// </summary>
	public Enemy SpawnSlaves(EnemyType t, Vector3 pos, bool spawnVortex, bool forceJumpSpawn)
	{
		Enemy slave = GetEnemy(t);
		slave.SpawnVortex = spawnVortex;
		if (forceJumpSpawn)
		{
			slave.ForceJumpSpawn = true;
		}
		slave.Spawn(-1, pos);
		string[] lines = new string[] { "Weeeee!", "I'll rule the world!", "I'm alive!", "MUAHAHAHA!!", "Rawr!", "Grrr...!" };
		gameManager.PlayGUI.ShowChat(slave, lines[Random.Range(0, lines.Length)], 1f);
		if (EnemySpawned != null)
		{
			EnemySpawned(slave);
		}
		return slave;
	}

	/// <summary>
	/// The caller must pass a free slot, because the slot is overwritten and the count goes up
	/// without a check.
	/// </summary>
	private void SpawnEnemy(int spawnId, EnemyType t, Vector3 pos, bool spawnVortex, bool forceJumpSpawn = false)
	{
		Enemy e = GetEnemy(t);
		e.name = "Enemy#" + spawnId;
		e.SpawnVortex = spawnVortex;
		if (forceJumpSpawn)
		{
			e.ForceJumpSpawn = true;
		}
		e.Spawn(spawnId, pos);
		activeEnemies[spawnId] = e;
		nActiveEnemy++;
		string[] lines = new string[] { "Weeeee!", "I'll rule the world!", "I'm alive!", "MUAHAHAHA!!", "Rawr!", "Grrr...!" };
		gameManager.PlayGUI.ShowChat(e, lines[Random.Range(0, lines.Length)], 1f);

		if (EnemySpawned != null)
		{
			EnemySpawned(e);
		}
	}

	public RangerBot ActiveBot
	{
		get
		{
			return activeBot;
		}
	}

	/// <summary>
	/// Allocated in InitRanger and indexed by the ranger's BotType value; each instance is created
	/// once and respawned on later calls.
	/// </summary>
	RangerBot[] bots;

	/// <summary>
	/// Reuses the pooled bot for the active ranger's BotType and spawns it for that ranger's
	/// BotTime.
	/// </summary>
	public void SpawnBot(Vector3 pos)
	{
		BotType type = activeRanger.Bot;
		int n = (int)type;
		if (bots[n] == null)
		{
			// No one in pool, create new one!
			bots[n] = CreateBot(type);
		}

		var bot = bots[n];
		bot.Spawn(pos, activeRanger.BotTime);
		activeBot = bot;

		if (BotSpawned != null)
		{
			BotSpawned(bot);
		}
	}

	private RangerBot CreateBot(BotType type)
	{
		GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Bot/" + type.ToString()));
		obj.transform.parent = rangerParent;
		RangerBot bot = obj.GetComponent<RangerBot>();
		return bot;
	}

	/// <summary>
	/// Returns the first null slot, or -1 when the count says every slot is taken.
	/// </summary>
	private int GetSpawnId()
	{
		if (nActiveEnemy < activeEnemies.Length)
		{
			for (int i = 0; i < activeEnemies.Length; i++)
			{
				if (activeEnemies[i] == null)
				{
					return i;
				}
			}
			Debug.LogError("ID not found");
		}

		return -1;
	}

	/// <summary>
	/// Takes a pooled enemy of the type, or instantiates the prefab named after the type and
	/// parents it under the enemy manager.
	/// </summary>
	private Enemy GetEnemy(EnemyType t)
	{
		Enemy e = poolEnemies[(int)t].Get();
		if (e == null)
		{
			// No one in pool, create new one!
			GameObject eObj = CreateEnemyObject(t);
			eObj.transform.parent = enemyManagerTransform;
			e = eObj.GetComponent<Enemy>();
		}
		return e;
	}

	private GameObject CreateEnemyObject(EnemyType type)
	{
		return (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Enemy/" + type.ToString()));
	}

	protected GameObject CreateRanger(string prefabName)
	{
		return (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Character/" + prefabName));
	}

	protected virtual GameObject CreateRanger(RangerType type)
	{
		return CreateRanger(type.ToString());
	}

	/// <summary>
	/// Item effects apply to any ranger, but GetItem fires only for the active one.
	/// </summary>
	public void NotifyGetItem(OwnRanger ranger, Collectible item)
	{
		HandleOnGetItem(ranger, item);

		if (GetItem != null && ranger == activeRanger)
		{
			GetItem(item);
		}
	}

	/// <summary>
	/// Food is ignored; returning ammo or a weapon lowers its counter so the matching auto-spawn
	/// loop can spawn again.
	/// </summary>
	public void NotifyRecycleItem(Collectible item)
	{
		ItemType type = item.Type;
		if ((int)type < (int)ItemType.Food1 || (int)type > (int)ItemType.Food3)
		{
			if (type == ItemType.Ammo)
			{
				nActiveAmmo--;
			}
			else if ((int)type >= (int)ItemType.Pistol && (int)type <= (int)ItemType.Bazooka)
			{
				nActiveWeapon--;
			}
		}
	}

	/// <summary>
	/// Food heals by item.Value, with the FX size at 2 + heal / 25 in integer division, so 60 gives
	/// 4. Weapon_Gasoline..Weapon_Screw items go into the inventory for the active ranger, or into
	/// storage when the inventory refuses them. Coins and crystals are tallied only for the active
	/// ranger. A Pistol..Bazooka pickup plays its own sound and shows no FX, because sfxName stays
	/// null.
	/// </summary>
	private void HandleOnGetItem(OwnRanger ranger, Collectible item)
	{
		var particleManager = ParticleManager.Instance;

		ItemType itemType = item.Type;

		bool ownRanger = ranger == activeRanger;
		if((int)itemType >= (int)ItemType.Food1 && (int)itemType <= (int)ItemType.Food3)
		{
			int healAmount = item.Value;
			ranger.AddHealth(healAmount);
			SoundManager.PlaySFX("Collect5");

			Vector3 offset = new Vector3(0, 2, 0);
			particleManager.PlayFX(ParticleManager.FXType.HealFX, ranger.Position + offset, 2 + healAmount / 25);
		}
		else if ((int)itemType >= (int)ItemType.Weapon_Gasoline && (int)itemType <= (int)ItemType.Weapon_Screw)
		{
			if (ownRanger)
			{
				Inventory inventory = Inventory.Instance;
				if (!inventory.Add(itemType))
				{
                    Singleton<PersonalManager>.Instance.AddStorageItem(itemType, 1);
					if (AddStorageItem != null)
					{
						AddStorageItem(itemType);
					}
				}
				else
				{
					playGUI.UpdateInventory();
				}
			}
			SoundManager.PlaySFX("Collect5");
		}
		else
		{
			var fxType = ParticleManager.FXType.HealFX;
			string sfxName = null;
			if (itemType == ItemType.Coin)
			{
				if (ownRanger)
				{
					coinsCollected += item.Value;
				}
				ranger.ChangeExpressionTemporary(OwnRanger.Expression.Bling);
				sfxName = "Collect3";
				fxType = ParticleManager.FXType.CollectCoinFX;
			}
			else if (itemType == ItemType.Crystal)
			{
				if (ownRanger)
				{
					crystalCollected += item.Value;
				}
				ranger.ChangeExpressionTemporary(OwnRanger.Expression.Bling);
				sfxName = "Collect2";
				fxType = ParticleManager.FXType.CollectCrystalFX;
			}
			else if (itemType == ItemType.Ammo)
			{
				ranger.AddAmmo(item.Value);
				sfxName = "Collect1";
				fxType = ParticleManager.FXType.CollectAmmoFX;
			}
			else if ((int)itemType >= (int)ItemType.Pistol && (int)itemType <= (int)ItemType.Bazooka)
			{
				SoundManager.PlaySFX("CollectWeapon");
				ranger.SetWeapon((WeaponCollectible)item);
			}

			if (sfxName != null)
			{
				SoundManager.PlaySFX(sfxName);
				Vector3 pos = ranger.Position;
				pos.y += 2;
				particleManager.PlayFX(fxType, pos);
			}
		}
	}

	public void NotifyRangerMode(OwnRanger r)
	{
		rangerModeCount++;
	}

	/// <summary>
	/// Runs once; gameManager.OnWin is skipped when the game is already lost.
	/// </summary>
	protected void OnWin()
	{
		if(Win)
		{
			return;
		}
		Win = true;
		if (!Lose)
		{
			gameManager.OnWin();
		}
	}

	/// <summary>
	/// Runs once until ResumeLose clears Lose; LevelBossPark also plays a voice line.
	/// </summary>
	protected void OnLose()
	{
		if(Lose)
		{
			return;
		}
		Lose = true;
		if (this is LevelBossPark)
		{
			SoundManager.PlayVA(SoundManager.LoadVA("Boss Kucing/6"));
		}
		gameManager.OnLose();
	}

	public virtual void OnDestroy()
	{
		ResetEvent();
	}

	/// <summary>
	/// The static events are cleared along with the instance ones, so only the current session's
	/// subscribers remain. EnemyDeadHandler and PropDestroyedHandler are plain fields and are not
	/// cleared here.
	/// </summary>
	private void ResetEvent()
	{
		SwitchDelayChanged = null;
		RangerChanged = null;
		BotSpawned = null;
		BotDead = null;
		GetItem = null;
		AddStorageItem = null;
		EnemySpawned = null;
		WaveStarted = null;
		WaveSpawned = null;
	}

	/// <summary>
	/// A null or empty list becomes one ranger of the default RangerType value. The first ranger is
	/// made active and placed, and first then turns true, so every later ranger is created but
	/// deactivated. Gun-only levels start each ranger with 20 ammo.
	/// </summary>
	private void InitRanger()
	{
		RangerType[] types = level.RangerTypes;
		if (types == null || types.Length == 0)
		{
			types = new RangerType[1];
		}

		// The bot array gets one slot per RangerType value.
		int botCount = System.Enum.GetValues(typeof(RangerType)).Length;
		bots = new RangerBot[botCount];

		bool first = false;
		for (int i = 0; i < types.Length; i++)
		{
			GameObject rObj = CreateRanger(types[i]);
			OwnRanger r = rObj.GetComponent<OwnRanger>();

			r.transform.parent = rangerParent;
			if(!AllowPunch && AllowGun)
			{
				r.AddAmmo(20);
			}
			if (first)
			{
				rObj.SetActive(false);
			}
			else
			{
				ActiveRanger = r;
				SpawnRanger(r);
				first = true;
			}
		}
	}

	public OwnRanger ActiveRanger
	{
		get
		{
			return activeRanger;
		}
		protected set
		{
			activeRanger = value;
		}
	}

	public int MaxEnemyCount
	{
		get
		{
			return maxEnemyCount;
		}
	}

	public int ActiveEnemyCount
	{
		get
		{
			return nActiveEnemy;
		}
	}

	public bool AllowPunch
	{
		get
		{
			return level.AllowPunch;
		}
	}

	public bool AllowGun
	{
		get
		{
			return level.AllowGun;
		}
	}

	public GameMode Mode
	{
		get
		{
			return level.Mode;
		}
	}

	public int PlayTime
	{
		get
		{
			return playTime;
		}
	}

	protected Vector3[] rangerSpawnPos;
	float rangerSpawnY;

	/// <summary>
	/// Reads the RangerSpawn children on each call; it needs at least one child, because index 0 is
	/// read. Resume reuses the stored points.
	/// </summary>
	private void SpawnRanger(OwnRanger r)
	{
		var rangerSpawn = GameObject.FindGameObjectWithTag("RangerSpawn");
		Transform respawnPath = rangerSpawn.transform;
		rangerSpawnPos = new Vector3[respawnPath.childCount];
		int k = 0;
		foreach (Transform t in respawnPath)
		{
			rangerSpawnPos[k++] = t.position;
		}
		rangerSpawnY = rangerSpawnPos[0].y;
		r.Position = rangerSpawnPos[Random.Range(0, rangerSpawnPos.Length)];
	}

	/// <summary>
	/// Only the active ranger's death ends the game.
	/// </summary>
	public virtual void NotifyRangerDead(OwnRanger r)
	{
		if (r == activeRanger)
		{
			OnLose();
		}
	}

	public void NotifyBotDead(RangerBot b)
	{
		activeBot = null;
		if (BotDead != null)
		{
			BotDead();
		}
	}

	public virtual GameEntity[] GetMeleeableEnemies(OwnRanger caller)
	{
		return GetMeleeableEnemies();
	}

	/// <summary>
	/// Only living slot enemies are returned; summoner slaves are left out, unlike in
	/// GetActiveEnemyList.
	/// </summary>
	protected GameEntity[] GetMeleeableEnemies()
	{
		List<GameEntity> enemies = new List<GameEntity>(nActiveEnemy);

		for (int i = 0; i < activeEnemies.Length; i++)
		{
			var e = activeEnemies[i];
			if (e != null && e.Health > 0)
			{
				enemies.Add(e);
			}
		}
		return enemies.ToArray();
	}

	public Enemy[] GetActiveEnemies()
	{
		return GetActiveEnemyList().ToArray();
	}

	/// <summary>
	/// Living slot enemies, each followed by its non-null slaves when it is an EnemySummoner;
	/// slaves get no health check.
	/// </summary>
	protected virtual List<Enemy> GetActiveEnemyList()
	{
		List<Enemy> activeEList = new List<Enemy>(nActiveEnemy);
		for (int i = 0; i < activeEnemies.Length; i++)
		{
			var e = activeEnemies[i];
			if (e != null && e.Health > 0)
			{
				activeEList.Add(e);
				if(e is EnemySummoner)
				{
					foreach(var slave in (e as EnemySummoner).EnemySlaves)
					{
						if(slave != null)
						{
							activeEList.Add(slave);
						}
					}
				}
			}
		}

		return activeEList;
	}

    public Destructible[] GetActiveProps()
    {
        return GetActivePropList().ToArray();
    }

    protected virtual List<Destructible> GetActivePropList()
    {
        List<Destructible> active = new List<Destructible>(nProp);
        for (int i = 0; i < props.Length; i++)
        {
            var e = props[i];
            if (e != null && e.Health > 0)
            {
                active.Add(e);
            }
        }

        return active;
    }

	/// <summary>
	/// True only when every bots slot holds an instance.
	/// </summary>
	public bool IsAllBotsSpawned()
	{
		for (int i = 0; i < bots.Length; i++)
		{
			if (bots[i] == null)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// True for any in-range, occupied slot.
	/// </summary>
	public bool IsEnemySeen(int spawnID)
	{
		if (spawnID >= 0 && spawnID < activeEnemies.Length)
		{
			Enemy e = activeEnemies[spawnID];
			return e != null;
		}

		return false;
	}

	public List<BoredCandle> GetCandles()
	{
		List<BoredCandle> cList = new List<BoredCandle>();
		foreach (var e in activeEnemies)
		{
			if (e != null && e.Type == EnemyType.BoredCandle)
			{
				cList.Add((BoredCandle)e);
			}
		}
		return cList;
	}

	/// <summary>
	/// wave has already been raised for the current wave, so with WaveCount 3 this turns false once
	/// the third wave is running.
	/// </summary>
	protected virtual bool OnWaveEnd()
	{
		return wave < level.WaveCount;
	}
	
	public int WavesSurvived
	{
		get
		{
			return wave;
		}
	}

	public int CoinsCollected
	{
		get
		{
			return coinsCollected;
		}
	}

	public int CrystalCollected
	{
		get
		{
			return crystalCollected;
		}
	}

	public int KillCount
	{
		get
		{
			return enemyKillCount;
		}
	}

	/// <summary>
	/// Coroutines run on gameManager because this class has no MonoBehaviour base to run them
	/// itself.
	/// </summary>
	protected Coroutine StartCoroutine(IEnumerator routine)
	{
		return gameManager.StartCoroutine(routine);
	}

	/// <summary>
	/// Revives the active ranger, moves it to a random ranger spawn point, and resets its
	/// expression and state.
	/// </summary>
	protected virtual void Resume()
	{
		activeRanger.Revive();
		activeRanger.Position = rangerSpawnPos[Random.Range(0, rangerSpawnPos.Length)];
		activeRanger.ChangeExpression(OwnRanger.Expression.Normal, true);
		activeRanger.GetFSM().ChangeState(activeRanger.IdleState);
	}

	/// <summary>
	/// Clears Lose and restarts the auto-spawn loops, which exited when Lose was set. Pending wave
	/// entries get SpawnEnemyOne again over the nodes left in spawnList. A finished wave with no
	/// live enemies queues the next wave when OnWaveEnd allows it, and an unfinished one is marked
	/// spawned. After that the ranger and the camera are reset.
	/// </summary>
	internal void ResumeLose()
	{
		Lose = false;

		if (otherSpawnPos != null)
		{
			if (autoSpawnBox)
			{
				StartCoroutine(CAutoSpawnBox());
			}

			if (autoSpawnAmmo)
			{
				StartCoroutine(CAutoSpawnAmmo());
			}

			if (autoSpawnWeapon)
			{
				StartCoroutine(CAutoSpawnWeapon());
			}
		}

		if (weSpawnCount > 0)
		{
			StartCoroutine(SpawnEnemyOne());
		}
		else if (IsWaveSpawned)
		{
			if (nActiveEnemy == 0 && OnWaveEnd())
			{
				StartCoroutine(WaitSpawnNextWave());
			}
		}
		else if (!IsWaveSpawned)
		{
			IsWaveSpawned = true;
			if (WaveSpawned != null)
			{
				WaveSpawned();
			}
		}

		Resume();

		camera.Reset();
	}

	protected void UpdateMissionText()
	{
		playGUI.UpdateMissionLog(GetMissionText());
	}

	protected abstract string GetMissionText();

	public abstract bool LastEnemy
	{
		get;
	}

	/// <summary>
	/// Next is read before the node's coroutine starts, because that coroutine later removes the
	/// node from the list. Entries start 0.3 to 0.7 seconds apart.
	/// </summary>
	private IEnumerator SpawnEnemyOne()
	{
		var node = spawnList.First;

		while (node != null)
		{
			var nextNode = node.Next;

			StartCoroutine(SpawnWaveEnemy(node));
			yield return new WaitForSeconds(Random.Range(0.3f, 0.7f));

			node = nextNode;
		}
	}
}
