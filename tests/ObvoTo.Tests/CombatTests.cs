using System;
using System.Linq;
using ObvoTo.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Combat in the first Park level (clear the waves, Tako): the enemies the waves spawn run their state machine,
/// Tako's combo hits one down through its Damager and the enemy's Damageable, and ItemManager's items are collected.
/// </summary>
public class CombatTests : EngineTest
{
    GameManager gm;
    OwnRanger ranger;

    [Fact]
    public void WaveEnemyRunsItsStatesAndReverts()
    {
        // Out of the ground, into wandering, then after the ranger in sight; a busy spell (a victory, a boss's pause) reverts.
        Enemy e = FirstEnemy();
        StateMachine<Enemy> fsm = e.GetFSM();
        Assert.Same(EnemySpawnState.Instance, fsm.CurrentState);
        Assert.Null(fsm.PreviousState);
        Assert.True(e.Invincible);

        EngineLoop.Run(120, () => fsm.CurrentState == e.ChaseState);
        Assert.Same(e.ChaseState, fsm.CurrentState);
        Assert.Same(e.WanderState, fsm.PreviousState);
        Assert.True(e.Agent.enabled && e.collider.enabled);

        fsm.ChangeState(EnemyBusyState.Instance);
        Assert.False(e.Agent.enabled);
        fsm.RevertState();
        Assert.Same(e.ChaseState, fsm.CurrentState);
        Assert.Same(EnemyBusyState.Instance, fsm.PreviousState);
        Assert.True(e.Agent.enabled);
        AssertOnlyJoystickErrors();
    }

    [Fact]
    public void RangerComboHitsAnEnemyDownToOneDeath()
    {
        Enemy e = FirstEnemy();
        EngineLoop.Run(300, () => gm.EnemyCount == gm.MaxEnemyCount);
        EngineLoop.Run(60, () => !e.Invincible);
        int enemies = gm.EnemyCount, exp = ranger.Experience, afterDeath = 0;
        bool touching = false;
        // The attack button held down: each combo's damage window touches the enemy once, as its collider enters it,
        // and a touch outside it does nothing; a hit that leaves health plays the hit reaction, and the hits after the
        // killing one deal nothing.
        for (int f = 0; f < 900 && afterDeath < 2; f++)
        {
            ranger.Controller.Attack = true;
            EngineLoop.Frame();
            Collider[] cols = ranger.CurrentCombo.colliders;
            Collider open = Array.Find(cols, c => c.enabled);
            int hp = e.Health;
            if (open == null)
            {
                touching = false;
                if (cols.Length > 0) cols[0].gameObject.SendMessage("OnTriggerEnter", e.collider);
                Assert.Equal(hp, e.Health);
            }
            else if (!touching)
            {
                touching = true;
                open.gameObject.SendMessage("OnTriggerEnter", e.collider);
                if (hp == 0) { Assert.Equal(0, e.Health); afterDeath++; continue; }
                Assert.True(e.Health < hp, ranger.CurrentCombo.name);
                bool knockback = ranger.CurrentCombo.attackType == AttackType.Knockback;
                if (e.Health > 0) Assert.Same(knockback ? e.KnockbackState : e.HitState, e.GetFSM().CurrentState);
            }
        }
        Assert.Equal(0, e.Health);
        Assert.IsType<EnemyDieState>(e.GetFSM().CurrentState);
        Assert.True(e.KilledByRanger);

        EngineLoop.Run(30);
        Assert.False(e.gameObject.activeSelf);
        Assert.Equal(enemies - 1, gm.EnemyCount);
        Assert.Equal(exp + e.Experience, ranger.Experience);
        AssertOnlyJoystickErrors();
    }

    [Fact]
    public void ItemManagerSpawnsAnItemTheRangerCollectsOnce()
    {
        Level();
        int got = 0;
        Gameplay.GetItem += item => got++;
        Collectible coin = ItemManager.Instance.SpawnItem(ItemType.Coin, ranger.Position + new Vector3(0, 0, 4))[0];
        Assert.True(coin.Visible);

        EngineLoop.Run(60);
        Assert.Equal(1, got);
        Assert.True(coin.Collected);
        Assert.False(coin.gameObject.activeSelf);

        Assert.Same(coin, ItemManager.Instance.SpawnItem(ItemType.Coin, new Vector3(20, 0, 20))[0]);
        Assert.True(coin.Visible);
        AssertOnlyJoystickErrors();
    }

    Enemy FirstEnemy()
    {
        Level();
        EngineLoop.Run(200, () => gm.EnemyCount > 0);
        return gm.GetActiveEnemies()[0];
    }

    /// <summary>A joystick's knob image is set in the inspector only, so its Start throws here; nothing else may.</summary>
    static void AssertOnlyJoystickErrors()
    {
        Assert.All(EngineLoop.errors, e => Assert.Contains("Joystick.Start", e.StackTrace));
    }

    /// <summary>
    /// The level scene and the prefabs the level loads, bare with the components the code asks for, then the scene's
    /// GameManager; Tako's combo clips get a length, as their assets have, so the combos' damage windows open.
    /// </summary>
    void Level()
    {
        GameManager.SetRangers(new[] { RangerType.Tako });
        GameManager.SetNormalGame(StageType.Park, 0); // one wave: two groups of three Boredom1, six at most
        new GameObject("SoundManager").AddComponent<SoundManager>();
        Scene("Main Camera", "Spotlight", ".", typeof(Camera), typeof(CameraControl)).tag = "MainCamera";
        Scene("Light", ".", typeof(Light)).tag = "Directional";
        Scene("Rangers").tag = "Controller";
        Scene("Enemies").tag = "EnemyManager";
        Scene("RangerSpawn", "A").tag = "RangerSpawn";
        GameObject spawn = Scene("EnemySpawn", "A");
        spawn.tag = "Respawn";
        spawn.transform.GetChild(0).position = new Vector3(0, 0, 6);

        GameObject gui = Add(Prefab("Prefabs/uGUI/GameplayGUI"), ".", typeof(GameplayGUI), "TrackGUI", typeof(Canvas), "DamageGUI", typeof(DamageGUI),
            "HUD/MissionPanel/Text", typeof(Text), "HUD/MissionPanel", typeof(MissionPanel), "Control/GunJoystick", typeof(Image), typeof(Joystick),
            typeof(RepeatAdapter), "Control/MoveJoystick", typeof(Joystick), "Control/AttackButton", typeof(RepeatButton), "Control/JumpButton",
            typeof(Button), "Control/DashButton", typeof(Button), "Control/DefendButton", typeof(RepeatButton), "Control/PauseButton", typeof(Button),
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
        Add(Prefab("Prefabs/uGUI/ArrowNotif"), ".", typeof(Image));
        Add(Prefab("Prefabs/uGUI/EnemyHealthBar"), "Fill", typeof(Image), "BackFill", typeof(Image), ".", typeof(EntityHealthBar));
        Add(Prefab("Prefabs/uGUI/ChatManager"), ".", typeof(ChatManager));
        Add(Prefab("Prefabs/uGUI/ChatBox"), "Text", typeof(Text), ".", typeof(RelativeUI), typeof(ChatBox));
        Add(Prefab("Prefabs/uGUI/Window/WindowLayer"), ".", typeof(Canvas));
        Add(Prefab("Prefabs/uGUI/Window/PauseWindow"), "TitleText", typeof(Text), "CloseButton", typeof(Button),
            "Content/ResumeButton", typeof(Button), "Content/BackButton", typeof(Button), ".", typeof(ORWindow));
        foreach (string fx in Enum.GetNames(typeof(ParticleManager.FXType)).Append("DashFX"))
            Add(Prefab("Prefabs/Particle/" + fx), ".", typeof(ParticleSystem));
        foreach (string item in new[] { "Coin", "CrystalRed", ItemType.NormalBall.ToString() })
            Add(Prefab("Prefabs/Item/" + item), "GroundCollider", ".", typeof(Rigidbody), typeof(Collectible));

        const string arma = "Normal/ArmaTako/Base/Body2/", weapon = "Super/ArmaOwnBlue/Base/Weapon";
        GameObject tako = Add(Prefab("Prefabs/Character/Tako"), "Normal", typeof(Animation), "Super", typeof(Animation),
            arma + "Body1/SholdR/ArmR/HandR", typeof(BoxCollider), typeof(RangerDamager), arma + "Body1/SholdL/ArmL/HandL", typeof(BoxCollider),
            typeof(RangerDamager), arma + "Body3/LegR1/LegR2", typeof(BoxCollider), typeof(RangerDamager), arma + "Body3/LegL1/LegL2",
            typeof(BoxCollider), typeof(RangerDamager), arma + "Body1/Neck/Head", typeof(BoxCollider), typeof(RangerDamager),
            weapon + "L/WeaponBlue", typeof(BoxCollider), typeof(ObjectSpinner), weapon + "L/WeaponBlue/Trail", typeof(WeaponTrail),
            weapon + "R/WeaponBlue", typeof(BoxCollider), typeof(ObjectSpinner), weapon + "R/WeaponBlue/Trail", typeof(WeaponTrail),
            ".", typeof(CharacterController), typeof(CapsuleCollider), typeof(Rigidbody), typeof(RangerDamageable), typeof(RangerTako));
        tako.tag = "Player";
        foreach (RangerDamager d in tako.GetComponentsInChildren<RangerDamager>(true)) d.collider.enabled = false;
        Animation normal = tako.transform.Find("Normal").animation;
        for (int i = 0; i < 5; i++) normal["Combo" + i].length = 0.4f;
        Add(Prefab("Prefabs/Enemy/Boredom1"), "ArmaEnemy01/Base/Body0/Body2/Front", typeof(BoxCollider), "HealthHUD", ".", typeof(Animation),
            typeof(Rigidbody), typeof(NavMeshAgent), typeof(CapsuleCollider), typeof(EnemyDamageable), typeof(EnemyEgg1));

        gm = Scene("ORMenu", ".", typeof(GameManager)).GetComponent<GameManager>();
        ranger = gm.Character;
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
