using System.Collections;

/// <summary>
/// Boss level: the boss is spawned when the first wave starts, CMiniGame runs the stage's own
/// minions and traps, and the level is won when the boss dies. The level has no waves.
/// </summary>
abstract class BossMiniGame : Gameplay
{
	private EnemyBoss stageBoss;

	protected BossMiniGame(RangerType[] rangerTypes, bool autoSpawnAmmo, bool autoSpawnBox, bool hardMode)
		: base(GameLevel.GetEmptyLevel(rangerTypes, true, true, GameMode.Boss))
	{
		this.autoSpawnAmmo = autoSpawnAmmo;
		this.autoSpawnBox = autoSpawnBox;
		HardMode = hardMode;
		// Read by the boss's Awake, so it must be set before SpawnBoss instantiates it.
		EnemyBoss.IsSecondBoss = hardMode;

		WaveStarted += OnWaveStarted;
		EnemyDeadHandler = OnEnemyDead;
	}

	public bool HardMode
	{
		get;
		private set;
	}

	/// <summary>
	/// The boss is the last enemy once no minion is left.
	/// </summary>
	public override bool LastEnemy
	{
		get {
			return stageBoss != null && ActiveEnemyCount == 0;
		}
	}

	protected abstract EnemyBoss SpawnBoss();

	protected abstract IEnumerator CMiniGame();

	private void OnWaveStarted(int wave) {
		WaveStarted -= OnWaveStarted;
		stageBoss = SpawnBoss();
		gameManager.PlayBGMPriority(GameManager.BGMType.BossBattle);

		var personalManager = PersonalManager.Instance;
		if (!personalManager.IsAlmanacUnlocked(stageBoss.Type)) {
			personalManager.UnlockAlmanac(stageBoss.Type);
		}
		StartCoroutine(CMiniGame());
	}

	/// <summary>
	/// Only the boss reports its death without a slot (spawn id -1), so the handler gets null.
	/// </summary>
	private void OnEnemyDead(Enemy e) {
		if (e == null) {
			OnWin();
		}
	}

	/// <summary>
	/// A loss stops every gameplay coroutine, so the mini game is started again.
	/// </summary>
	protected override void Resume() {
		base.Resume();
		if (stageBoss != null) {
			StartCoroutine(CMiniGame());
		}
	}

	protected override string GetMissionText() {
		return "- Defeat " + UIManager.GetStageBossName(GameManager.Stage);
	}
}
