/*
 * Tests the saved profile through PersonalManager and the screens that change it: the daily gift
 * window, the achievement menu, and level and boss completion. Several steps call Restart, so only
 * what was saved is read back. LastChecked rewrites DailyGiftWindow's static last-checked date,
 * and GiftWindow builds and registers the gift window with its box layer and gift models.
 * AchievementMenu builds the menu scene whose rows a test clicks, and Message reads the shown
 * MessageWindow's text.
 */
using System;
using Object = UnityEngine.Object;
using static StartTests;

/// <summary>
/// The saved profile through what changes it: the daily gift (J23), achievements (J25), and a stage's bosses
/// opening when its last level is finished.
/// </summary>
public class ProfileTests : EngineTest
{
    [Fact]
    public void TheDailyGiftOpensTodaysBoxOnTheNextDayAndAfterAGap()
    {
        PersonalManager pm = PersonalManager.Instance;
        // Clearing the date to -1, 0, 0 makes the window read it from the profile on its first
        // show, so the first case opens day 0.
        LastChecked(null);
        DailyGiftWindow window = GiftWindow();

        // Each case gives the days since the last check, the slot that should open and its gift.
        // The track moves on by the days that have passed, so after slot 1 a four-day gap opens
        // slot 1 + 4 = 5.
        foreach (var (daysAgo, today, gift) in new[] { (0, 0, ItemType.Strawberry), (1, 1, ItemType.Carrot), (4, 5, ItemType.Candy) })
        {
            // The day-0 case keeps the date the first show stored, and later cases move that date
            // back.
            if (daysAgo > 0) LastChecked(DateTime.Today.AddDays(-daysAgo));
            UIManager.ShowWindow(window);
            Button button = window.transform.Find("Content/NormalGift/" + today).GetComponent<Button>();
            Assert.True(button.enabled && button.interactable);
            // Claiming opens the box layer, and the Open button runs its 40-frame animation before
            // the gift message is read.
            button.onClick.Invoke();
            Click(GameObject.Find("OpenBoxLayer(Clone)"), "MessagePanel/OpenButton");
            EngineLoop.Run(40);
            Assert.Equal("You got " + UIManager.GetItemName(gift) + "!", Text(GameObject.Find("OpenBoxLayer(Clone)"), "MessagePanel/Text"));
            // A single mouse press closes the layer, after which the slot reads Claimed.
            Input.mouseButtonsDown[0] = true;
            EngineLoop.Frame();
            Input.mouseButtonsDown[0] = false;
            Assert.Equal("Claimed", Text(window.gameObject, "Content/NormalGift/" + today + "/Text"));
            Click(window.gameObject, "CloseButton");
            EngineLoop.Run(10);
        }
        // Claimed slots 0, 1 and 5 read 1, skipped slots 2 to 4 stay 0, and slot 6 reads -1.
        Assert.Equal(new[] { 1, 1, 0, 0, 0, 1, -1 }, pm.GetNormalGiftStates().Take(7));
        Assert.Equal(0, pm.GetSpecialGiftStates()[0]);
        // A skipped slot cannot be claimed afterwards.
        Assert.False(window.transform.Find("Content/NormalGift/3").GetComponent<Button>().interactable);
        Assert.Equal(3, pm.DailyClaimed);
        // Storage holds the three gifts in claim order, and DailyClaimed counts three claims.
        Assert.Equal(new[] { ItemType.Strawberry, ItemType.Carrot, ItemType.Candy }, pm.GetStorageItems().Select(i => i.Type));

        // A stored date later than today (the clock set back) opens no new day.
        LastChecked(new DateTime(DateTime.Today.Year + 1, 1, 1));
        UIManager.ShowWindow(window);
        EngineLoop.Run(10);
        // The track stays on day 5.
        Assert.Equal(5, pm.DailyDay);
        Click(window.gameObject, "CloseButton");
        EngineLoop.Run(10);

        // Past the 20th day the track starts again, every gift hidden but today's.
        LastChecked(DateTime.Today.AddDays(-15));
        UIManager.ShowWindow(window);
        Assert.Equal(new[] { 0, -1 }, pm.GetNormalGiftStates().Take(2));
        Assert.Equal((0, -2), (pm.DailyDay, pm.GetSpecialGiftStates()[0]));
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void AnAchievementUnlocksInItsSceneAndOnlyItsRewardIsClaimedOnce()
    {
        new GameObject("SoundManager").AddComponent<SoundManager>();
        PersonalManager pm = PersonalManager.Instance;
        int told = 0;
        // told counts each unlock the manager announces.
        AchievementManager.Instance.OnNewAchievement += a => told++;
        // Spent as the shop spends.
        pm.AddCrystal(6000);
        pm.AddCoin(1);
        pm.UseCrystalsInShop(5001);
        pm.UseCoins(1);
        // Loading the shop scene checks the spending: two achievements unlock, 13 and 16, both
        // reading 0, while 14 and 15 stay at -1.
        Application.LoadLevel((int)Level.GachaShop);
        EngineLoop.Frame();
        Assert.Equal(2, told);
        Assert.Equal(new[] { 0, -1, -1, 0 }, pm.GetAchievementStates().Skip(13).Take(4));

        Transform rows = AchievementMenu();
        // Claiming row 13 pays its one-coin reward and sets its state to 1.
        Click(rows.GetChild(13).gameObject, "ClaimPanel/ClaimButton");
        Assert.Equal("You get 1 Coin", Message());
        Application.LoadLevel("MainMenu");
        EngineLoop.Frame();
        // After Restart the profile is read back: 1 coin from the reward, 13 claimed at 1 and 16
        // still 0. The claimed row loses its ClaimPanel and the unclaimed row keeps it.
        Restart();
        new GameObject("SoundManager").AddComponent<SoundManager>();
        rows = AchievementMenu();
        pm = PersonalManager.Instance;
        Assert.Equal((1, 1, 0), (pm.Coins, pm.GetAchievementStates()[13], pm.GetAchievementStates()[16]));
        Assert.Null(rows.GetChild(13).Find("ClaimPanel"));
        Assert.NotNull(rows.GetChild(16).Find("ClaimPanel"));
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void FinishingAStagesLastLevelOpensItsBossesAndItsNormalBossTheNextStage()
    {
        PersonalManager pm = PersonalManager.Instance;
        // Finishing levels 0 to 18 opens slot 19, so 20 level states exist, while both bosses stay
        // at -2.
        for (int i = 0; i < 19; i++) pm.FinishLevel(StageType.Park, i, 3, 900);
        Assert.Equal(new[] { -2, -2 }, pm.GetBossStates(StageType.Park));
        Assert.Equal(0, pm.GetLastUnlockedBoss(StageType.Park));
        Assert.Equal(20, pm.GetUnlockedLevelStates(StageType.Park).Length);

        // As GameManager saves a won level; a poorer replay keeps the best.
        pm.FinishLevel(StageType.Park, 19, 2, 700);
        pm.FinishLevel(StageType.Park, 19, 1, 500);
        // Save and Restart check what was written: finishing level 19 moves both bosses to -1, and
        // level 19 keeps the 2 stars and 700 points of its better run.
        pm.Save();
        Restart();
        pm = PersonalManager.Instance;
        Assert.Equal(new[] { -1, -1 }, pm.GetBossStates(StageType.Park));
        Assert.Equal(-2, pm.GetLastUnlockedBoss(StageType.Park));
        Assert.Equal((2, 700), (pm.GetUnlockedLevelStates(StageType.Park)[19], pm.GetLevelBestScore(StageType.Park, 19)));
        // The next stage stays locked until the boss is finished.
        Assert.False(pm.IsStageUnlocked(StageType.Canyon));

        // After FinishBoss the first boss reads 1, and Canyon becomes the last unlocked stage.
        pm.FinishBoss(StageType.Park, true, 1, 400);
        Assert.Equal(new[] { 1, -1 }, pm.GetBossStates(StageType.Park));
        Assert.Equal(StageType.Canyon, pm.GetLastUnlockedStage());
    }

    static string Message() { return Text(Object.FindObjectOfType<MessageWindow>().gameObject, "Content/MessageText"); }

    /// <summary>DailyGiftWindow keeps the date it last checked in statics that outlive a restart, read from the
    /// profile once per run (null: not read yet).</summary>
    static void LastChecked(DateTime? day)
    {
        // A null day writes -1, 0, 0 into lastYear, lastMonth and lastDay, and a date writes its
        // year, month and day.
        foreach (var (f, v) in new[] { ("lastYear", day?.Year ?? -1), ("lastMonth", day?.Month ?? 0), ("lastDay", day?.Day ?? 0) })
            Serialized(typeof(DailyGiftWindow), f, v);
    }

    /// <summary>The gift window as NMainMenu makes it, with the box layer and the models its boxes load.</summary>
    static DailyGiftWindow GiftWindow()
    {
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        GameObject layer = Prefab("Prefabs/uGUI/OpenBoxLayer");
        layer.AddComponent<Canvas>();
        foreach (string b in new[] { "OpenButton", "CancelButton" }) At<Button>(layer, "MessagePanel/" + b);
        At<Text>(layer, "MessagePanel/Text");
        GameObject box = Prefab("Prefabs/Display/Boxes/GiftBox");
        box.AddComponent<MysteriousBox>();
        box.AddComponent<Animation>();
        At<MeshRenderer>(box, "BoxKado");
        // These are models for the three gifts the daily test claims.
        foreach (ItemType t in new[] { ItemType.Strawberry, ItemType.Carrot, ItemType.Candy })
            Prefab("Prefabs/Display/RecoveryItems/" + t).AddComponent<DisplayModel>();
        GameObject prefab = Window<DailyGiftWindow>("DailyGiftWindow", "Content/ClaimButton", "Content/RewardButton");
        At<Transform>(prefab, "Content/RewardButton/Overlay");
        for (int i = 0; i < 24; i++)
        {
            // There are 24 slots: i from 0 to 19 is the normal track and i from 20 to 23 becomes
            // SpecialGift/0 to 3, so i = 21 gives "Content/SpecialGift/1".
            string gift = i < 20 ? "Content/NormalGift/" + i : "Content/SpecialGift/" + (i - 20);
            At<Button>(prefab, gift);
            At<Image>(prefab, gift + "/Icon");
            At<Text>(prefab, gift + "/Text");
        }
        // The window is instantiated from the prefab and registered, so UIManager.ShowWindow can
        // show it again on each case.
        var window = UIManager.CreateUI("Window/DailyGiftWindow").GetComponent<DailyGiftWindow>();
        UIManager.RegisterWindow(window);
        return window;
    }

    /// <summary>The achievement menu scene with its named children and the row prefabs it loads.</summary>
    static Transform AchievementMenu()
    {
        GameObject locked = Prefab("Prefabs/uGUI/AchievementPanelLocked"), unlocked = Prefab("Prefabs/uGUI/AchievementPanelUnlocked");
        foreach (string t in new[] { "Reward/Panel/Text", "DescText" }) At<Text>(locked, t);
        At<Image>(locked, "Reward/Panel/Image");
        foreach (string t in new[] { "UnlockedPanel/TitleText", "UnlockedPanel/DescText", "ClaimPanel/Reward/Text" }) At<Text>(unlocked, t);
        foreach (string i in new[] { "Image", "ClaimPanel/Reward/Image" }) At<Image>(unlocked, i);
        At<Button>(unlocked, "ClaimPanel/ClaimButton");
        Window<ORMessageWindow>("MessageWindow");
        var menu = new GameObject("AchievementMenu");
        foreach (string b in new[] { "BottomLeftPanel/BackButton", "NavigationPanel/ButtonPanel/GooglePlayGameButton" }) At<Button>(menu, b);
        Transform rows = At<Transform>(menu, "ContentPanel/Content");
        menu.AddComponent<AchievementMenu>();
        // The menu builds its rows from the locked and unlocked row prefabs, and two frames let
        // that run before the rows are returned.
        EngineLoop.Run(2);
        return rows;
    }
}
