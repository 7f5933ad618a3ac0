/*
 * Drives the squad room through the buttons a player would press, and checks what PersonalManager
 * keeps. One test spends status points into two pools; the other climbs the gun tier by tier,
 * paying crystals and then coins. SquadRoom() builds every object and prefab the SquadRoom
 * component looks up by name, adds that component last, and runs one frame so it starts with them
 * in place. Both tests read refusals and confirmations from the message window, and end by
 * checking that the engine loop logged no errors.
 */
using System;
using Object = UnityEngine.Object;
using static StartTests;

/// <summary>
/// The squad room scene: status points (J17) and the laser gun upgrade (J18), through SquadRoom's buttons.
/// </summary>
public class SquadRoomTests : EngineTest
{
    [Fact]
    public void StatusPointsGoToTheChosenPoolUntilNoneIsLeftAndAreSavedOnLeaving()
    {
        // A level-up as OwnRanger records it: 3 status points.
        PersonalManager.Instance.SetExperience(RangerType.Tako, 2, 0);
        GameObject room = SquadRoom();
        // The three clicks spend all 3 points: one goes into the base status pool and two into the
        // squad pool.
        Click(room, "LayerBack/Content/BaseStatusPanel/PointPanel/AddButton");
        Click(room, "LayerBack/Content/SquadPanel/PointPanel/AddButton");
        Click(room, "LayerBack/Content/SquadPanel/PointPanel/AddButton");
        EngineLoop.Run(20);
        Assert.Equal("0", Text(room, "LayerBack/Content/StatusPointPanel/Text"));
        Assert.Equal("2", Text(room, "LayerBack/Content/SquadPanel/PointPanel/Text"));
        // A fourth click with no point left is refused with a message, and the saved counts below
        // show it took nothing.
        Click(room, "LayerBack/Content/BaseStatusPanel/PointPanel/AddButton");
        Assert.Equal("You don't have enough status points!", Message());

        // Leaving to the main menu is what saves. Restart then reloads from storage: the base
        // pool's 1 comes back as the chara point and the squad pool's 2 as the ranger point.
        Application.LoadLevel("MainMenu");
        EngineLoop.Frame();
        Restart();
        PersonalManager pm = PersonalManager.Instance;
        Assert.Equal((0, 1, 2), (pm.GetStatusPoint(RangerType.Tako), pm.GetCharaPoint(RangerType.Tako), pm.GetRangerPoint(RangerType.Tako)));
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void AGunUpgradeIsRefusedWhenShortAndPaidForWhenNot()
    {
        PersonalManager pm = PersonalManager.Instance;
        GameObject room = SquadRoom();
        Click(room, "LayerFront/Content/WeaponPanel/UpgradeButton");
        GameObject window = GameObject.Find("UpgradeGunWindow(Clone)");
        // The first upgrade costs 2500 crystals and a fresh profile has none, so the click is
        // refused and the gun stays Gun1.
        Assert.Equal(UIManager.FormatNumber(2500), Text(window, "Content/PriceLabel/Text"));
        Click(window, "Content/UpgradeButton");
        Assert.Equal("You don't have enough Crystals", Message());
        Assert.Equal(GunType.Gun1, pm.GetGun(RangerType.Tako));

        // With 3000 crystals the upgrade goes through, and 3000 - 2500 leaves 500.
        pm.AddCrystal(3000);
        Click(window, "Content/UpgradeButton");
        Assert.Equal((GunType.Gun2, 500), (pm.GetGun(RangerType.Tako), pm.Crystals));
        Assert.Equal("Upgraded to Laser Gun Lv.2!", Message());

        // 5000 and 10000 crystals for the next tiers, then 50 coins for the last.
        pm.AddCrystal(14500);
        pm.AddCoin(50);
        // Each pass reopens the window from the room's button, then upgrades on the window object
        // found earlier. The 500 + 14500 crystals cover 5000 + 10000 exactly, and the 50 coins pay
        // for the last tier, leaving both at 0.
        for (int i = 0; i < 3; i++)
        {
            Click(room, "LayerFront/Content/WeaponPanel/UpgradeButton");
            Click(window, "Content/UpgradeButton");
        }
        Assert.Equal((GunType.Gun5, 0, 0), (pm.GetGun(RangerType.Tako), pm.Crystals, pm.Coins));
        // At Gun5 the room hides its upgrade button.
        Assert.False(room.transform.Find("LayerFront/Content/WeaponPanel/UpgradeButton").gameObject.activeSelf);
        Assert.Empty(EngineLoop.errors);
    }

    static string Message() { return Text(Object.FindObjectOfType<MessageWindow>().gameObject, "Content/MessageText"); }

    /// <summary>The squad room scene: the menu's named children, the gun parents, and the prefabs it loads.</summary>
    static GameObject SquadRoom()
    {
        // These are the objects SquadRoom looks up by name in the scene, plus one gun prefab per
        // GunType with a MeshFilter and MeshRenderer added.
        new GameObject("SoundManager").AddComponent<SoundManager>();
        new GameObject("DisplayGunParent");
        new GameObject("UpgradeGunParent");
        foreach (GunType g in Enum.GetValues(typeof(GunType)))
        {
            GameObject gun = Prefab("Prefabs/Gun/" + g + "/" + g);
            gun.AddComponent<MeshFilter>();
            gun.AddComponent<MeshRenderer>();
        }
        GameObject tako = Prefab("Prefabs/SquadRoom/Tako");
        foreach (string p in new[] { "Shadow", "RangerFX" }) At<Transform>(tako, p);
        foreach (string p in new[] { "Normal", "Super" }) At<Animation>(tako, p);
        foreach (string p in new[] { "Normal/FaceTako", "Super/FaceTako" }) At<MeshRenderer>(tako, p);
        foreach (string p in new[] { "ChargeFX", "xMagicCircleFX", "xMagicCircleSubFX", "xShellFX", "xHenshinFX" }) At<ParticleSystem>(tako, p);
        At<ParticleEmitter>(tako, "xGatherEnergyFX");
        At<UnscaledParticleEmitter>(tako, "xGatherEnergyFX");
        tako.AddComponent<SquadRoomRanger>();
        GameObject upgrade = Window<UpgradeGunWindow>("UpgradeGunWindow", "Content/UpgradeButton");
        foreach (string t in new[] { "NameText", "UpgradeLabel/BeforeText", "UpgradeLabel/AfterText", "PriceLabel/Text" }) At<Text>(upgrade, "Content/" + t);
        At<Image>(upgrade, "Content/PriceLabel/Image");
        CoinPanel(Prefab("Prefabs/uGUI/CrystalCoinPanel"));

        var room = new GameObject("SquadRoom");
        foreach (string b in new[] { "LayerBack/Content/HenshinButton", "LayerBack/Content/BaseStatusPanel/PointPanel/AddButton",
            "LayerBack/Content/SquadPanel/PointPanel/AddButton", "LayerFront/BottomLeftPanel/BackButton", "LayerFront/NavigationPanel/ButtonPanel/Tako",
            "LayerFront/Content/WeaponPanel/UpgradeButton", "LayerFront/Content/SkillPanel/UpgradeButton" })
            At<Button>(room, b);
        foreach (string i in new[] { "LayerBack/Content/HenshinButton/Icon", "LayerBack/Content/NameLevelPanel/NameImage" }) At<Image>(room, i);
        foreach (string t in new[] { "NameLevelPanel/LevelText", "StatusPointPanel/Text", "BaseStatusPanel/HPLabel/Text", "BaseStatusPanel/ATKLabel/Text",
            "BaseStatusPanel/DEFLabel/Text", "BaseStatusPanel/SPDLabel/Text", "BaseStatusPanel/PointPanel/Text", "SquadPanel/PowerLabel/Text",
            "SquadPanel/TimeLabel/Text", "SquadPanel/PointPanel/Text" })
            At<Text>(room, "LayerBack/Content/" + t).text = "0";
        // Added only after all named children exist, so its lookups find them; the frame lets it
        // start.
        room.AddComponent<SquadRoom>();
        EngineLoop.Frame();
        return room;
    }
}
