/// <summary>
/// The player's ranger as a game makes it: GameManager.Awake (training ground) builds the HUD and the gameplay, whose
/// CreateRanger instantiates "Prefabs/Character/Tako"; frames run until the ranger's 1 s hold ends and it idles.
/// </summary>
public class RangerTests : LevelScene
{
    /// <summary>The training ground's ranger, once idle.</summary>
    OwnRanger Play()
    {
        // TrainingGround is set before Level builds the gameplay, so GameManager.Awake builds the
        // training ground.
        GameManager.TrainingGround = true;
        OwnRanger ranger = Level(RangerType.Tako).Character;
        // This waits up to 60 frames for the ranger's 1 s hold to end and its state machine to
        // reach the idle state.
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
        // A hit for half the health moves the ranger to its hit state and leaves hp - hp / 2, so
        // with an odd hp of 101, 51 remain.
        d.ApplyDamage(null, hp / 2, AttackType.Normal);
        Assert.Same(r.HitState, fsm.CurrentState);
        Assert.Equal(hp - hp / 2, r.Health);

        // A hit for the full starting health is more than what is left, so health stops at 0, the
        // ranger dies, and any later hit returns -1.
        d.ApplyDamage(null, hp, AttackType.Knockback);
        Assert.IsType<RangerDieState>(fsm.CurrentState);
        Assert.Equal(0, r.Health);
        Assert.Equal(-1, d.ApplyDamage(null, 1, AttackType.Normal));
        // A second Die does not enter the die state again, which the previous state confirms.
        r.Die();
        Assert.IsNotType<RangerDieState>(fsm.PreviousState);
        Assert.Empty(EngineLoop.errors);
        // The die state ends, handing the ranger to the gameplay's closing scene.
        EngineLoop.Frame();
        Assert.False(r.enabled);
    }

    [Fact]
    public void ExperienceRaisesTheSavedLevel()
    {
        PersonalManager pm = PersonalManager.Instance;
        // Level 3 with 0 experience is saved before the ranger is made, so it starts at that level
        // with that level's max HP.
        pm.SetExperience(RangerType.Tako, 3, 0);
        OwnRanger r = Play();
        Assert.Equal(3, r.Level);
        Assert.Equal(OwnRanger.GetNormalStatus(RangerType.Tako, 3, 0).maxHP, r.Health);
        int gained = 0, max = r.MaxExperience;
        r.OnExpGained += e => gained += e;
        // Adding max - 1 stops one short of a level. Adding 3 more goes 2 past it, leaving level 4
        // with 2 experience, while OnExpGained reports max + 2 in total and the profile and HUD
        // follow.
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
        // With two rounds, the first frame of fire leaves 1, and holding the trigger spends the
        // last round and raises OnNoAmmo only once.
        r.AddAmmo(2);
        // The swap made during a punch combo, the attack button still held.
        var attack = Gui("Control/AttackButton").GetComponent<RepeatButton>();
        var touch = new UnityEngine.EventSystems.PointerEventData();
        attack.OnPointerDown(touch);
        EngineLoop.Run(10, () => r.GetFSM().CurrentState == r.ComboState);
        Assert.Same(r.ComboState, r.GetFSM().CurrentState);
        // The swap is pressed mid-combo and the attack button is released after it, yet the ranger
        // ends up using the gun.
        Gui("Control/BottomRightPanel/SwapWeaponButton").GetComponent<Button>().onClick.Invoke();
        attack.OnPointerUp(touch);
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
        // Refilling restores AnyAmmo and updates the HUD count.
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
        // One point short, TryHenshin refuses and the button stays hidden. Reaching maxSP fires
        // OnSpecialFull once and shows the button.
        r.SpecialPoint = r.Stat.maxSP - 1;
        Assert.False(r.TryHenshin());
        Assert.False(henshin.gameObject.activeSelf);
        r.SpecialPoint = r.Stat.maxSP;
        Assert.Equal(1, full);
        Assert.True(henshin.gameObject.activeSelf);
        henshin.onClick.Invoke();
        Assert.True(r.IsStartingRangerMode);
        // While henshin is starting a second try is refused. Once it ends, ranger mode is on,
        // counted once, and the time scale is back to 1.
        Assert.False(r.TryHenshin());
        EngineLoop.Run(20, () => !r.IsStartingRangerMode);
        Assert.True(r.RangerMode);
        Assert.Equal(1, r.RangerModeCount);
        Assert.Equal(1f, Time.timeScale);
        Assert.Same(RangerIdleState.Instance, r.GetFSM().CurrentState);
        Assert.Empty(EngineLoop.errors);
    }
}
