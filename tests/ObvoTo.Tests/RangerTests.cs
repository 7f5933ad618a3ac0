using System;
using System.Reflection;
using ObvoTo.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The player's ranger as a game makes it: GameManager.Awake (training ground) builds the HUD and the gameplay, whose
/// CreateRanger instantiates "Prefabs/Character/Tako"; frames run until the ranger's 1 s hold ends and it idles.
/// </summary>
public class RangerTests : EngineTest
{
    /// <summary>The object at path under root, made if missing, with the components given.</summary>
    static GameObject N(GameObject root, string path, params Type[] types)
    {
        Transform t = root.transform;
        foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            Transform c = t.Find(part);
            if (c == null) (c = new GameObject(part).transform).SetParent(t, false);
            t = c;
        }
        foreach (Type type in types) t.gameObject.AddComponent(type);
        return t.gameObject;
    }

    /// <summary>A joystick and its knob, an inspector field (private: reflection).</summary>
    static GameObject Stick(GameObject go)
    {
        var j = go.AddComponent<Joystick>();
        typeof(Joystick).GetField("knobImage", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(j, N(go, "Knob", typeof(Image)).GetComponent<Image>());
        return go;
    }

    static OwnRanger Play()
    {
        GameManager.TrainingGround = true;
        GameManager.SetRangers(new[] { RangerType.Tako });
        N(N(new GameObject("Camera") { tag = "MainCamera" }, "", typeof(Camera), typeof(CameraControl)), "Spotlight");
        new GameObject("Light") { tag = "Directional" }.AddComponent<Light>();
        new GameObject("Sound").AddComponent<SoundManager>();
        foreach (string tag in "Controller EnemyManager RangerSpawn".Split(' ')) N(new GameObject(tag) { tag = tag }, "Point");

        var gui = Prefab("Prefabs/uGUI/GameplayGUI");
        gui.AddComponent<GameplayGUI>();
        foreach (string c in new[] { "Control", "HUD", "TrackGUI" }) N(gui, c, typeof(Canvas));
        N(gui, "DamageGUI", typeof(DamageGUI));
        N(gui, "HUD/MissionPanel/Text", typeof(Text)); N(gui, "HUD/MissionPanel", typeof(MissionPanel));
        Stick(N(gui, "Control/MoveJoystick")).tag = "GameController";
        Stick(N(gui, "Control/GunJoystick", typeof(Image), typeof(RepeatAdapter)));
        foreach (string b in "Jump Dash Pause Henshin BottomRightPanel/AutoAim BottomRightPanel/SwapWeapon".Split(' '))
            N(gui, "Control/" + b + "Button", typeof(Image), typeof(Button)).GetComponent<Button>().image = N(gui, "Control/" + b + "Button").GetComponent<Image>();
        N(gui, "Control/HenshinButton/Icon", typeof(Image));
        N(gui, "Control/AttackButton", typeof(RepeatButton)); N(gui, "Control/DefendButton", typeof(RepeatButton));
        N(gui, "HUD/AmmoPanel/AmmoText", typeof(Text)); N(gui, "HUD/ComboText", typeof(Text));
        foreach (string p in "ExpBar StatusBar/HealthBar StatusBar/SpecialBar StatusBar/AvatarIcon StatusBar/Dying2Icon StatusBar/BackHealthBar".Split(' '))
            N(gui, "HUD/StatusPanel/" + p, typeof(Image));
        N(gui, "HUD/StatusPanel/StatusBar/LevelText", typeof(Text)); N(gui, "HUD/StatusPanel", typeof(RangerStatusPanel));
        Prefab("Prefabs/uGUI/InventoryPanel");
        var slot = Prefab("Prefabs/uGUI/Button/InventoryButton");
        N(slot, "Icon", typeof(Image)); N(slot, "CountText", typeof(Text)); N(slot, "", typeof(Button), typeof(ButtonSFX));
        Prefab("Prefabs/uGUI/ChatManager").AddComponent<ChatManager>();
        var pause = Prefab("Prefabs/uGUI/Window/PauseWindow");
        foreach (string p in "CloseButton Content/ResumeButton Content/BackButton".Split(' ')) N(pause, p, typeof(Button));
        N(pause, "TitleText", typeof(Text)); pause.AddComponent<Window>(); pause.AddComponent<ORWindow>();
        Prefab("Prefabs/uGUI/Window/WindowLayer");
        foreach (string fx in "DashFX LevelUpFX".Split(' ')) Prefab("Prefabs/Particle/" + fx).AddComponent<ParticleSystem>();

        var r = Prefab("Prefabs/Character/Tako");
        foreach (string p in "Body1/SholdR/ArmR/HandR Body1/SholdL/ArmL/HandL Body3/LegR1/LegR2 Body3/LegL1/LegL2 Body1/Neck/Head".Split(' '))
            N(r, "Normal/ArmaTako/Base/Body2/" + p, typeof(BoxCollider));
        foreach (string w in new[] { "Super/ArmaOwnBlue/Base/WeaponL/WeaponBlue", "Super/ArmaOwnBlue/Base/WeaponR/WeaponBlue" })
        {
            N(r, w + "/Trail", typeof(WeaponTrail));
            N(r, w, typeof(BoxCollider), typeof(ObjectSpinner));
        }
        N(r, "Normal", typeof(Animation)); N(r, "Super", typeof(Animation));
        N(r, "", typeof(CharacterController), typeof(CapsuleCollider), typeof(RangerTako), typeof(RangerDamageable));

        new GameObject("GameManager").AddComponent<GameManager>();
        OwnRanger ranger = GameManager.Instance.Character;
        EngineLoop.Run(60, () => ranger.GetFSM().CurrentState == RangerIdleState.Instance);
        return ranger;
    }

    static Transform Gui(string path) { return GameManager.Instance.PlayGUI.transform.Find(path); }

    [Fact]
    public void HitsThroughTheDamageableKillTheRangerOnce()
    {
        OwnRanger r = Play();
        var d = r.GetComponent<Damageable>();
        StateMachine<OwnRanger> fsm = r.GetFSM();
        int hp = r.Health;
        d.ApplyDamage(null, hp / 2, AttackType.Normal);
        Assert.Same(r.HitState, fsm.CurrentState);
        Assert.Equal(hp - hp / 2, r.Health);

        d.ApplyDamage(null, hp, AttackType.Knockback);
        Assert.IsType<RangerDieState>(fsm.CurrentState);
        Assert.Equal(0, r.Health);
        Assert.Equal(-1, d.ApplyDamage(null, 1, AttackType.Normal));
        r.Die();
        Assert.IsNotType<RangerDieState>(fsm.PreviousState);
        Assert.Empty(EngineLoop.errors);
        // The die state ends, handing the ranger to the gameplay's closing scene (not built here).
        EngineLoop.Frame();
        Assert.False(r.enabled);
    }

    [Fact]
    public void ExperienceRaisesTheSavedLevel()
    {
        PersonalManager pm = PersonalManager.Instance;
        pm.SetExperience(RangerType.Tako, 3, 0);
        OwnRanger r = Play();
        Assert.Equal(3, r.Level);
        Assert.Equal(OwnRanger.GetNormalStatus(RangerType.Tako, 3, 0).maxHP, r.Health);
        int gained = 0, max = r.MaxExperience;
        r.OnExpGained += e => gained += e;
        r.AddExperience(max - 1);
        Assert.Equal(3, r.Level);
        r.AddExperience(3);
        Assert.Equal(new[] { 4, 2, max + 2 }, new[] { r.Level, r.Experience, gained });
        Assert.Equal(new[] { 4, 2 }, new[] { pm.GetLevel(RangerType.Tako), pm.GetExperience(RangerType.Tako) });
        Assert.Equal("Lv. 4", Gui("HUD/StatusPanel/StatusBar/LevelText").GetComponent<Text>().text);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void TheGunSpendsAmmoToEmptyAndAmmoRefillsIt()
    {
        OwnRanger r = Play();
        int noAmmo = 0;
        r.OnNoAmmo += () => noAmmo++;
        r.AddAmmo(2);
        Gui("Control/BottomRightPanel/SwapWeaponButton").GetComponent<Button>().onClick.Invoke();
        Assert.True(r.UsingGun);
        var trigger = Gui("Control/GunJoystick").GetComponent<RepeatAdapter>();
        trigger.OnPointerDown(null);
        EngineLoop.Frame();
        Assert.Equal(new[] { 1, 0 }, new[] { r.Ammo, noAmmo });
        EngineLoop.Run(30, () => noAmmo > 0);
        trigger.OnPointerUp(null);
        Assert.Equal(1, noAmmo);
        Assert.False(r.AnyAmmo);
        Text ammoText = Gui("HUD/AmmoPanel/AmmoText").GetComponent<Text>();
        Assert.Equal("0", ammoText.text);
        r.AddAmmo(5);
        Assert.True(r.AnyAmmo);
        Assert.Equal("5", ammoText.text);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void HenshinNeedsAFullSpecialBarAndStartsOnce()
    {
        OwnRanger r = Play();
        Button henshin = Gui("Control/HenshinButton").GetComponent<Button>();
        int full = 0;
        r.OnSpecialFull += () => full++;
        r.SpecialPoint = r.Stat.maxSP - 1;
        Assert.False(r.TryHenshin());
        Assert.False(henshin.gameObject.activeSelf);
        r.SpecialPoint = r.Stat.maxSP;
        Assert.Equal(1, full);
        Assert.True(henshin.gameObject.activeSelf);
        henshin.onClick.Invoke();
        Assert.True(r.IsStartingRangerMode);
        Assert.False(r.TryHenshin());
        EngineLoop.Run(20, () => !r.IsStartingRangerMode);
        Assert.True(r.RangerMode);
        Assert.Equal(1, r.RangerModeCount);
        Assert.Equal(1f, Time.timeScale);
        Assert.Same(RangerIdleState.Instance, r.GetFSM().CurrentState);
        Assert.Empty(EngineLoop.errors);
    }
}
