using System;

/// <summary>
/// A level scene as the game loads it for GameManager, from the statics the menu sets: the tagged scene objects,
/// the HUD and the prefabs the level instantiates, and the persistent objects of the menus. Shared by the tests
/// that play inside a level.
/// </summary>
public abstract class LevelScene : EngineTest
{
    protected static PersonalManager pm => PersonalManager.Instance;
    protected int kills;
    /// <summary>The scene the game loaded last, by name.</summary>
    protected string loaded;

    /// <summary>A restart of the app builds the game's static inventory again from the saved profile.</summary>
    protected LevelScene() { Serialized(typeof(Inventory), "instance", null); }

    /// <summary>Hits each enemy out of its spawn with a killing blow, up to max kills; true to go on.</summary>
    protected bool Kill(GameManager gm, int max)
    {
        foreach (Enemy e in gm.GetActiveEnemies())
            if (kills < max && !e.Invincible && e.GetComponent<Damageable>().ApplyDamage(gm.Character, 100000, AttackType.Normal) >= 0) kills++;
        return true;
    }

    /// <summary>The named button under the HUD's Control.</summary>
    protected static Button Control(GameManager gm, string path) { return gm.PlayGUI.transform.Find("Control/" + path).GetComponent<Button>(); }

    /// <summary>The level scene as the game loads it, with the persistent objects of the menus: the ranger given is sent,
    /// and the enemies spawn at enemies, by default far from it (they never reach it, nor does it pull in their drops
    /// before the end).</summary>
    protected GameManager Level(RangerType ranger = RangerType.Towa, Vector3? enemies = null)
    {
        GameManager.SetRangers(new[] { ranger });
        EngineLoop.sceneLoading = (index, name) => loaded = name;
        new GameObject("SoundManager").AddComponent<SoundManager>();
        LevelAssets();
        GameManager gm = LevelObjects(enemies ?? new Vector3(1000, 0, 0));

        // The menus' persistent objects, which find the level's menu as it loads: UIManager with its event system
        // and the loading gate (its halves hidden until a load closes it).
        GameObject ui = Add(new GameObject("UIManager"), "EventSystem", "LoadingGate", typeof(Image), "LoadingGate/MonitorPanel/TitleText", typeof(Text),
            "LoadingGate/MonitorPanel/ContentText", typeof(Text), "LoadingGate/MonitorPanel/TaptoContinue", "LoadingGate/MonitorPanel", typeof(VerticalAnimator),
            "LoadingGate/GateLeft", typeof(HorizontalAnimator), "LoadingGate/GateRight", typeof(HorizontalAnimator), ".", typeof(UIHelper), typeof(UIManager));
        ui.transform.Find("LoadingGate/GateLeft").gameObject.SetActive(false);
        ui.transform.Find("LoadingGate/GateRight").gameObject.SetActive(false);
        ui.transform.Find("LoadingGate").gameObject.AddComponent<LoadingGate>();
        return gm;
    }

    /// <summary>The level scene's tagged objects, the enemies' spawn points at enemies and the rangers' (0, 0, 10) apart,
    /// then its GameManager.</summary>
    protected static GameManager LevelObjects(Vector3 enemies, int rangers = 1)
    {
        Scene("Main Camera", "Spotlight", ".", typeof(Camera), typeof(CameraControl)).tag = "MainCamera";
        Scene("Light", ".", typeof(Light)).tag = "Directional";
        Scene("Rangers").tag = "Controller";
        Scene("Enemies").tag = "EnemyManager";
        var spawn = new GameObject("RangerSpawn") { tag = "RangerSpawn" };
        for (int i = 0; i < rangers; i++) At<Transform>(spawn, "P" + i).position = new Vector3(0, 0, 10 * i);
        spawn = Scene("EnemySpawn", "A", "B", "C");
        spawn.tag = "Respawn";
        foreach (Transform point in spawn.transform) point.position = enemies;
        return Scene("ORMenu", ".", typeof(GameManager)).GetComponent<GameManager>();
    }

    /// <summary>The HUD and the prefabs a level instantiates, bare with the components the code asks for.</summary>
    protected static void LevelAssets()
    {
        GameObject gui = Add(Prefab("Prefabs/uGUI/GameplayGUI"), ".", typeof(GameplayGUI), "Control", typeof(Canvas), "HUD", typeof(Canvas),
            "TrackGUI", typeof(Canvas), "DamageGUI", typeof(DamageGUI), "HUD/MissionPanel/Text", typeof(Text), "HUD/MissionPanel",
            typeof(MissionPanel), typeof(HorizontalAnimator), "HUD/NotificationPanel", typeof(NotificationManager),
            "Control/GunJoystick", typeof(Image), typeof(Joystick), typeof(RepeatAdapter), "Control/MoveJoystick", typeof(Joystick),
            "Control/GunJoystick/Knob", typeof(Image), "Control/MoveJoystick/Knob", typeof(Image),
            "Control/AttackButton", typeof(RepeatButton), "Control/JumpButton", typeof(Button),
            "Control/DashButton", typeof(Button), "Control/DefendButton", typeof(RepeatButton), "Control/PauseButton", typeof(Button),
            "Control/BottomRightPanel/AutoAimButton", typeof(Image), typeof(Button), "Control/BottomRightPanel/SwapWeaponButton", typeof(Button),
            "Control/HenshinButton", typeof(Button), "Control/HenshinButton/Icon", typeof(Image), "HUD/AmmoPanel/AmmoText", typeof(Text),
            "HUD/ComboText", typeof(Text), "HUD/StatusPanel/ExpBar", typeof(Image), "HUD/StatusPanel/StatusBar/LevelText", typeof(Text),
            "HUD/StatusPanel/StatusBar/HealthBar", typeof(Image), "HUD/StatusPanel/StatusBar/SpecialBar", typeof(Image),
            "HUD/StatusPanel/StatusBar/AvatarIcon", typeof(Image), "HUD/StatusPanel/StatusBar/Dying2Icon", typeof(Image),
            "HUD/StatusPanel/StatusBar/BackHealthBar", typeof(Image), "HUD/StatusPanel", typeof(RangerStatusPanel));
        gui.tag = "GameplayGUI";
        // The tutorial's HUD is this one with the overlays its lessons hide.
        Resources.assets["Prefabs/uGUI/TutorialGameplayGUI"] = gui;
        foreach (string control in new[] { "AttackButton", "JumpButton", "DashButton", "BottomRightPanel/SwapWeaponButton", "GunJoystick/Knob", "MoveJoystick/Knob" })
            Add(gui, "Control/" + control + "/Overlay");
        foreach (Joystick j in gui.GetComponentsInChildren<Joystick>(true)) Serialized(j, "knobImage", j.transform.Find("Knob").GetComponent<Image>());
        gui.transform.Find("Control/MoveJoystick").tag = "GameController";
        Transform aim = gui.transform.Find("Control/BottomRightPanel/AutoAimButton");
        aim.GetComponent<Button>().image = aim.GetComponent<Image>();
        Prefab("Prefabs/uGUI/InventoryPanel");
        Prefab("Prefabs/uGUI/Button/DisabledImage");
        Add(Prefab("Prefabs/uGUI/Button/InventoryButton"), "Icon", typeof(Image), "CountText", typeof(Text), ".", typeof(Button), typeof(ButtonSFX));
        foreach (string bar in new[] { "EnemyHealthBar", "BossHealthBar" })
            Add(Prefab("Prefabs/uGUI/" + bar), "Fill", typeof(Image), "BackFill", typeof(Image), ".", typeof(EntityHealthBar));
        Add(Prefab("Prefabs/uGUI/DamageText"), ".", typeof(Text), typeof(DamageText));
        Add(Prefab("Prefabs/uGUI/ArrowNotif"), ".", typeof(Image));
        Add(Prefab("Prefabs/uGUI/TimerText"), "Text", typeof(Text));
        Add(Prefab("Prefabs/uGUI/ChatManager"), ".", typeof(ChatManager));
        Add(Prefab("Prefabs/uGUI/ChatBox"), "Text", typeof(Text), ".", typeof(RelativeUI), typeof(ChatBox));
        Add(Prefab("Prefabs/uGUI/Window/WindowLayer"), ".", typeof(Canvas));
        Add(Prefab("Prefabs/uGUI/Window/PopupLayer"), ".", typeof(Canvas));
        Add(Prefab("Prefabs/uGUI/Window/PauseWindow"), "TitleText", typeof(Text), "CloseButton", typeof(Button),
            "Content/ResumeButton", typeof(Button), "Content/BackButton", typeof(Button), ".", typeof(ORWindow));
        Add(Prefab("Prefabs/uGUI/Window/LoseWindow"), "TitleText", typeof(Text), "CloseButton", typeof(Button), "Content/Text", typeof(Text),
            "Content/RetryButton", typeof(Button), "Content/BackButton", typeof(Button), ".", typeof(LoseWindow));
        Add(Prefab("Prefabs/uGUI/NotificationLabel"), "Text", typeof(Text), ".", typeof(HorizontalAnimator), typeof(VerticalAnimator), typeof(NotificationLabel));
        GameObject victory = Add(Prefab("Prefabs/uGUI/Window/VictoryWindow"), "TitleText", typeof(Text), "CloseButton", typeof(Button),
            "Content/Stars/1", "Content/Stars/2", "Content/Stars/3", "Content/ContinueButton", typeof(Button));
        foreach (string text in new[] { "DamageReceived/ValueText", "DamageReceived/ScoreText", "CrystalCollected/Label", "CrystalCollected/ValueText",
            "CrystalCollected/ScoreText", "TimeSpent/ValueText", "TimeSpent/ScoreText", "TotalScore/ScoreText", "Rank/Text" })
            Add(victory, "Content/" + text, typeof(Text));
        victory.AddComponent<VictoryWindow>();
        Add(Prefab("Prefabs/uGUI/UICamera"), ".", typeof(Camera));
        Add(Prefab("Prefabs/uGUI/UIStarFX"), "MainFX", typeof(ParticleSystem), "SubFX", typeof(ParticleSystem));
        foreach (string image in new[] { "ObjectiveImage", "CompletedImage" })
            Add(Prefab("Prefabs/uGUI/" + image), "Overlay", ".", typeof(HorizontalAnimator));
        Add(Prefab("Prefabs/uGUI/FadeManager"), "OverlayImage", typeof(Image), ".", typeof(Canvas), typeof(FadeManager));
        Add(Prefab("Prefabs/uGUI/Window/MessageWindow"), "TitleText", typeof(Text), "CloseButton", typeof(Button),
            "Content/MessageText", typeof(Text), ".", typeof(ORMessageWindow));
        CoinPanel(Prefab("Prefabs/uGUI/CrystalCoinPanel"));
        foreach (string fx in Enum.GetNames(typeof(ParticleManager.FXType)).Concat(new[] { "DashFX", "VictoryFX", "FireworkFX", "RangerTowaSpecialFX",
            "RangerHitFXTowa", "Enemy/BossCanyonDeadFX" }))
            Add(Prefab("Prefabs/Particle/" + fx), ".", typeof(ParticleSystem));
        Add(Prefab("Prefabs/VictorySpotlight"), ".", typeof(Light));
        Add(Prefab("Prefabs/OVO"), "ChatHUD", ".", typeof(Animation), typeof(NavMeshAgent), typeof(Ovo));
        foreach (string item in new[] { "CrystalRed", "CrystalOrange", "CrystalYellow", "Coin", ItemType.NormalBall.ToString(), ItemType.MBall.ToString(),
            ItemType.Ammo.ToString(), ItemType.Strawberry.ToString() })
            Add(Prefab("Prefabs/Item/" + item), "GroundCollider", ".", typeof(Rigidbody), typeof(Collectible));
        Serialized(Resources.Load<Collectible>("Prefabs/Item/CrystalRed"), "type", ItemType.Crystal);
        foreach (ItemType t in new[] { ItemType.Ammo, ItemType.Strawberry }) Serialized(Resources.Load<Collectible>("Prefabs/Item/" + t), "type", t);

        Add(Prefab("Prefabs/Character/Towa"), "Normal", typeof(Animation), "Super", typeof(Animation),
            "Normal/ArmaTowa/Base/Body2/Body1/SholdR/ArmR/HandR/RAttackTrigger", "Normal/ArmaTowa/Base/Body2/Body1/SholdL/ArmL/HandL/RAttackTrigger",
            "Super/ArmaOwnBlack/Base/Body3/Body2/Body1/SholdR/ArmR/HandR/WeaponR/WeaponBlack/RAttackTrigger",
            "Super/ArmaOwnBlack/Base/Body3/Body2/Body1/SholdR/ArmR/HandR/WeaponR/WeaponBlack/Trail", typeof(WeaponTrail),
            ".", typeof(CharacterController), typeof(CapsuleCollider), typeof(Rigidbody), typeof(RangerDamageable), typeof(RangerTowa)).tag = "Player";
        Tako("Tako", typeof(RangerTako));
        Type hit = typeof(EnemyDamageable);
        Enemy("Boredom1", typeof(EnemyEgg1), hit, "ArmaEnemy01/Base/Body0/Body2/Front", typeof(BoxCollider));
        Enemy("Boredom2", typeof(EnemyEgg2), hit, "ArmaEnemy02/Base/Body0/L1/A/B/C", "ArmaEnemy02/Base/Body0/R1/A/B/C");
        Enemy("Boredom3", typeof(EnemyEgg3), hit, "MagicParticle", typeof(ParticleController));
        Enemy("Boredom4", typeof(EnemyEgg4), hit, "ArmaEnemy03/Base/Body0/Head/UpFront", "ArmaEnemy03/Base/Body0/Body1/Tail1/A/B");
        Enemy("BoredCat", typeof(BoredCat), hit, "ArmaDeKucing/Base/Body0/Body2/Front/EAttackTrigger");
        Enemy("BoredPorcupine", typeof(BoredPorcupine), hit, "ArmaDeLandak/Base/Body0/Duri/EAttackTrigger");
        Enemy("Cactus", typeof(BoredCactus), hit, "ArmaDeKaktus/Body2/Body1/Head/Head2/EAttackTrigger", "CactusNeedle", typeof(ParticleController));
        Enemy("Boss/BossCanyon2", typeof(BossCanyon2), typeof(BossCanyon2Damageable));
        Add(Prefab("Prefabs/Enemy/Boss/BossCanyonStinger"), "GroundStinger", "Stinger/ArmaTail/Tail1/Tail2/Tail3/Tail4/Tail5/Tail6/Tail7/Stinger_0",
            "Stinger", typeof(Animation), ".", typeof(Rigidbody), typeof(CapsuleCollider), typeof(BossPartDamageable), typeof(BossPart));
    }

    /// <summary>The device's Back key, for one frame.</summary>
    protected static void Back()
    {
        Input.keyDown = KeyCode.Escape;
        EngineLoop.Frame();
        Input.keyDown = null;
    }

    public override void Dispose()
    {
        Input.mouseButtonsDown[0] = false;
        base.Dispose();
    }

    /// <summary>Tako at Prefabs/Character/NAME, tagged Player: the limbs and head its combos hit with (their colliders off
    /// until a combo's damage window, each with its damager), the super form's weapons, the body, then spec.</summary>
    protected static void Tako(string name, params object[] spec)
    {
        const string arma = "Normal/ArmaTako/Base/Body2/", weapon = "Super/ArmaOwnBlue/Base/Weapon";
        GameObject tako = Add(Prefab("Prefabs/Character/" + name), "Normal", typeof(Animation), "Super", typeof(Animation));
        foreach (string limb in new[] { "Body1/SholdR/ArmR/HandR", "Body1/SholdL/ArmL/HandL", "Body3/LegR1/LegR2", "Body3/LegL1/LegL2", "Body1/Neck/Head" })
            At<BoxCollider>(tako, arma + limb).gameObject.AddComponent<RangerDamager>().collider.enabled = false;
        foreach (string side in new[] { "L", "R" })
            Add(tako, weapon + side + "/WeaponBlue", typeof(BoxCollider), typeof(ObjectSpinner), weapon + side + "/WeaponBlue/Trail", typeof(WeaponTrail));
        Add(tako, ".", typeof(CharacterController), typeof(CapsuleCollider), typeof(Rigidbody), typeof(RangerDamageable)).tag = "Player";
        Add(tako, spec);
    }

    /// <summary>An enemy prefab: the body Enemy.Awake needs, the parts its class looks up, then its damageable and class.</summary>
    protected static void Enemy(string name, Type type, Type damageable, params object[] parts)
    {
        Add(Add(Prefab("Prefabs/Enemy/" + name), parts), "HealthHUD", ".", typeof(Animation), typeof(Rigidbody), typeof(NavMeshAgent),
            typeof(CapsuleCollider), damageable, type);
    }

    protected static GameObject Scene(string name, params object[] spec)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        Add(go, spec);
        go.SetActive(true);
        return go;
    }

    /// <summary>Adds to root the children at each slash path given ("." is root), then the components listed after it.</summary>
    protected static GameObject Add(GameObject root, params object[] spec)
    {
        Transform at = root.transform;
        foreach (object o in spec)
            if (o is Type type) at.gameObject.AddComponent(type);
            else at = (string)o == "." ? root.transform : At<Transform>(root, (string)o);
        return root;
    }
}
