using System.Collections.Generic;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

/// <summary>
/// What the player does inside a level through its HUD: items, pause, the victory window's continue, and the
/// notification feed.
/// </summary>
public class LevelJobTests : LevelScene
{
    [Fact]
    public void InventorySlotsHealAndFillTheSpecialBarAndPickupsGoToTheInventoryThenToStorage()
    {
        pm.AddStorageItem(ItemType.Strawberry, 1);
        pm.AddStorageItem(ItemType.Candy, 5);
        Inventory.Instance.Set(0, new Item(ItemType.Strawberry, 1));
        Inventory.Instance.Set(1, new Item(ItemType.Candy, 5));
        GameManager gm = Started(3);
        OwnRanger ranger = gm.Character;
        ranger.GetComponent<Damageable>().ApplyDamage(null, 1000, AttackType.None);
        int hp = ranger.Health, sp = ranger.SpecialPoint;
        Transform slots = gm.PlayGUI.transform.Find("Control/InventoryPanel(Clone)");
        slots.Find("Slot0").GetComponent<Button>().onClick.Invoke();
        slots.Find("Slot1").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(new[] { hp + 250, sp + 50 }, new[] { ranger.Health, ranger.SpecialPoint });
        Assert.Equal(new[] { 0, 4 }, pm.GetInventoryItems().Take(2).Select(i => i.Quantity));
        Assert.Equal(2, pm.ItemsUsed);
        Assert.False(slots.Find("Slot0").gameObject.activeSelf);

        // Six strawberries: the empty slot takes a stack of five, the last one goes to storage.
        ItemManager.Instance.SpawnItem(ItemType.Strawberry, ranger.Position, 6);
        EngineLoop.Run(30);
        Assert.Equal(new[] { 5, 4 }, pm.GetInventoryItems().Take(2).Select(i => i.Quantity));
        Assert.Equal(1, pm.GetStorageItems().Single(i => i.Type == ItemType.Strawberry).Quantity);
        Assert.True(slots.Find("Slot0").gameObject.activeSelf);
    }

    [Fact]
    public void PauseWindowResumesAndItsBackButtonLeavesTheLevelForTheMainMenu()
    {
        GameManager gm = Started(3);
        Control(gm, "PauseButton").onClick.Invoke();
        EngineLoop.Run(30);
        ORWindow pause = Object.FindObjectOfType<ORWindow>();
        Assert.True(pause.IsVisible);
        Assert.Equal(0f, Time.timeScale);
        pause.transform.Find("Content/ResumeButton").GetComponent<Button>().onClick.Invoke();
        EngineLoop.Run(30);
        Assert.False(pause.IsVisible);
        Assert.Equal(1f, Time.timeScale);

        // Chat switched off and on again keeps a timed line; a closed line stays closed.
        GameObject chat = UIManager.GetChatManager().gameObject;
        gm.PlayGUI.ShowChat(gm.Character, "Hi", 3f);
        EngineLoop.Run(1);
        GameManager.ShowComicBaloon(false);
        EngineLoop.Run(1);
        GameManager.ShowComicBaloon(true);
        Assert.Contains(chat.GetComponentsInChildren<ObvoTo.UI.ChatBox>(true), b => b.Visible && b.Speaker == gm.Character);
        gm.PlayGUI.CloseChat(gm.Character);
        EngineLoop.Run(1);
        GameManager.ShowComicBaloon(true);
        Assert.DoesNotContain(chat.GetComponentsInChildren<ObvoTo.UI.ChatBox>(true), b => b.Visible && b.Speaker == gm.Character);

        Back();
        EngineLoop.Run(30);
        Assert.True(pause.IsVisible);
        pause.transform.Find("Content/BackButton").GetComponent<Button>().onClick.Invoke();
        EngineLoop.Run(300, () => loaded != null);
        Assert.Equal("MainMenu", loaded);
        Assert.Equal(5, pm.Energy); // no refund for a level left unfinished
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void ContinueAfterAWinRefundsAnEnergyAndAddsTheRunToTheProfile()
    {
        GameManager gm = Started(19); // 30 crystals to collect
        ItemManager.Instance.SpawnItem(CrystalColor.Red, gm.Character.Position, 30);
        Transform next = null;
        EngineLoop.Run(1500, () => (next = Object.FindObjectOfType<VictoryWindow>()?.transform.Find("Content/ContinueButton")) != null
            && next.gameObject.activeInHierarchy);
        // No damage taken: a count of 0 still shows its full score once the counting ends.
        Transform content = next.parent;
        EngineLoop.Run(300, () => Text(content, "Rank/Text") != "" && next.gameObject.activeInHierarchy);
        Assert.Equal(("0", "100"), (Text(content, "DamageReceived/ValueText"), Text(content, "DamageReceived/ScoreText")));
        next.GetComponent<Button>().onClick.Invoke();
        EngineLoop.Run(300, () => loaded != null);
        Assert.Equal("MainMenu", loaded);
        Assert.Equal(5 + 1, pm.Energy);
        Assert.Equal(30, pm.Crystals);
        // The energy app's pool got the refund too: after using one it is still full, so nothing regenerates.
        EnergyManager.UseEnergy();
        Assert.Equal(0, EnergyManager.Seconds);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void FeedShowsTheWaveStartedAnEmptyGunAndTheXPGained()
    {
        GameManager gm = Started(3); // a ClearWave level with punch and gun
        var shown = new HashSet<string>();
        Transform feed = gm.PlayGUI.transform.Find("HUD/NotificationPanel");
        Control(gm, "BottomRightPanel/SwapWeaponButton").onClick.Invoke();
        var press = new PointerEventData();
        gm.PlayGUI.GunJoystick.OnPointerDown(press);
        gm.PlayGUI.GunJoystick.GetComponent<RepeatAdapter>().OnPointerDown(press);
        EngineLoop.Run(10);
        gm.PlayGUI.GunJoystick.GetComponent<RepeatAdapter>().OnPointerUp(press);
        EngineLoop.Run(300, () =>
        {
            Kill(gm, 1);
            foreach (Text t in feed.gameObject.GetComponentsInChildren<Text>(false)) shown.Add(t.text);
            return false;
        });
        Assert.Contains("Wave 1 Started", shown);
        Assert.Contains("Run Out of Ammo", shown);
        Assert.Contains(shown, s => s.EndsWith("XP Gained"));
    }

    /// <summary>A park level, run until its first wave is out.</summary>
    GameManager Started(int level)
    {
        GameManager.SetNormalGame(StageType.Park, level);
        GameManager gm = Level();
        EngineLoop.Run(150, () => gm.EnemyCount > 0 || level == 19 && Time.time > 3);
        return gm;
    }
}
