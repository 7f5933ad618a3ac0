using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObvoTo.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The game modes as a level scene's GameManager builds them from the statics the menu sets, up to
/// the result PersonalManager saves.
/// </summary>
public class GameModeTests : EngineTest
{
    static PersonalManager pm => PersonalManager.Instance;
    int kills;

    [Fact]
    public void ClearWaveLevelIsWonWhenItsLastWaveIsCleared()
    {
        GameManager.SetNormalGame(StageType.Park, 1); // "0#W|A#2": two waves of Boredom1 and 2, no time limit
        GameManager gm = Level();
        var playingAtWave = new List<bool>();
        gm.AddWaveStartedListener(w => playingAtWave.Add(gm.Playing));
        EngineLoop.Run(3000, () => Kill(gm, 99) && !gm.Playing);
        EngineLoop.Run(200);
        Assert.Equal(new[] { true, true }, playingAtWave);
        Assert.True(pm.IsAlmanacUnlocked(EnemyType.Boredom1) && pm.IsAlmanacUnlocked(EnemyType.Boredom2));
        Assert.True(pm.IsLevelCompleted(StageType.Park, 1));
        Assert.Equal(3, pm.GetStageInfo(StageType.Park).starCollected);
        Assert.Equal(200, pm.GetLevelBestScore(StageType.Park, 1)); // no damage 100 + no crystal 0 + in time 100
    }

    [Fact]
    public void CollectingLevelIsWonByItsQuestItems()
    {
        GameManager.SetNormalGame(StageType.Park, 19); // "1#C|AG#8@30": 30 crystals within 120 s
        GameManager gm = Level();
        EngineLoop.Run(60);
        ItemManager.Instance.SpawnItem(CrystalColor.Red, gm.Character.Position, 29);
        EngineLoop.Run(5);
        Assert.True(gm.Playing);
        ItemManager.Instance.SpawnItem(CrystalColor.Red, gm.Character.Position);
        EngineLoop.Run(200);
        Assert.False(gm.Playing);
        Assert.Equal(203, pm.GetLevelBestScore(StageType.Park, 19)); // 30 crystals + Towa's 5% bonus score 3
    }

    [Fact]
    public void TimedLevelIsLostWhenTimeRunsOutAndTheContinueCostsFiveCoins()
    {
        GameManager.SetNormalGame(StageType.Park, 19);
        GameManager gm = Level();
        int frames = EngineLoop.Run(5000, () => !gm.Playing);
        Assert.InRange(frames, 120 * 30, 127 * 30);
        EngineLoop.Run(60);
        var lose = Object.FindObjectOfType<LoseWindow>();
        Assert.Contains("extra 30 Seconds", lose.transform.Find("Content/Text").GetComponent<Text>().text);
        Button retry = lose.transform.Find("Content/RetryButton").GetComponent<Button>();
        retry.onClick.Invoke();
        EngineLoop.Run(30);
        Assert.Equal("You don't have enough coins.", Object.FindObjectOfType<MessageWindow>().transform.Find("Content/MessageText").GetComponent<Text>().text);
        Assert.False(gm.Playing);

        pm.AddCoin(5);
        retry.onClick.Invoke();
        EngineLoop.Run(30);
        Assert.Equal(0, pm.Coins);
        Assert.True(gm.Playing);
        Assert.InRange(EngineLoop.Run(5000, () => !gm.Playing), 28 * 30, 32 * 30);
    }

    [Fact]
    public void BossLevelIsWonWhenTheBossDies()
    {
        GameManager.SetBossGame(StageType.Canyon, false);
        GameManager gm = Level();
        EngineLoop.Run(3000, () =>
        {
            var boss = Object.FindObjectOfType<BossCanyon2>();
            if (boss != null && !boss.Invincible) boss.GetComponent<Damageable>().ApplyDamage(gm.Character, 100000, AttackType.Normal);
            return !gm.Playing;
        });
        EngineLoop.Run(200);
        Assert.True(pm.IsAlmanacUnlocked(EnemyType.BossCanyon));
        Assert.Equal(200, pm.GetBossBestScore(StageType.Canyon, true));
        Assert.Equal(0, pm.GetBossBestScore(StageType.Canyon, false));
    }

    [Fact]
    public void TrainingGroundRewardsEachKillTierPassedWhenTheRangerFalls()
    {
        pm.TutorialTrainingGround = true;
        GameManager.TrainingGround = true;
        GameManager gm = Level();
        int strawberries = Held(ItemType.Strawberry), candies = Held(ItemType.Candy), carrots = Held(ItemType.Carrot);
        EngineLoop.Run(9000, () => Kill(gm, 26) && kills == 26);
        EngineLoop.Run(30);
        gm.Character.GetComponent<Damageable>().ApplyDamage(null, 100000, AttackType.Normal);
        EngineLoop.Run(3000, () => (Input.mouseButtonsDown[0] = !Input.mouseButtonsDown[0]) && !gm.Playing);
        int seconds = (int)Time.time;
        EngineLoop.Run(200);
        Assert.Equal(new[] { strawberries + 1, candies + 1, carrots }, new[] { Held(ItemType.Strawberry), Held(ItemType.Candy), Held(ItemType.Carrot) });
        Assert.InRange(pm.HighScoreTrainingGround, 26 + seconds * 9 / 10 - 3, 26 + seconds); // kills + seconds played
    }

    /// <summary>How many of the item the player holds, in the inventory and in storage.</summary>
    static int Held(ItemType type)
    {
        return Inventory.Instance.GetItems().Concat(pm.GetStorageItems()).Where(i => i.Type == type).Sum(i => i.Quantity);
    }

    public override void Dispose()
    {
        Input.mouseButtonsDown[0] = false;
        base.Dispose();
    }

    /// <summary>Hits each enemy out of its spawn with a killing blow, up to max kills; true to go on.</summary>
    bool Kill(GameManager gm, int max)
    {
        foreach (Enemy e in gm.GetActiveEnemies())
            if (kills < max && !e.Invincible && e.GetComponent<Damageable>().ApplyDamage(gm.Character, 100000, AttackType.Normal) >= 0) kills++;
        return true;
    }

    /// <summary>The level scene as the game loads it, with the persistent objects of the menus.</summary>
    GameManager Level()
    {
        GameManager.SetRangers(new[] { RangerType.Towa });
        new GameObject("SoundManager").AddComponent<SoundManager>();
        new GameObject("UIHelper").AddComponent<UIHelper>();
        Scene("Main Camera", "Spotlight", ".", typeof(Camera), typeof(CameraControl)).tag = "MainCamera";
        Scene("Light", ".", typeof(Light)).tag = "Directional";
        Scene("Rangers").tag = "Controller";
        Scene("Enemies").tag = "EnemyManager";
        Scene("RangerSpawn", "A").tag = "RangerSpawn";
        GameObject spawn = Scene("EnemySpawn", "A");
        spawn.tag = "Respawn";
        // Far from the ranger: the enemies never reach it, nor does it pull in their drops before the end.
        spawn.transform.GetChild(0).position = new Vector3(1000, 0, 0);

        GameObject gui = Add(Prefab("Prefabs/uGUI/GameplayGUI"), ".", typeof(GameplayGUI), "Control", typeof(Canvas), "HUD", typeof(Canvas),
            "TrackGUI", typeof(Canvas), "DamageGUI", typeof(DamageGUI), "HUD/MissionPanel/Text", typeof(Text),
            "HUD/MissionPanel", typeof(MissionPanel), "Control/GunJoystick", typeof(Image), typeof(Joystick), typeof(RepeatAdapter),
            "Control/MoveJoystick", typeof(Joystick), "Control/AttackButton", typeof(RepeatButton), "Control/JumpButton", typeof(Button),
            "Control/DashButton", typeof(Button), "Control/DefendButton", typeof(RepeatButton), "Control/PauseButton", typeof(Button),
            "Control/BottomRightPanel/AutoAimButton", typeof(Image), typeof(Button), "Control/BottomRightPanel/SwapWeaponButton", typeof(Button),
            "Control/HenshinButton", typeof(Button), "Control/HenshinButton/Icon", typeof(Image), "HUD/AmmoPanel/AmmoText", typeof(Text),
            "HUD/ComboText", typeof(Text), "HUD/StatusPanel/ExpBar", typeof(Image), "HUD/StatusPanel/StatusBar/LevelText", typeof(Text),
            "HUD/StatusPanel/StatusBar/HealthBar", typeof(Image), "HUD/StatusPanel/StatusBar/SpecialBar", typeof(Image),
            "HUD/StatusPanel/StatusBar/AvatarIcon", typeof(Image), "HUD/StatusPanel/StatusBar/Dying2Icon", typeof(Image),
            "HUD/StatusPanel/StatusBar/BackHealthBar", typeof(Image), "HUD/StatusPanel", typeof(RangerStatusPanel));
        gui.tag = "GameplayGUI";
        gui.transform.Find("Control/MoveJoystick").tag = "GameController";
        Transform aim = gui.transform.Find("Control/BottomRightPanel/AutoAimButton");
        aim.GetComponent<Button>().image = aim.GetComponent<Image>();
        Prefab("Prefabs/uGUI/InventoryPanel");
        Prefab("Prefabs/uGUI/Button/DisabledImage");
        Add(Prefab("Prefabs/uGUI/Button/InventoryButton"), "Icon", typeof(Image), "CountText", typeof(Text), ".", typeof(Button), typeof(ButtonSFX));
        Add(Prefab("Prefabs/uGUI/DamageText"), ".", typeof(Text), typeof(DamageText));
        Add(Prefab("Prefabs/uGUI/TimerText"), "Text", typeof(Text));
        Add(Prefab("Prefabs/uGUI/ChatManager"), ".", typeof(ChatManager));
        Add(Prefab("Prefabs/uGUI/ChatBox"), "Text", typeof(Text), ".", typeof(RelativeUI), typeof(ChatBox));
        Add(Prefab("Prefabs/uGUI/Window/WindowLayer"), ".", typeof(Canvas));
        Add(Prefab("Prefabs/uGUI/Window/PopupLayer"), ".", typeof(Canvas));
        Add(Prefab("Prefabs/uGUI/Window/PauseWindow"), "TitleText", typeof(Text), "CloseButton", typeof(Button),
            "Content/ResumeButton", typeof(Button), "Content/BackButton", typeof(Button), ".", typeof(ORWindow));
        Add(Prefab("Prefabs/uGUI/Window/LoseWindow"), "TitleText", typeof(Text), "CloseButton", typeof(Button), "Content/Text", typeof(Text),
            "Content/RetryButton", typeof(Button), "Content/BackButton", typeof(Button), ".", typeof(LoseWindow));
        Add(Prefab("Prefabs/uGUI/Window/MessageWindow"), "TitleText", typeof(Text), "CloseButton", typeof(Button),
            "Content/MessageText", typeof(Text), ".", typeof(ORMessageWindow));
        Add(Prefab("Prefabs/uGUI/CrystalCoinPanel"), "CrystalLabel/Text", typeof(Text), "CoinLabel/Text", typeof(Text),
            "BuyCrystalButton", typeof(Button), "BuyCoinButton", typeof(Button), ".", typeof(HorizontalAnimator), typeof(CrystalCoinPanel));
        foreach (string fx in new[] { "DashFX", "VictoryFX", "RangerTowaSpecialFX", "BoredomDeadFX", "VortexHorizontal",
            "CollectCrystalFX", "CollectCoinFX", "Enemy/BossCanyonDeadFX" })
            Add(Prefab("Prefabs/Particle/" + fx), ".", typeof(ParticleSystem));
        Add(Prefab("Prefabs/VictorySpotlight"), ".", typeof(Light));
        Add(Prefab("Prefabs/OVO"), "ChatHUD", ".", typeof(Animation), typeof(NavMeshAgent), typeof(Ovo));
        foreach (string item in new[] { "CrystalRed", "CrystalOrange", "CrystalYellow", "Coin", ItemType.NormalBall.ToString(), ItemType.MBall.ToString() })
            Add(Prefab("Prefabs/Item/" + item), "GroundCollider", ".", typeof(Rigidbody), typeof(Collectible));
        // The item type is prefab data (a private serialized field): the one reflection here.
        var crystal = Resources.Load<Collectible>("Prefabs/Item/CrystalRed");
        typeof(Collectible).GetField("type", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(crystal, ItemType.Crystal);

        Add(Prefab("Prefabs/Character/Towa"), "Normal", typeof(Animation), "Super", typeof(Animation),
            "Normal/ArmaTowa/Base/Body2/Body1/SholdR/ArmR/HandR/RAttackTrigger", "Normal/ArmaTowa/Base/Body2/Body1/SholdL/ArmL/HandL/RAttackTrigger",
            "Super/ArmaOwnBlack/Base/Body3/Body2/Body1/SholdR/ArmR/HandR/WeaponR/WeaponBlack/RAttackTrigger",
            "Super/ArmaOwnBlack/Base/Body3/Body2/Body1/SholdR/ArmR/HandR/WeaponR/WeaponBlack/Trail", typeof(WeaponTrail),
            ".", typeof(CharacterController), typeof(CapsuleCollider), typeof(Rigidbody), typeof(RangerDamageable), typeof(RangerTowa)).tag = "Player";
        Type hit = typeof(EnemyDamageable);
        Enemy("Boredom1", typeof(EnemyEgg1), hit, "ArmaEnemy01/Base/Body0/Body2/Front");
        Enemy("Boredom2", typeof(EnemyEgg2), hit, "ArmaEnemy02/Base/Body0/L1/A/B/C", "ArmaEnemy02/Base/Body0/R1/A/B/C");
        Enemy("Boredom3", typeof(EnemyEgg3), hit, "MagicParticle", typeof(ParticleController));
        Enemy("Boredom4", typeof(EnemyEgg4), hit, "ArmaEnemy03/Base/Body0/Head/UpFront", "ArmaEnemy03/Base/Body0/Body1/Tail1/A/B");
        Enemy("BoredCat", typeof(BoredCat), hit, "ArmaDeKucing/Base/Body0/Body2/Front/EAttackTrigger");
        Enemy("BoredPorcupine", typeof(BoredPorcupine), hit, "ArmaDeLandak/Base/Body0/Duri/EAttackTrigger");
        Enemy("Cactus", typeof(BoredCactus), hit, "ArmaDeKaktus/Body2/Body1/Head/Head2/EAttackTrigger", "CactusNeedle", typeof(ParticleController));
        Enemy("Boss/BossCanyon2", typeof(BossCanyon2), typeof(BossCanyon2Damageable));
        Add(Prefab("Prefabs/Enemy/Boss/BossCanyonStinger"), "GroundStinger", "Stinger/ArmaTail/Tail1/Tail2/Tail3/Tail4/Tail5/Tail6/Tail7/Stinger_0",
            "Stinger", typeof(Animation), ".", typeof(Rigidbody), typeof(CapsuleCollider), typeof(BossPartDamageable), typeof(BossPart));
        return Scene("ORMenu", ".", typeof(GameManager)).GetComponent<GameManager>();
    }

    /// <summary>An enemy prefab: the body Enemy.Awake needs, the parts its class looks up, then its damageable and class.</summary>
    static void Enemy(string name, Type type, Type damageable, params object[] parts)
    {
        Add(Add(Prefab("Prefabs/Enemy/" + name), parts), "HealthHUD", ".", typeof(Animation), typeof(Rigidbody), typeof(NavMeshAgent),
            typeof(CapsuleCollider), damageable, type);
    }

    static GameObject Scene(string name, params object[] spec)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        Add(go, spec);
        go.SetActive(true);
        return go;
    }

    /// <summary>Adds to root the children at each slash path given ("." is root), then the components listed after it.</summary>
    static GameObject Add(GameObject root, params object[] spec)
    {
        Transform at = root.transform;
        foreach (object o in spec)
        {
            if (o is Type type) { at.gameObject.AddComponent(type); continue; }
            at = root.transform;
            if ((string)o == ".") continue;
            foreach (string n in ((string)o).Split('/'))
            {
                Transform c = at.Find(n);
                if (c == null) { c = new GameObject(n).transform; c.SetParent(at, false); }
                at = c;
            }
        }
        return root;
    }
}
