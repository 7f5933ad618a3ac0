/*
 * Runs one play session. Awake picks a gameplay variant from static flags that are set before the
 * scene loads: tutorial, training ground, versus, or a stage and level chosen through
 * SetNormalGame or SetBossGame. It then builds the GUI, lighting and music, and Start waits until
 * time runs before it starts the first wave. Most queries and notifications from rangers, enemies
 * and items are forwarded to that gameplay object. When gameplay calls OnWin or OnLose, the
 * character is disabled, scores are computed and saved, and a window leads back to the main menu
 * or, after a paid retry, into SaveMe. OnDestroy resets the static flags so they do not carry into
 * the next session.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ObvoTo.GoogleSDK;

public class GameManager : ORMenu {

	internal const float GRAVITY_VALUE = -10f;
	private const int STAGELEVEL = 3;

	/// <summary>
	/// Offsets from the ranger's position at which ShowVictory places the victory spotlight. Y
	/// raises the light above the ranger and Z moves it toward negative z.
	/// </summary>
	private const float VICTORY_LIGHT_OFFSET_Y = 3f;
	private const float VICTORY_LIGHT_OFFSET_Z = -5f;

	#region Inspector Properties
	/// <summary>
	/// InitBGM overwrites these clips for the tutorial (all null) and for the Park, Canyon, DeepSea
	/// and BattleLab stages. For any other stage the values assigned in the editor are kept.
	/// </summary>
	[SerializeField]
	private AudioClip introBgm;
	[SerializeField]
	private AudioClip bgm;
	[SerializeField]
	private AudioClip ambienceSFX;
	#endregion

	/// <summary>
	/// Turning tutorial on clears Versus and BattleLab, and the Versus setter clears Tutorial, so
	/// the two modes cannot both be on. The setters do not recurse forever because each one acts
	/// only while the other flag is still true.
	/// </summary>
	private static bool tutorial;
	internal static bool Tutorial {
		get {
			return tutorial;
		}
		set {
			tutorial = value;
			if (tutorial && Versus) {
				Versus = false;
				BattleLab = false;
			}
		}
	}

	/// <summary>
	/// A static flag that survives scene loads. SetNormalGame and OnDestroy clear it, and Awake
	/// reads it to build TrainingGroundGameplay with the Canyon stage.
	/// </summary>
	private static bool trainingGround;
	internal static bool TrainingGround {
		get {
			return trainingGround;
		}
		set {
			trainingGround = value;
		}
	}

	/// <summary>
	/// Cleared together with Versus. While it is set, ShowLose shows the bluetooth lose window and
	/// ShowVictory scores against a fixed requirement instead of the tables.
	/// </summary>
	private static bool battleLab;
	internal static bool BattleLab {
		get {
			return battleLab;
		}
		set {
			battleLab = value;
		}
	}

	/// <summary>
	/// The variant built in Awake. Nearly every query and notification below is forwarded to it, so
	/// it must exist from Awake until OnDestroy sets it to null.
	/// </summary>
	private Gameplay gameplay;

	/// <summary>
	/// Starts true. GameOver sets it false and SaveMe sets it back to true. While it is false,
	/// Update drives the ranger and PlayBGMPriority ignores all requests.
	/// </summary>
	private bool playing = true;

	private CameraControl gCamera;
	private bool paused;
	private bool win;
	
	private PersonalManager personalManager;
	private Light cameraLight;

	public int EnemyCount {
		get {
			return gameplay.ActiveEnemyCount;
		}
	}

	public int MaxEnemyCount {
		get {
			return gameplay.MaxEnemyCount;
		}
	}

	internal OwnRanger Character {
		get {
			return gameplay.ActiveRanger;
		}
	}

	/// <summary>
	/// Converts the ranger's drop rate into a bonus percentage, truncated by the cast. For example,
	/// a DropRate of 0.75 gives (int)(100 * 0.25) = 25.
	/// </summary>
	internal int BonusDropRate {
		get {
			return (int)(100f * (1f - Character.DropRate));
		}
	}

	internal CameraControl MainCamera {
		get {
			return gCamera;
		}
	}

	internal GameplayGUI PlayGUI {
		get;
		private set;
	}

	internal bool Playing {
		get {
			return playing;
		}
	}

	#region Victory Variables
	/// <summary>
	/// Set in Awake and cleared in OnDestroy. The static helpers check it for null, so they can be
	/// called while no session exists.
	/// </summary>
	private static GameManager instance;
	#endregion

	#region Win Variables
	/// <summary>
	/// Copied from gameplay in Awake. Start swaps to the gun when punching is not allowed but the
	/// gun is.
	/// </summary>
	internal bool AllowPunch {
		get;
		private set;
	}
	internal bool AllowGun {
		get;
		private set;
	}
	#endregion

	internal static GameManager Instance {
		get {
			return instance;
		}
	}

	#region Windows
	/// <summary>
	/// True while the win or lose sequence is animating. OnBackPressed ignores back presses while
	/// it is set.
	/// </summary>
	private bool animateEnd;
	/// <summary>
	/// Counts items picked up by the active ranger, skipping the spiky types and crystals.
	/// </summary>
	private int itemsCollected;
	private ORWindow popup;
	private ORWindow pauseWindow;
	
	private VictoryWindow winWindow;

	private LoseWindow loseWindow;
	private ORWindow bluetoothLoseWindow;
	private UnityEngine.UI.Text loseText;
	
	/// <summary>
	/// Set once the player leaves. CPlayBGM and CPlayBossBGM check it so they do not start looping
	/// music after the menu load has begun.
	/// </summary>
	private bool backToMenu;
	private bool retry;

	/// <summary>
	/// Set by ShowLose before the lose window opens, and read by the retry listener to charge
	/// either coins or crystals.
	/// </summary>
	private int retryCost;
	private bool retryUsingCoin;
	#endregion
	
	/// <summary>
	/// The first boss BGM request plays the start clip followed by the loop. Later requests, for
	/// example after a retry, go straight to the loop.
	/// </summary>
	private bool bossBGMPlayed;

	#region BGM, Story
	/// <summary>
	/// A one-deep priority record: currBGMType is what plays now, and prevBGMType is what ResetBGM
	/// returns to.
	/// </summary>
	private BGMType prevBGMType;
	private BGMType currBGMType;
	#endregion

	private static RangerType[] rangerTypes;
	private static bool showEnemyHP;
	/// <summary>
	/// The value is stored statically so it persists. The live GUI is updated only when a session
	/// exists, and Awake reapplies the value from GameSettings.
	/// </summary>
	internal static bool ShowEnemyHP {
		get {
			return showEnemyHP;
		}
		set {
			showEnemyHP = value;
			if (instance != null) {
				instance.PlayGUI.ShowEnemyHealth(showEnemyHP);
			}
		}
	}

	internal static void ShowDamageText(bool show) {
		if (instance != null) {
			instance.PlayGUI.ShowDamage(show);
		}
	}

	/// <summary>
	/// During the tutorial only requests to show are forwarded, and hide requests are dropped, so
	/// the balloon stays visible.
	/// </summary>
	internal static void ShowComicBaloon(bool show) {
		if (instance != null && (!Tutorial || show)) {
			instance.PlayGUI.ShowComicBaloon(show);
		}
	}

	#region Versus
	private static bool versus;
	/// <summary>
	/// Set only through SetVersusGame and reset in OnDestroy.
	/// </summary>
	private static bool isPlayer1;
	private static bool isServer;
	private VersusGameplay versusGameplay;

	internal static bool IsPlayer1 {
		get {
			return isPlayer1;
		}
	}

	internal static bool IsServer {
		get {
			return isServer;
		}
	}

	/// <summary>
	/// The setter is private, so from outside only SetVersusGame can turn versus on. Turning it on
	/// clears Tutorial.
	/// </summary>
	internal static bool Versus {
		get {
			return versus;
		}
		private set {
			versus = value;
			if (versus && Tutorial) {
				Tutorial = false;
			}
		}
	}

	internal static int OpponentCharaPoint {
		get;
		set;
	}
	internal static int OpponentRangerPoint {
		get;
		set;
	}
	internal static GunType OpponentRangerGun {
		get;
		set;
	}
	internal static bool OpponentAutoAim {
		get;
		set;
	}
	internal static int OpponentCharaLevel {
		get;
		set;
	}

	/// <summary>
	/// Must be called before the scene loads, because Awake reads Versus to build VersusGameplay
	/// from rangerTypes[0] and rangerTypes[1].
	/// </summary>
	internal static void SetVersusGame(bool player1, bool server) {
		isPlayer1 = player1;
		isServer = server;
		Versus = true;
	}

	private void OnConnectionMessage(string msg) {
		versusGameplay.OnConnectionMessage(msg);
	}

	/// <summary>
	/// These input hooks reach versusGameplay only in versus mode. versusGameplay is assigned only
	/// in that branch of Awake, so the Versus check also keeps a null object from being called.
	/// </summary>
	internal void OnMove() {
		if (Versus)	{
			versusGameplay.OnMove();
		}
	}

	internal void OnAttack() {
		if (Versus)	{
			versusGameplay.OnAttack();
		}
	}

	internal void OnShoot() {
		if (Versus)	{
			versusGameplay.OnShoot();
		}
	}

	internal void OnJump() {
		if (Versus)	{
			versusGameplay.OnJump();
		}
	}

	internal void OnDash() {
		if (Versus) {
			versusGameplay.OnDash();
		}
	}

	internal void OnAimUpdated() {
		if (Versus)	{
			versusGameplay.OnAimUpdated();
		}
	}

	internal void OnDamaged(OwnRanger ranger, AttackType attackType) {
		if (Versus)	{
			versusGameplay.OnDamaged(ranger, attackType);
		}
	}

	internal void OnHenshinAction() {
		if (Versus) {
			versusGameplay.OnHenshinAction();
		}
	}

	/// <summary>
	/// Subscribed in Start only in versus mode and removed in OnDestroy. The weapon type is not
	/// used.
	/// </summary>
	private void OnWeaponBroken(ItemType weaponType) {
		if (Versus) {
			versusGameplay.OnWeaponBroken();
		}
	}

	internal void OnExitDefend() {
		if (Versus) {
			versusGameplay.OnExitDefend();
		}
	}
	
	internal void OnDefend() {
		if (Versus) {
			versusGameplay.OnDefend();
		}
	}
	#endregion

	/// <summary>
	/// Set by SetNormalGame before the scene loads, or forced by Awake for tutorial, training
	/// ground and versus. Its integer value indexes the requirement tables, and its name forms
	/// skybox paths.
	/// </summary>
	internal static StageType Stage {
		get;
		private set;
	}

	/// <summary>
	/// Copied from the gameplay object in Awake. GameMode.Boss sends the victory save to FinishBoss
	/// instead of FinishLevel.
	/// </summary>
	internal static GameMode Mode {
		get;
		private set;
	}

	/// <summary>
	/// MaxDamage and MaxTime are the limits below which the damage and time scores stay at 100.
	/// StarRequirements lists ascending total-score thresholds for one, two and three stars.
	/// </summary>
	struct ScoreRequirement {
		public readonly int MaxDamage;
		public readonly int MaxTime;
		public readonly int[] StarRequirements;

		public ScoreRequirement(int maxDamage, int maxTime, int[] starRequirements) {
			this.MaxDamage = maxDamage;
			this.MaxTime = maxTime;
			this.StarRequirements = starRequirements;
		}
	}
	/// <summary>
	/// Indexed as [(int)Stage][StageLevel], with 20 levels per stage. The row order Park, Canyon,
	/// DeepSea must match the StageType values that GetRequirement casts.
	/// </summary>
	ScoreRequirement[][] scoreRequirements = new ScoreRequirement[][] {
		new ScoreRequirement[] { // Park
			new ScoreRequirement(500, 45, new int[] { 20, 50, 100 }), // 0
			new ScoreRequirement(1000, 60, new int[] { 30, 75, 120 }), // 1
			new ScoreRequirement(500, 45, new int[] { 30, 75, 120 }), // 2
			new ScoreRequirement(1000, 60, new int[] { 50, 100, 150 }), // 3
			new ScoreRequirement(400, 60, new int[] { 50, 100, 150 }), // 4
			new ScoreRequirement(300, 60, new int[] { 50, 100, 150 }), // 5
			new ScoreRequirement(800, 45, new int[] { 75, 120, 170 }), // 6
			new ScoreRequirement(750, 60, new int[] { 75, 120, 170 }), // 7
			new ScoreRequirement(1000, 75, new int[] { 75, 120, 180 }), // 8
			new ScoreRequirement(1000, 80, new int[] { 75, 120, 180 }), // 9
			new ScoreRequirement(500, 45, new int[] { 90, 120, 180 }), // 10
			new ScoreRequirement(1000, 50, new int[] { 90, 120, 180 }), // 11
			new ScoreRequirement(1300, 50, new int[] { 90, 120, 180 }), // 12
			new ScoreRequirement(1500, 75, new int[] { 90, 140, 180 }), // 13
			new ScoreRequirement(1500, 50, new int[] { 90, 140, 180 }), // 14
			new ScoreRequirement(1000, 60, new int[] { 90, 140, 180 }), // 15
			new ScoreRequirement(1000, 50, new int[] { 90, 140, 180 }), // 16
			new ScoreRequirement(1300, 75, new int[] { 90, 140, 180 }), // 17
			new ScoreRequirement(1300, 68, new int[] { 90, 140, 180 }), // 18
			new ScoreRequirement(700, 55, new int[] { 90, 140, 180 }), // 19
		},
		new ScoreRequirement[] { // Canyon
			new ScoreRequirement(750, 65, new int[] { 90, 120, 160 }), // 0
			new ScoreRequirement(1000, 30, new int[] { 90, 120, 160 }), // 1
			new ScoreRequirement(750, 45, new int[] { 90, 120, 160 }), // 2
			new ScoreRequirement(700, 40, new int[] { 90, 120, 160 }), // 3
			new ScoreRequirement(100, 45, new int[] { 90, 120, 160 }), // 4
			new ScoreRequirement(800, 70, new int[] { 90, 140, 160 }), // 5
			new ScoreRequirement(400, 100, new int[] { 90, 140, 160 }), // 6
			new ScoreRequirement(750, 70, new int[] { 90, 140, 160 }), // 7
			new ScoreRequirement(500, 45, new int[] { 90, 140, 160 }), // 8
			new ScoreRequirement(500, 50, new int[] { 90, 140, 180 }), // 9
			new ScoreRequirement(1000, 60, new int[] { 90, 140, 180 }), // 10
			new ScoreRequirement(500, 50, new int[] { 90, 140, 180 }), // 11
			new ScoreRequirement(1000, 100, new int[] { 90, 140, 180 }), // 12
			new ScoreRequirement(750, 80, new int[] { 90, 140, 180 }), // 13
			new ScoreRequirement(650, 65, new int[] { 110, 140, 180 }), // 14
			new ScoreRequirement(200, 60, new int[] { 110, 140, 180 }), // 15
			new ScoreRequirement(800, 60, new int[] { 110, 160, 180 }), // 16
			new ScoreRequirement(1000, 55, new int[] { 130, 160, 180 }), // 17
			new ScoreRequirement(1000, 110, new int[] { 130, 160, 180 }), // 18
			new ScoreRequirement(850, 95, new int[] { 130, 160, 190 }), // 19
		},
		new ScoreRequirement[] { // DeepSea
			new ScoreRequirement(750, 65, new int[] { 90, 120, 160 }), // 0
			new ScoreRequirement(1000, 100, new int[] { 90, 120, 160 }), // 1
			new ScoreRequirement(750, 45, new int[] { 90, 120, 160 }), // 2
			new ScoreRequirement(700, 40, new int[] { 90, 120, 160 }), // 3
			new ScoreRequirement(100, 45, new int[] { 90, 120, 160 }), // 4
			new ScoreRequirement(800, 70, new int[] { 90, 140, 160 }), // 5
			new ScoreRequirement(400, 100, new int[] { 90, 140, 160 }), // 6
			new ScoreRequirement(750, 70, new int[] { 90, 140, 160 }), // 7
			new ScoreRequirement(500, 45, new int[] { 90, 140, 160 }), // 8
			new ScoreRequirement(500, 50, new int[] { 90, 140, 180 }), // 9
			new ScoreRequirement(800, 60, new int[] { 90, 120, 150 }), // 10
			new ScoreRequirement(500, 50, new int[] { 90, 140, 180 }), // 11
			new ScoreRequirement(3000, 300, new int[] { 90, 140, 180 }), // 12
			new ScoreRequirement(750, 80, new int[] { 90, 140, 180 }), // 13
			new ScoreRequirement(1000, 250, new int[] { 110, 140, 180 }), // 14
			new ScoreRequirement(500, 235, new int[] { 110, 140, 180 }), // 15
			new ScoreRequirement(700, 90, new int[] { 110, 160, 180 }), // 16
			new ScoreRequirement(1000, 120, new int[] { 130, 160, 180 }), // 17
			new ScoreRequirement(1000, 110, new int[] { 130, 160, 180 }), // 18
			new ScoreRequirement(850, 95, new int[] { 130, 160, 190 }), // 19
		}
	};

	/// <summary>
	/// Indexed as [(int)Stage][0] for the normal boss (StageLevel -1) and [(int)Stage][1] for the
	/// hard boss (StageLevel -2).
	/// </summary>
	ScoreRequirement[][] bossScoreRequirements = new ScoreRequirement[][]{
		new ScoreRequirement[] { // boss park Easy
			new ScoreRequirement(1000, 120, new int[] { 75, 120, 180 }),
			new ScoreRequirement(1000, 120, new int[] { 90, 140, 180 }),
		},
		new ScoreRequirement[] { // boss canyon
			new ScoreRequirement(1500, 120, new int[] { 90, 140, 180 }),
			new ScoreRequirement(1500, 120, new int[] { 130, 160, 190 }),
		},
		new ScoreRequirement[] { // boss deepsea
			new ScoreRequirement(1500, 120, new int[] { 90, 140, 180 }),
			new ScoreRequirement(1500, 120, new int[] { 130, 160, 190 }),
		}
	};

	/// <summary>
	/// Encodes boss difficulty in the level number, -1 for normal and -2 for hard. CreateGameplay,
	/// InitScene, GetRequirement and the save in ShowVictory decode it again.
	/// </summary>
	internal static void SetBossGame(StageType stage, bool hardMode) {
		int level = hardMode ? -2 : -1;
		SetNormalGame(stage, level);
	}

	/// <summary>
	/// Clears every other mode flag so that Awake falls through to its final branch and builds the
	/// gameplay from Stage and StageLevel.
	/// </summary>
	internal static void SetNormalGame(StageType stage, int level) {
		if (Tutorial) {
			Tutorial = false;
		}
		if (Versus) {
			Versus = false;
			BattleLab = false;
		}
		if (TrainingGround) {
			TrainingGround = false;
		}
		Stage = stage;
		StageLevel = level;
	}

	/// <summary>
	/// Zero or above is a normal level index. -1 is the normal boss and -2 is the hard boss.
	/// </summary>
	private static int StageLevel {
		get;
		set;
	}

	/// <summary>
	/// Awake reads index 0, and index 1 as well in versus mode, so the array must be set before the
	/// scene loads. OnDestroy sets it to null.
	/// </summary>
	internal static void SetRangers(RangerType[] rangers) {
		rangerTypes = rangers;
	}

	/// <summary>
	/// For the tutorial, training levels are numbered three per stage: a stage whose enum value is
	/// 1 with level 2 gives training level 2 + 1 * 3 = 5. Non-negative levels come from GameLevel,
	/// and negative levels build a boss class for the stage.
	/// </summary>
	private static Gameplay CreateGameplay(StageType stage, int level) {
		Gameplay g;
		if (Tutorial) {
			int mapLevel = (int)stage;
			level += mapLevel * 3;
			g = GameLevel.GetTrainingGameplay(level, rangerTypes);
		}
		else if (level >= 0) {
			g = GameLevel.GetNormalGameplay(stage, level, rangerTypes);
		}
		else {
			// -2 means hard. Any other negative level builds the normal boss. A stage with no case
			// gives a null gameplay.
			bool hard = level == -2;
			switch (stage) {
			case StageType.Park:
				g = new LevelBossPark(rangerTypes, hard);
				break;
			case StageType.Canyon:
				g = new LevelBossCanyon(rangerTypes, hard);
				break;
			case StageType.DeepSea:
				g = new LevelBossDeepSea(rangerTypes, hard);
				break;
			case StageType.Jungle:
				g = new LevelBossJungle(rangerTypes, hard);
				break;
			default:
				g = null;
				break;
			}
		}
		return g;
	}

	/// <summary>
	/// instance and PlayGUI are assigned before ShowEnemyHP, ShowDamageText and ShowComicBaloon
	/// run, because those helpers reach the GUI through instance.PlayGUI.
	/// </summary>
	void Awake() {
		instance = this;

		tag = "Menu";

		string resourceName = Tutorial ? "TutorialGameplayGUI" : "GameplayGUI";
		GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/uGUI/" + resourceName));
		PlayGUI = go.GetComponent<GameplayGUI>();
		gCamera = Camera.main.GetComponent<CameraControl>();
		cameraLight = GameObject.FindWithTag("Directional").GetComponent<Light>();
		
		// These static flags are reset here because a previous session's victory set them:
		// ShowVictory turns ItemDrop off and Win turns AlwaysPulled on.
		Enemy.ItemDrop = true;
		Collectible.AlwaysPulled = false;
		
		OwnRanger.InitMyRanger = true;

		ShowEnemyHP = GameSettings.EnemyHP;
		ShowDamageText(GameSettings.DamageText);
		if (Tutorial) {
			Stage = StageType.Park;
			ShowComicBaloon(true);
			gameplay = new TutorialGameplay();
		}
		else if (TrainingGround) {
			Stage = StageType.Canyon;
			ShowComicBaloon(GameSettings.ComicBalloon);
			gameplay = new TrainingGroundGameplay(rangerTypes[0]);
		}
		else if (Versus) {
			Stage = StageType.BattleLab;
			versusGameplay = new VersusGameplay(rangerTypes[0], rangerTypes[1]);
			gameplay = versusGameplay;
		}
		else {
			ShowComicBaloon(GameSettings.ComicBalloon);
			gameplay = CreateGameplay(Stage, StageLevel);
		}
		// These are read only after one of the branches above has built gameplay.
		Mode = gameplay.Mode;
		AllowPunch = gameplay.AllowPunch;
		AllowGun = gameplay.AllowGun;

		// Keeps the dash effect attached to whichever ranger becomes active.
		Gameplay.RangerChanged += HandleOnRangerChanged;

		InitScene();
		InitBGM();
	}

	/// <summary>
	/// The tutorial plays no music. Park and BattleLab play an intro clip that is followed by a
	/// loop, Canyon and DeepSea play only a loop, and Canyon also has ambience.
	/// </summary>
	void InitBGM() {
		if (Tutorial) {
			introBgm = null;
			bgm = null;
			ambienceSFX = null;
		}
		else {
			switch (Stage) {
			case StageType.Park:
				introBgm = SoundManager.LoadBGM("BGM Taman Part 1");
				bgm = SoundManager.LoadBGM("BGM Taman Part 2");
				ambienceSFX = null;
				break;
			case StageType.Canyon:
				introBgm = null;
				bgm = SoundManager.LoadBGM("BGM Gurun");
				ambienceSFX = SoundManager.LoadBGM("Ambience Gurun (angin)");
				break;
			case StageType.DeepSea:
				introBgm = null;
				bgm = SoundManager.LoadBGM("BGM Laut");
				ambienceSFX = null;
				break;
			case StageType.BattleLab:
				introBgm = SoundManager.LoadBGM("BGM Taman Part 1");
				bgm = SoundManager.LoadBGM("BGM Taman Part 2");
				ambienceSFX = null;
				break;
			}
		}
	}

	/// <summary>
	/// Sets fog, ambient colour and the camera light for each stage, then points the shared skybox
	/// materials at textures for the stage. Changing mainTexture on a loaded Material changes it
	/// for everything that uses that material.
	/// </summary>
	void InitScene() {
		// initialize fog
		RenderSettings.fog = true;

		// initialize skybox
		Material skyBoxMid = Resources.Load<Material>("Skybox/SkyboxMid");
		Material skyBoxBottom = Resources.Load<Material>("Skybox/SkyboxBottom");

		// Change light & fog according to stage
		switch (Stage) {
		case StageType.Park:
			RenderSettings.fogDensity = 0.02f;
			RenderSettings.fogColor = (Color32)new Color32(189, 236, 255, 255);
			RenderSettings.ambientLight = (Color32)new Color32(75, 97, 112, 255);
			RenderSettings.skybox = null;
			// Only the hard boss (-2) swaps in the Boss textures and returns before the default
			// Mid and Bottom textures load. The normal boss (-1) uses the regular ones.
			if (StageLevel == -2) {
                skyBoxMid.mainTexture = LoadSkyboxTexture("BossMid");
                skyBoxBottom.mainTexture = LoadSkyboxTexture("BossBottom");
				return;
			}
			break;
		case StageType.Canyon:
			// Outside Park, the light tagged Directional becomes a spot light with range 50.
			cameraLight.type = LightType.Spot;
			cameraLight.range = 50f;
			cameraLight.intensity = 2f;
			RenderSettings.fogDensity = 0.015f;
			RenderSettings.fogColor = (Color32)new Color32(178, 129, 0, 255);
			RenderSettings.ambientLight = (Color32)new Color32(51, 51, 51, 255);
			RenderSettings.skybox = null;
			break;
		case StageType.DeepSea:
			cameraLight.type = LightType.Spot;
			cameraLight.range = 50f;
			cameraLight.intensity = 2f;
			RenderSettings.fogDensity = 0.015f;
			RenderSettings.fogColor = (Color32)new Color32(21, 64, 90, 255);
			RenderSettings.ambientLight = (Color32)new Color32(51, 51, 51, 255);
			RenderSettings.skybox = null;
			break;
		case StageType.BattleLab:
			cameraLight.type = LightType.Spot;
			cameraLight.range = 50f;
			cameraLight.intensity = 2f;
			RenderSettings.fogDensity = 0.02f;
			RenderSettings.fogColor = (Color32)new Color32(189, 236, 255, 255);
			RenderSettings.ambientLight = (Color32)new Color32(75, 97, 112, 255);
			RenderSettings.skybox = null;
			break;
		}
        skyBoxMid.mainTexture = LoadSkyboxTexture("Mid");
        skyBoxBottom.mainTexture = LoadSkyboxTexture("Bottom");
	}

	/// <summary>
	/// The path comes from the Stage enum name plus a suffix. For example, Canyon with "Mid" gives
	/// "Skybox/skyboxCanyonMid".
	/// </summary>
	private Texture LoadSkyboxTexture(string fileName) {
		return Resources.Load<Texture>("Skybox/skybox" + Stage + fileName);
	}

	private void HandleOnRangerChanged(OwnRanger r) {
		ParticleManager.Instance.SetDashFXTransform(r.transform, Vector3.zero);
	}

	/// <summary>
	/// The component disables itself, which stops Update, while timeScale is 0, and resumes once
	/// time runs. The tutorial starts the wave and the ranger immediately. Other modes hold the
	/// ranger for one second and then start the wave one second after that.
	/// </summary>
	IEnumerator Start() {
		SoundManager.LoadVAClips(UIManager.GetRangerName(Character.Type));
        
		enabled = false;
		while (Time.timeScale == 0) {
			yield return null;
		}
		enabled = true;

		personalManager = PersonalManager.Instance;
		InitWindow();

		HandleOnRangerChanged(Character);

		StartCoroutine(CPlayBGM());

		if (Tutorial) {
			StartCoroutine(CStartWave(0f));
			Character.OnStart();
		}
		else {
			yield return StartCoroutine(HoldRangerChat());
			StartCoroutine(CStartWave(1f));
		}
		
		if (ambienceSFX != null) {
			SoundManager.PlayAmbienceSFX(ambienceSFX, 1f);
		}

		// Waits one frame before auto-aim is applied and the weapon is swapped.
		yield return null;

		Character.AutoAim = GameSettings.AutoAim;
		// When only the gun is allowed, the ranger is switched to it at the start and the combat
		// UI is marked for refresh.
		if (!AllowPunch && AllowGun) {
			Character.SwapWeapon();
			PlayGUI.OnCombatUIDirty();
		}

		if (Versus) {
			WeaponCollectible.OnWeaponBroken += OnWeaponBroken;
		}
	}

	IEnumerator CStartWave(float delay) {
		if (delay > 0f) {
			yield return new WaitForSeconds(delay);
		}
		gameplay.StartWave();
	}

	// Player
	internal float GetActiveRangerSqDistance(Vector3 pos) {
		return gameplay.GetActiveRangerSqDistance(pos);
	}
	internal TargetInfo GetActiveRangerInfo(Vector3 pos) {
		return gameplay.GetActiveRangerInfo(pos);
	}
	internal TargetInfo GetActiveBotInfo(Vector3 pos) {
		return gameplay.GetActiveBotInfo(pos);
	}
	internal OwnRanger GetClosestOpponentPlayer(OwnRanger caller, Vector3 pos) {
		return gameplay.GetClosestOpponentPlayer(caller, pos);
	}
	internal OwnRanger GetClosestPlayer(Vector3 pos) {
		return gameplay.GetClosestPlayer(pos);
	}
	internal TargetInfo GetClosestRanger(Vector3 pos, float sqRadius) {
		return gameplay.GetClosestRanger(pos, sqRadius);
	}

	// Enemy
	internal int SpawnEnemy(EnemyType t, Vector3 pos, bool vortex = true) {
		return SpawnEnemy(t, pos, vortex, false);
	}
	/// <summary>
	/// Refuses a spawn closer than sqrt(2), about 1.41 units, to the character and returns -1 in
	/// place of a spawn id. Forced jump spawns skip the check.
	/// </summary>
	internal int SpawnEnemy(EnemyType t, Vector3 pos, bool vortex, bool forceJumpSpawn) {
		if (!forceJumpSpawn) {
			if ((Character.Position - pos).sqrMagnitude < 2f) {
				return -1;
			}
		}
		return gameplay.SpawnEnemy(t, pos, vortex, forceJumpSpawn);
	}
	internal Enemy SpawnSlaves(EnemyType t, Vector3 pos, bool spawnVortex = false, bool forceJumpSpawn = false) {
		return gameplay.SpawnSlaves(t, pos, spawnVortex, forceJumpSpawn);
	}
	internal TargetInfo GetClosestEnemy(GameEntity entity, float sqRadius) {
		return gameplay.GetClosestEnemy(entity, sqRadius);
	}
	internal TargetInfo GetClosestEnemyForward(GameEntity entity, float sqRadius) {
		return gameplay.GetClosestEnemyForward(entity, sqRadius);
	}
	internal TargetInfo GetClosestProp(Vector3 pos, float sqRadius) {
		return gameplay.GetClosestProp(pos, sqRadius);
	}
	internal TargetInfo GetClosestPropForward(Vector3 pos, float sqRadius, Vector3 forward) {
		return gameplay.GetClosestPropForward(pos, sqRadius, forward);
	}
	internal bool IsEnemySeen(int spawnID) {
		return gameplay.IsEnemySeen(spawnID);
	}

	/// <summary>
	/// While playing, back toggles pause, except while the ranger mode start is running. Closing
	/// the pause window also resumes, through its closed listener. After game over only a visible
	/// lose window reacts, and if it does not consume the press the game resumes and returns to the
	/// menu. Always returns true.
	/// </summary>
	internal override bool OnBackPressed() {
		if (enabled && !animateEnd) {
			if (playing) {
				if (!Character.IsStartingRangerMode) {
					if (paused) {
						if (popup == pauseWindow) {
							pauseWindow.Close();
						}
						else {
							Resume();
						}
					}
					else {
						Pause(true);
					}
				}
			}
			else {
                if ((loseWindow != null) && (loseWindow.IsVisible == true))
                {
                    if(loseWindow.OnBackPressed() == false)
                    {
                        Resume();
                        BackToMenu();
                    }
                }
			}
		}
		
		return true;
	}

	/// <summary>
	/// After game over, DisableCharacter has disabled the ranger component, so its DoLateUpdate is
	/// driven from here instead.
	/// </summary>
	void Update() {
		if (!playing) {
			Character.DoLateUpdate();
		}
	}

	/// <summary>
	/// Setting timeScale to 0 also stalls every WaitForSeconds coroutine. ShowLose calls this
	/// without the window because it shows its own.
	/// </summary>
	internal void Pause(bool showWindow = false) {
		paused = true;
		Time.timeScale = 0f;
		if (showWindow) {
			SoundManager.PauseSFXLoop();
			popup = pauseWindow;
			UIManager.ShowWindow(popup);
		}
	}

	/// <summary>
	/// Closes a UI window only when the popup is the pause window. Time always resumes.
	/// </summary>
	internal void Resume() {
		if (popup == pauseWindow) {
			SoundManager.ResumeSFXLoop();
			UIManager.CloseWindow();
			popup = null;
		}
		Time.timeScale = 1f;
		paused = false;
	}

	/// <summary>
	/// Resume is registered as the window's closed listener, so both the resume button and any
	/// other way of closing the window unpause the game.
	/// </summary>
	void InitWindow() {
		GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/uGUI/Window/PauseWindow"));
		pauseWindow = go.GetComponent<ORWindow>();
		UIManager.RegisterWindow(pauseWindow);
		Transform t = go.transform;
		t.Find("Content/ResumeButton").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate {
			pauseWindow.Close();
		});
		t.Find("Content/BackButton").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(BackToMenu);
		pauseWindow.AddWindowClosedListener(Resume);
	}

	/// <summary>
	/// Energy is added back only after a win in a regular or boss level. Game results are recorded
	/// after any finished game outside the tutorial and versus. An interstitial is requested when
	/// the player is not ad-free and no ad is loading or loaded.
	/// </summary>
	internal void BackToMenu() {
		backToMenu = true;
		if (!playing && win && !TrainingGround && !Tutorial && !BattleLab) {
            personalManager.AddEnergy(1);
			EnergyManager.IncrementEnergy(1);
		}
		
		if (!playing && !Tutorial && !Versus) {
			personalManager.AddGameResult(gameplay.KillCount, gameplay.CrystalCollected, gameplay.CoinsCollected);
		}

        Character.CleanUp();
		SoundManager.StopSFXLoop();
        
        if (!personalManager.AdFree && !AdManager.LoadingAd && !AdManager.IsLoaded())
        {
            AdManager.RequestInterstitial();
        }

		if (Tutorial) {
			if (!GameSettings.TutorialFinished) {
				GameSettings.TutorialFinished = true;
			}
		}
		else if (TrainingGround || Versus) {
			NMainMenu.BackToLevel = false;
		}
		else {
			NMainMenu.BackToLevel = true;
		}

		if (Versus) {
			LoadingGate.Load("MainMenu");
		}
		else {
			LoadingGate.Load("MainMenu");
		}
	}

	/// <summary>
	/// Fades the camera light to black over about one second. Elapsed time serves directly as the
	/// lerp factor, and Color.Lerp clamps it at 1.
	/// </summary>
	IEnumerator DimAmbient() {
		float elapsedTime = 0f;
		Color startColor = cameraLight.color;
		Color endColor = Color.black;
		while (elapsedTime < 1f) {
			yield return null;
			elapsedTime += Time.deltaTime;
			cameraLight.color = Color.Lerp(startColor, endColor, elapsedTime);
		}
	}


	void InitVictoryWindow(int damageReceived, int damageScore, int crystalCollected, int crystalScore, float crystalBonusRate, int bonusCrystals, int bonusCrystalsScore, int time, int timeScore, int[] starReqs) {
		GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/uGUI/Window/VictoryWindow"));
		winWindow = go.GetComponent<VictoryWindow>();
		UIManager.RegisterWindow(winWindow);

		winWindow.SetOnContinueHandler(BackToMenu);
		winWindow.SetScore(damageReceived, damageScore, crystalCollected, crystalScore, crystalBonusRate, bonusCrystals, bonusCrystalsScore,
			time, timeScore, starReqs);
	}
	
	void ShowWin() {
		UIManager.SetCameraSpaceWindow(Camera.main, 1f);
		FadeManager.SetCameraSpaceWindow(Camera.main, 1f);
		popup = winWindow;
		UIManager.ShowWindow(popup);
	}

	/// <summary>
	/// Spawns 2 to 4 fireworks (Random.Range with integers excludes the maximum) spread across 0.4
	/// seconds. For example, n = 4 spaces them 0.1 seconds apart. After that it moves one firework
	/// per second in turn, forever, until the coroutines are stopped or the object is destroyed.
	/// </summary>
	IEnumerator CPlayFireworks() {
		Vector3 rangerPos = Character.Position;
		ParticleManager pm = ParticleManager.Instance;
		int n = Random.Range(2, 5);
		Transform[] fireworkTransforms = new Transform[n];
		float delay = 0.4f / n;
		int i = 0;

		// spawn firework
		do {
			Vector3 pos = rangerPos;
			pos.x += Random.Range(-7f, 8f);
			pos.y += Random.Range(4f, 8f);
			pos.z += Random.Range(1f, 5f);
			fireworkTransforms[i++] = pm.PlayFireworkFX(pos).transform;
			yield return new WaitForSeconds(delay);
		} while (i < n);

		// switch position
		i = 0;
		while (true) {
			Vector3 pos = rangerPos;
			pos.x += Random.Range(-7f, 8f);
			pos.y += Random.Range(4f, 8f);
			pos.z += Random.Range(1f, 5f);
			fireworkTransforms[i++].position = pos;
			if (i == n) {
				i = 0;
			}
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Freezes the enemies, idles the ranger, kills any enemies still alive, frames the ranger,
	/// then plays the effects and victory animation before scoring and showing the window.
	/// </summary>
	IEnumerator ShowVictory() {
		Enemy[] activeEnemies = GetActiveEnemies();
		DisableEnemy(activeEnemies);
		Character.GetFSM().ChangeState(Character.IdleState);
		
		yield return new WaitForSeconds(1f);
		
		// Item drops are switched off so the forced deaths drop nothing. Awake switches them back
		// on for the next session.
		if (activeEnemies.Length > 0) {
			Enemy.ItemDrop = false;
			foreach (Enemy a in activeEnemies) {
				// kill all, even that not destroyed
				if (a.Health > 0) {
					a.DoDie();
				}
			}
		}
		animateEnd = true;
		
		gCamera.Set(new Vector3(0, 4, -9), Quaternion.identity);
		OwnRanger r = gameplay.ActiveRanger;
		r.StopAllCoroutines();
		r.LookTo(Vector3.back, 0.3f);
		
		yield return new WaitForSeconds(0.2f);
		
		StartCoroutine(DimAmbient());
		yield return new WaitForSeconds(0.4f);
		
		Vector3 rangerPos = r.Position;
		
		// ranger victory
		r.OnWin();
		
		SoundManager.PlayVA("win");
		
		StartCoroutine(CPlayFireworks());
		
		Vector3 fxPos = rangerPos;
		fxPos.z += 4f;
		ParticleManager.Instance.PlayVictoryFX(fxPos);
		
		GameObject spotlight = (GameObject)Instantiate(Resources.Load("Prefabs/VictorySpotlight"));
		Light spot = spotlight.light;
		Vector3 spotPos = spotlight.transform.position;
		spotPos.x = rangerPos.x;
		spotPos.y = rangerPos.y + VICTORY_LIGHT_OFFSET_Y;
		spotPos.z = rangerPos.z + VICTORY_LIGHT_OFFSET_Z;
		spotlight.transform.position = spotPos;
		spotlight.SetActive(true);
		
		SoundManager.PlaySFX("Explosion", 1f);

		if (Character.IsUsingCustomWeapon) {
			Character.ChangeExpression(OwnRanger.Expression.Happy, true);
		}
		else {
			Character.ChangeExpression(OwnRanger.Expression.Smile, true);
		}
		
		string victoryName = r.PlayVictory();
		
		// The spotlight ramps from 0 to 5 over the first half of the victory animation. The second
		// half runs with timeScale 0.2, and because deltaTime is scaled it lasts five times
		// longer: with a 2-second clip, that half takes about 5 real seconds.
		float dur = r.RangerAnimation[victoryName].length;
		float hdur = dur * 0.5f;
		float elapsedTime = 0f;
		
		float mod = 1f / hdur;
		while (elapsedTime < hdur) {
			yield return null;
			elapsedTime += Time.deltaTime;
			spot.intensity = Mathf.Lerp(0f, 5f, elapsedTime * mod);
		}
		
		Time.timeScale = 0.2f;
		while (elapsedTime < dur) {
			yield return null;
			elapsedTime += Time.deltaTime;
		}
		Time.timeScale = 1f;
		
		yield return new WaitForSeconds(1f);
		
		// In the training ground the total is the kill count plus the crystal score plus the play
		// time. The total only updates the training high score, and no stage record is saved.
		if (!Tutorial) {
			if (TrainingGround) {
				int boredomKilled = gameplay.KillCount;
				
				int crystalCollected = gameplay.CrystalCollected;
				int crystalScore = GetCrystalScore(crystalCollected);
				float crystalBonusRate = Character.CrystalBonus;
				// Bonus crystals are truncated. For example, 45 crystals with a bonus of 0.2 gives
				// 45 + 9 = 54 crystals, which scores 5.
				int totalCrystal = crystalCollected + (int)(crystalBonusRate * crystalCollected);
				int totalCrystalScore = GetCrystalScore(totalCrystal);
				
				int time = gameplay.PlayTime;
				
				int[] starReqs = new int[] { 250, 500, 1000 };
				
				int totalScore = boredomKilled + totalCrystalScore + time;
				if (personalManager.HighScoreTrainingGround < totalScore) {
					personalManager.HighScoreTrainingGround = totalScore;
				}
				
				int stars = 0;
				for (int i = starReqs.Length - 1; i >= 0; --i) {
					if (totalScore >= starReqs[i]) {
						stars = i + 1;
						break;
					}
				}
				
				InitVictoryWindow(boredomKilled, boredomKilled, crystalCollected, crystalScore, crystalBonusRate, totalCrystal, totalCrystalScore,
					time, time, starReqs);
			}
			else {
				ScoreRequirement req;
				if (BattleLab) {
					// With limits of 10000, any damage or time below them scores 100. The zero
					// thresholds mean every total reaches three stars.
					req = new ScoreRequirement(10000, 10000, new int[]{0, 0, 0});
				}
				else {
					req = GetRequirement();
				}
				
				int damageReceived = Character.DamageReceived;
				int damageScore = GetDamageScore(damageReceived, req.MaxDamage);
				
				int crystalCollected = gameplay.CrystalCollected;
				int crystalScore = GetCrystalScore(crystalCollected);
				float crystalBonusRate = Character.CrystalBonus;
				int totalCrystal = crystalCollected + (int)(crystalBonusRate * crystalCollected);
				int totalCrystalScore = GetCrystalScore(totalCrystal);
				
				int time = gameplay.PlayTime;
				int timeScore = GetTimeScore(time, req.MaxTime);

				int[] starReqs = req.StarRequirements;
				
				int totalScore = damageScore + totalCrystalScore + timeScore;
				int stars = 0;
				// Checks the thresholds from the highest down. For example, with {50, 100, 150} a
				// total of 120 fails 150, passes 100 and gives 2 stars. A total below 50 gives 0
				// stars.
				for (int i = starReqs.Length - 1; i >= 0; --i) {
					if (totalScore >= starReqs[i]) {
						stars = i + 1;
						break;
					}
				}
				
				// Save!
				if (Mode == GameMode.Boss) {
					// The flag passed is true for the normal boss (-1) and false for the hard boss
					// (-2).
					personalManager.FinishBoss(Stage, StageLevel == -1, stars, totalScore);
				}
				else {
					personalManager.FinishLevel(Stage, StageLevel, stars, totalScore);
				}
				
				InitVictoryWindow(damageReceived, damageScore, crystalCollected, crystalScore, crystalBonusRate, totalCrystal, totalCrystalScore,
					time, timeScore, starReqs);
			}

		}
		
		animateEnd = false;
		
		// The tutorial goes straight to the menu without a victory window.
		if (Tutorial) {
			LoadingGate.Load("MainMenu");
		}
		else {
			ShowWin();
		}
	}

	/// <summary>
	/// Both the OK button and closing the window clear retry and lead to OnLoseWindow, which
	/// returns to the menu.
	/// </summary>
	void InitBluetoothLoseWindow() {
		GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/uGUI/Window/BluetoothLoseWindow"));
		bluetoothLoseWindow = go.GetComponent<ORWindow>();
		UIManager.RegisterWindow(bluetoothLoseWindow);

		bluetoothLoseWindow.AddWindowClosedListener(delegate {
			retry = false;
			OnLoseWindow();
		});
		bluetoothLoseWindow.transform.Find("Content/OKButton").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate {
			retry = false;
			OnLoseWindow();
		});
	}

	void InitLoseWindow() {
		GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/uGUI/Window/LoseWindow"));
		loseWindow = go.GetComponent<LoseWindow>();
		UIManager.RegisterWindow(loseWindow);

		// A successful payment sets retry before closing the window. The closed listener then
		// calls OnLoseWindow, which sees retry and calls SaveMe. A failed payment leaves the
		// window open.
		loseWindow.AddOnRetryListener(delegate {
			bool canPay = retryUsingCoin ? personalManager.UseCoins(retryCost) : personalManager.UseCrystals(retryCost);
			if (canPay) {
				retry = true;
				loseWindow.Close();
			} else {
                UIManager.ShowMessage("You don't have enough coins.", null);
			}
		});
		// The back and close actions clear retry first, so OnLoseWindow takes the menu branch.
		UnityEngine.Events.UnityAction onBack = delegate {
			retry = false;
			OnLoseWindow();
		};
		loseWindow.AddOnBackListener(onBack);
		loseWindow.AddOnCloseListener(onBack);
		loseWindow.AddWindowClosedListener(OnLoseWindow);
	}

	void OnLoseWindow() {
		if (retry) {
			UIManager.CloseWindow();
			SaveMe();
		} else {
			BackToMenu();
		}
	}

	/// <summary>
	/// The lose windows are built the first time they are needed and reused if the player loses
	/// again after a retry. The game is paused without the pause window before the chosen popup is
	/// shown.
	/// </summary>
	IEnumerator ShowLose() {
        animateEnd = true;
		if (!BattleLab) {
			if (loseWindow == null) {
                InitLoseWindow();
			}
			
			yield return new WaitForSeconds(1f);
			
			Pause();
			
			string loseFormat = "Uh Oh!\nYou're running out of {0}!\n\nDo you want to {1}";
			retryCost = 5;
			retryUsingCoin = true;
			string loseStr;
			// Health above zero means the ranger lost on time and not on HP, which picks the
			// wording of the offer.
			if (Character.Health > 0) {
				loseStr = string.Format(loseFormat, "Time", "get extra 30 Seconds");
			}
			else {
				loseStr = string.Format(loseFormat, "HP", "continue and get FULL HP");
			}
			// With a cost of 5 paid in coins this appends "only for 5 Coins?". A cost of 1 would
			// drop the plural "s".
			loseStr += "\nonly for " + retryCost + " " + (retryUsingCoin ? "Coin" : "Crystal") + (retryCost > 1 ? "s" : string.Empty) + "?";
			loseWindow.LoseText = loseStr;
			popup = loseWindow;
		} else {
			if (bluetoothLoseWindow == null) {
				InitBluetoothLoseWindow();
			}
            yield return new WaitForSeconds(1f);
            Pause();
            popup = bluetoothLoseWindow;
		}
		UIManager.ShowWindow(popup);

		animateEnd = false;
	}
	#region Animation
	/// <summary>
	/// Living enemies are stopped, forced into the busy state, disabled and made invincible. Dead
	/// enemies are left alone.
	/// </summary>
	private void DisableEnemy(Enemy[] activeEnemies) {
		foreach (Enemy e in activeEnemies) {
			if (e.Health > 0) {
				e.StopAllCoroutines();
				e.GetFSM().ChangeState(EnemyBusyState.Instance);
				e.enabled = false;
				e.Invincible = true;
			}
		}
	}

	/// <summary>
	/// Idle is played unless the game was lost with zero health, which leaves the current animation
	/// in place. The controller is stopped and the component disabled, and EnableCharacter undoes
	/// each step.
	/// </summary>
	private void DisableCharacter() {
		OwnRanger r = Character;
		if (win || r.Health > 0) {
			r.PlayIdle();
		}
		r.Controller.Stop();
		r.enabled = false;
		r.Invincible = true;
	}

	private void EnableCharacter() {
		OwnRanger r = Character;
		r.Invincible = false;
		r.enabled = true;
		r.Controller.Resume();
	}

	/// <summary>
	/// Time is restored in case the game was paused or slowed. StopAllCoroutines cancels this
	/// component's running routines, such as the BGM and wave-start routines, before the win
	/// sequence begins.
	/// </summary>
	internal void OnWin() {
		Time.timeScale = 1f;
		playing = false;
		StopAllCoroutines();
		StartCoroutine(Win());
	}
	#endregion

	/// <summary>
	/// Maps StageLevel onto the two tables: 0 and above gives the stage's level entry, -1 gives
	/// boss entry 0 and -2 gives boss entry 1.
	/// </summary>
	private ScoreRequirement GetRequirement() {
		int i = (int)Stage;
		int level = StageLevel;
		if (level >= 0) {
			return scoreRequirements[i][level];
		}
		else if (level == -1) {
			return bossScoreRequirements[i][0];
		}
		else {
			return bossScoreRequirements[i][1];
		}
	}

	/// <summary>
	/// Integer division, so 54 crystals score 5 and fewer than 10 crystals score 0.
	/// </summary>
	private int GetCrystalScore(int totalCrystal) {
		return totalCrystal / 10;
	}

	/// <summary>
	/// Damage below the limit scores 100. Above it the score falls linearly and reaches 0 at twice
	/// the limit. For example, a limit of 500 and 750 damage gives 100 - 250 * 100 / 500 = 50.
	/// </summary>
	private int GetDamageScore(int totalDamage, int maxDamage) {
		if (totalDamage < maxDamage) {
			return 100;
		}
		else {
			int score = 100 - (totalDamage - maxDamage) * 100 / maxDamage;
			return score < 0 ? 0 : score;
		}
	}

	/// <summary>
	/// Uses the same shape as the damage score. For example, a limit of 60 and 75 seconds gives 100
	/// - 15 * 100 / 60 = 75.
	/// </summary>
	private int GetTimeScore(int totalTime, int maxTime) {
		if (totalTime < maxTime) {
			return 100;
		}
		else {
			int score = 100 - (totalTime - maxTime) * 100 / maxTime;
			return score < 0 ? 0 : score;
		}
	}

	/// <summary>
	/// For three scaled seconds, collectibles are pulled in while the ranger is invincible. Outside
	/// the training ground it then waits for the ranger to finish any busy action and resets the
	/// camera before GameOver.
	/// </summary>
	IEnumerator Win() {
		animateEnd = true;
		Character.Invincible = true;
		Collectible.AlwaysPulled = true;
		if (!Tutorial && !TrainingGround) {
			PlayGUI.ShowObjectiveCompleted();
		}
		
		float t = 0f;
		while (t < 3f) {
			yield return null;
			t += Time.deltaTime;
		}
		
		if (Character.Busy && !TrainingGround) {
			while (Character.Busy) {
				Debug.Log("busy");
				yield return null;
			}
			gCamera.Reset();
		}
		
		Character.RevertExpression();
		
		GameOver(true);
		if (Tutorial) {
			if (!GameSettings.TutorialFinished) {
				GameSettings.TutorialFinished = true;
			}
		}
		else if (Versus) {
			versusGameplay.OnDisabled();
		}
		
		SoundManager.PlayBGM("Victory", false);
		StartCoroutine(ContinueVictoryBGM());

		StartCoroutine(ShowVictory());
	}

	/// <summary>
	/// After the non-looping victory clip ends, switches to the menu loop, but only when the stage
	/// had a main BGM, which is not the case in the tutorial.
	/// </summary>
	IEnumerator ContinueVictoryBGM() {
		while (SoundManager.PlayingBGM) {
			yield return null;
		}
		if (bgm != null) {
			SoundManager.PlayBGM("MainMenuLoop", true);
		}
	}

	internal void OnLose() {
		StopAllCoroutines();
		GameOver(false);
		// Setting the current type to None lets any later PlayBGMPriority request outrank it once
		// a retry resumes play.
		currBGMType = BGMType.None;
		SoundManager.PlayBGM("Lose", false);
		StartCoroutine(ShowLose());
	}

	/// <summary>
	/// Saves the ranger's auto-aim choice back to the settings, then stops play, the character,
	/// looping sounds, the track manager and the gameplay GUI. SaveMe reverses each of these steps.
	/// </summary>
	void GameOver(bool isWin) {
		GameSettings.AutoAim = Character.AutoAim;

		win = isWin;
		playing = false;
		DisableCharacter();
		SoundManager.StopSFXLoop();
		
		TrackManager.Instance.gameObject.SetActive(false);
		
		PlayGUI.Show(false);
	}

	internal void NotifyEnemyDead(int spawnId) {
		gameplay.NotifyEnemyDead(spawnId);
	}
	internal void NotifyEnemyDead(Enemy e) {
		gameplay.NotifyEnemyDead(e);
	}
	internal void NotifyPropDestroyed(int propId) {
		gameplay.NotifyPropDestroyed(propId);
	}
	internal void NotifyRangerMode(OwnRanger r) {
		gameplay.NotifyRangerMode(r);
	}
	internal void NotifyRangerDead(OwnRanger r) {
		gameplay.NotifyRangerDead(r);
	}
	internal void NotifyBotDead(RangerBot b) {
		gameplay.NotifyBotDead(b);
	}
	/// <summary>
	/// Only the active character's pickups are counted. Gameplay is notified for every ranger.
	/// </summary>
	internal void NotifyGetItem(OwnRanger ranger, Collectible item) {
		if (ranger == Character) {
			switch (item.Type) {
			case ItemType.Spiky:
			case ItemType.SpikyGirl:
			case ItemType.SpikyMonkey:
			case ItemType.Crystal:
				break;
			default:
				itemsCollected++;
				break;
			}
		}
		gameplay.NotifyGetItem(ranger, item);
	}

	internal void RecycleItem(Collectible item) {
		ItemManager.Instance.RecycleItem(item);
		gameplay.NotifyRecycleItem(item);
	}

	/// <summary>
	/// Waits one frame, then plays the intro as BGM1 for as long as it is still the current clip.
	/// The loop is then requested as BGM2. If something of higher priority, such as the boss music,
	/// took over meanwhile, BGM2 is only recorded as the previous type for ResetBGM.
	/// </summary>
	IEnumerator CPlayBGM() {
		yield return null;
		bool anyIntro = introBgm != null;
		if (anyIntro) {
			PlayBGMPriority(BGMType.BGM1);
			while (SoundManager.PlayingBGM && SoundManager.BGMClip == introBgm) {
				yield return null;
			}
		}
		if (bgm != null && playing && !backToMenu) {
			PlayBGMPriority(BGMType.BGM2);
		}
	}

	/// <summary>
	/// If another clip replaced the boss start clip before it finished, the loop is not started.
	/// </summary>
	IEnumerator CPlayBossBGM() {
		if (bossBGMPlayed) {
			if (playing) {
				SoundManager.PlayBGM("BossBattleLoop", true);
			}
		}
		else {
			bossBGMPlayed = true;
			
			SoundManager.PlayBGM("BossBattleStart", false);
			AudioClip bossClip = SoundManager.BGMClip;

			while (SoundManager.PlayingBGM && SoundManager.BGMClip == bossClip) {
				yield return null;
			}

			if (SoundManager.BGMClip == bossClip && playing && !backToMenu) {
				SoundManager.PlayBGM("BossBattleLoop", true);
			}
		}
	}

	internal Enemy[] GetActiveEnemies() {
		return gameplay.GetActiveEnemies();
	}
	internal Destructible[] GetActiveProps() {
		return gameplay.GetActiveProps();
	}


	#region BGM
	/// <summary>
	/// The integer values are priorities, and a higher value replaces a lower one in
	/// PlayBGMPriority.
	/// </summary>
	internal enum BGMType : int {
		None = 0,
		BGM1 = 1,
		BGM2 = 2,
		BossBattle = 3,
		Henshin = 4,
	}

	/// <summary>
	/// Example: while BGM2 plays, a Henshin request stores BGM2 as previous and plays Henshin. A
	/// BGM2 request during Henshin only updates the previous type. All requests are ignored after
	/// game over.
	/// </summary>
	internal void PlayBGMPriority(BGMType bgmType) {
		if (!Playing) {
			return;
		}
		if ((int)bgmType > (int)currBGMType) {
			prevBGMType = currBGMType;
			currBGMType = bgmType;
			PlayBGM(currBGMType);
		}
		else {
			prevBGMType = bgmType;
		}
	}

	/// <summary>
	/// Returns to the remembered track. BGM1 is promoted to BGM2 so the intro is not replayed.
	/// </summary>
	internal void ResetBGM() {
		if (prevBGMType == BGMType.BGM1) {
			prevBGMType = BGMType.BGM2;
		}
		currBGMType = prevBGMType;
		PlayBGM(currBGMType);
	}

	void PlayBGM(BGMType bgmType) {
		switch (bgmType) {
		case BGMType.BGM1:
			SoundManager.PlayBGM(introBgm, false);
			break;
		case BGMType.BGM2:
			SoundManager.PlayBGM(bgm, true);
			break;
		case BGMType.BossBattle:
			StartCoroutine(CPlayBossBGM());
			break;
		case BGMType.Henshin:
			// The clip name is built from the ranger type name followed by "Henshin".
			SoundManager.PlayBGM(Character.Type.ToString() + "Henshin", true);
			break;
		}
	}
	#endregion

	/// <summary>
	/// Clears the static state the next session reads (instance, rangers and mode flags) and the
	/// versus opponent points, then releases gameplay and saves the player data.
	/// </summary>
	private void OnDestroy() {
		instance = null;
		rangerTypes = null;
		if (Tutorial) {
			Tutorial = false;
		}
		if (Versus) {
			OpponentCharaPoint = 0;
			OpponentRangerPoint = 0;
			WeaponCollectible.OnWeaponBroken -= OnWeaponBroken;
			Versus = false;
			BattleLab = false;
			isPlayer1 = false;
			isServer = false;
		}
		if (TrainingGround) {
			TrainingGround = false;
		}
		gameplay.OnDestroy();
		gameplay = null;
		PersonalManager.Instance.Save();
	}

	internal bool IsAllBotsSpawned() {
		return gameplay.IsAllBotsSpawned();
	}
	internal RangerBot ActiveBot {
		get {
			return gameplay.ActiveBot;
		}
	}
	/// <summary>
	/// Always false in the training ground and the tutorial.
	/// </summary>
	internal bool LastEnemy {
		get {
			return !TrainingGround && !Tutorial && gameplay.LastEnemy;
		}
	}

	internal List<BoredCandle> GetCandles() {
		return gameplay.GetCandles();
	}

	/// <summary>
	/// Runs the routine on the camera component, so StopAllCoroutines in OnWin and OnLose, which
	/// affects only this component, does not cancel it.
	/// </summary>
	internal UnityEngine.Coroutine StartGameCoroutine(System.Collections.IEnumerator routine) {
		return gCamera.StartCoroutine(routine);
	}

	internal GameEntity[] GetMeleeableEnemies(OwnRanger caller) {
		return gameplay.GetMeleeableEnemies(caller);
	}

	/// <summary>
	/// Turns the ranger to face back and keeps it disabled for one second before its start sequence
	/// and control resume.
	/// </summary>
	IEnumerator HoldRangerChat() {
		OwnRanger r = Character;
		r.Forward = Vector3.back;
		r.enabled = false;
		
		yield return new WaitForSeconds(1f);
		
		r.OnStart();
		r.enabled = true;
	}

	IEnumerator ShowStory() {
		yield break;
	}

	/// <summary>
	/// When the app is sent to the background during live play outside the tutorial, the pause
	/// window is shown.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if (!Tutorial && enabled && pauseStatus && playing && !paused) {
			Pause(true);
		}
	}

	/// <summary>
	/// The listener is attached to the current gameplay object, so it must be added after Awake and
	/// removed before OnDestroy nulls gameplay.
	/// </summary>
	internal void AddWaveStartedListener(UnityEngine.Events.UnityAction<int> listener) {
		gameplay.WaveStarted += listener;
	}

	internal void RemoveWaveStartedListener(UnityEngine.Events.UnityAction<int> listener) {
		gameplay.WaveStarted -= listener;
	}


	internal void AddWaveSpawnedListener(UnityEngine.Events.UnityAction listener) {
		gameplay.WaveSpawned += listener;
	}

	internal void RemoveWaveSpawnedListener(UnityEngine.Events.UnityAction listener) {
		gameplay.WaveSpawned -= listener;
	}

	/// <summary>
	/// Reverses GameOver after a paid retry: play, GUI, track and character are restored and
	/// gameplay is told to resume. Ranger mode gets its Henshin music back. If gameplay already
	/// counts as won, the win sequence starts at once.
	/// </summary>
	void SaveMe() {
		retry = false;
		win = false;
		playing = true;
		SoundManager.StopSFXLoop();
		PlayGUI.Show(true);
		TrackManager.Instance.gameObject.SetActive(true);
		EnableCharacter();
        gameplay.ResumeLose();
        ResetBGM();
		Resume();

		if (Character.RangerMode) {
			PlayBGMPriority(BGMType.Henshin);
		}
		else {
			ResetBGM();
		}
		if (gameplay.Win) {
			OnWin();
		}
	}
}
