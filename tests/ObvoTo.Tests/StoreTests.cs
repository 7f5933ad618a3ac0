/*
 * Exercises the crystal store and ranger renting through the game's window components on
 * hand-built prefabs. Kids and Window make bare children whose component is picked from the end of
 * each path name. Ui sets up the UIManager, layers and message window that every test needs.
 * BillingStore.Paid is static and decides whether a purchase succeeds, so Dispose resets it. The
 * buying test checks that a paid purchase credits 500 crystals once and survives a restart. The
 * renting test checks that a rented ranger is charged only at Go, and that an owned ranger costs
 * nothing.
 */
using Billing;

/// <summary>
/// Buying crystals from the store (J21) and renting a ranger with crystals when the store can't sell it (J15).
/// </summary>
public class StoreTests : EngineTest
{
    /// <summary>Adds bare children at the paths, each with the component its name asks for.</summary>
    static GameObject Kids(GameObject root, params string[] paths)
    {
        foreach (string path in paths)
        {
            GameObject t = At<Transform>(root, path).gameObject;
            // The checks run in this order; a path that ends in none of these names, such as
            // Content or StarPanel, keeps only its Transform.
            if (path.EndsWith("Text") || path.EndsWith("Label")) t.AddComponent<Text>();
            else if (path.EndsWith("Button")) t.AddComponent<Button>();
            else if (path.EndsWith("Image") || path.EndsWith("Icon")) t.AddComponent<Image>();
        }
        return root;
    }

    static GameObject Window<T>(string name, params string[] kids) where T : Component
    {
        // Every window gets Content, TitleText and CloseButton after its own kids, so the suffix
        // rule gives the title a Text and the close button a Button.
        GameObject w = Kids(Prefab("Prefabs/uGUI/Window/" + name), kids.Concat(new[] { "Content", "TitleText", "CloseButton" }).ToArray());
        w.AddComponent<T>();
        return w;
    }

    /// <summary>The persistent UIManager with its EventSystem, a UIHelper, and the popup prefabs.</summary>
    static void Ui()
    {
        // The EventSystem child is made before UIManager is added, so it already exists when the
        // component is added.
        Kids(new GameObject("UIManager"), "EventSystem").AddComponent<UIManager>();
        new GameObject("UIHelper").AddComponent<UIHelper>();
        Prefab("Prefabs/uGUI/Window/PopupLayer");
        Prefab("Prefabs/uGUI/Window/WindowLayer");
        Window<ORMessageWindow>("MessageWindow", "Content/MessageText");
    }

    static string Message() { return Object.FindObjectOfType<MessageWindow>().GetContent<Text>("MessageText").text; }

    /// <summary>Only a test sets the store to paid; every test ends unpaid.</summary>
    public override void Dispose()
    {
        // Paid is static and outlives the test, so it is reset here.
        BillingStore.Paid = false;
        base.Dispose();
    }

    [Fact]
    public void BuyingCrystalsCreditsAPaidAnswerOnceAndAnUnpaidOneNothing()
    {
        Ui();
        Window<BuyCrystalWindow>("BuyCrystalWindow", Enumerable.Range(0, 4).SelectMany(i =>
            new[] { "NameText", "DescText", "PriceText", "BuyButton" }.Select(k => "Content/ScrollRect/Content/Row" + i + "/" + k)).ToArray());
        // As the shop scene holds it.
        CrystalCoinPanel panel = CoinPanel(new GameObject("CrystalCoinPanel"));
        // Shown as the shop scene would show it, so its BuyCrystalButton opens the
        // BuyCrystalWindow found next.
        panel.Show();
        Click(panel, "BuyCrystalButton");
        var window = Object.FindObjectOfType<BuyCrystalWindow>();
        // The store is unpaid, so the first row's purchase fails and no crystals are added.
        Click(window, "Content/ScrollRect/Content/Row0/BuyButton");
        EngineLoop.Run(5);
        Assert.Equal("Purchase Failed.", Message());
        Assert.Equal(0, PersonalManager.Instance.Crystals);

        // Set before closing the message, which brings the buy window back for the second try.
        BillingStore.Paid = true;
        Click(Object.FindObjectOfType<ORMessageWindow>(), "CloseButton");
        EngineLoop.Run(10);
        Assert.True(window.IsVisible, "the buy window reopens after the message");
        Click(window, "Content/ScrollRect/Content/Row0/BuyButton");
        EngineLoop.Run(10);
        Assert.Equal("Purchase Success.", Message());
        // Row 0 credits 500, also shown in the panel's label; the check after Restart shows it was
        // saved.
        Assert.Equal(500, PersonalManager.Instance.Crystals);
        Assert.Equal("500", Text(panel, "CrystalLabel/Text"));
        Restart();
        Assert.Equal(500, PersonalManager.Instance.Crystals);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void RentingARangerTheStoreCantSellChargesItsCrystalsAtGo()
    {
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        Ui();
        CoinPanel(Prefab("Prefabs/uGUI/CrystalCoinPanel"));
        PersonalManager pm = PersonalManager.Instance;
        // Records the Park boss as beaten and gives 600 crystals, which is enough for one 500 rent
        // but not two.
        pm.FinishBoss(StageType.Park, true, 3, 0);
        pm.AddCrystal(600);
        Window<LevelWindow>("LevelWindow", "Content/MissionPanel/MissionText", "Content/RecordPanel/ScoreText", "Content/RecordPanel/Label",
            "Content/RangerPanel/NameImage", "Content/RangerPanel/LevelText", "Content/RangerPanel/ChangeButton/LockImage",
            "Content/RangerPanel/ChangeButton", "Content/GoButton", "Content/InventoryPanel");
        Kids(Prefab("Prefabs/uGUI/Button/MenuInventoryButton"), "DefaultIcon", "Icon", "CountPanel/CountText").AddComponent<Button>();
        Prefab("Prefabs/uGUI/Button/AddInventoryButton").AddComponent<Button>();
        foreach (RangerType r in System.Enum.GetValues(typeof(RangerType))) Prefab("Prefabs/Plain" + r);
        Window<ChangeRangerWindow>("ChangeRangerWindow", Enumerable.Range(0, 4).SelectMany(i => new[] { "NameImage", "LevelText",
            "InfoPanel/InfoText", "InfoPanel/CrystalIcon", "SelectButton" }.Select(k => "Content/Item" + i + "/" + k)).ToArray());
        Window<BuyRangerWindow>("BuyRangerWindow", "Content/OfferText", "Content/UnlockRangerText", "Content/UnlockAllText",
            "Content/BuyRangerButton", "Content/BuyAllButton", "Content/UseCrystalButton");
        Window<RangerChangedWindow>("RangerChangedWindow", "Content/ChangedText", "Content/SpendPanel/Panel/CrystalText", "Content/OKButton");
        // LevelSelection builds its grid from these private serialized fields: the grid panel
        // prefab, the level button prefab, and a count of 8 buttons.
        var levelButton = Kids(Prefab("Level/LevelButton"), "Text", "StarPanel").AddComponent<LevelButton>();
        var grid = Prefab("Level/GridPanel").AddComponent<GridPanel>();
        grid.gameObject.AddComponent<HorizontalAnimator>();
        Serialized(grid, "buttonPrefab", levelButton);
        var selection = new GameObject("Content");
        selection.transform.SetParent(new GameObject("LevelSelection").transform, false);
        var levels = selection.AddComponent<LevelSelection>();
        Serialized(levels, "gridPanelPrefab", grid);
        Serialized(levels, "buttonCount", 8);

        // Opening the Canyon panel and invoking the first level button brings up the LevelWindow.
        levels.UpdatePanel(StageType.Canyon);
        EngineLoop.Run(5);
        levels.GetComponentInChildren<LevelButton>().GetComponent<Button>().onClick.Invoke();
        var levelWindow = Object.FindObjectOfType<LevelWindow>();
        Click(levelWindow, "Content/RangerPanel/ChangeButton");
        EngineLoop.Run(5);
        // Canyon level 1 defaults to Towa, so the first listed ranger is Tako, rented for 500 there.
        Click(Object.FindObjectOfType<ChangeRangerWindow>(), "Content/Item0/SelectButton");
        var offer = Object.FindObjectOfType<BuyRangerWindow>();
        // Buying from the store fails here, which leaves the offer open for the crystal route.
        Click(offer, "Content/BuyRangerButton");
        Assert.Equal("Purchase Failed.\nPlease try again later.", Message());
        Click(Object.FindObjectOfType<ORMessageWindow>(), "CloseButton");
        EngineLoop.Run(10);
        // Choosing crystals shows the 500 price in the changed window but charges nothing yet, so
        // the balance is still 600.
        Click(offer, "Content/UseCrystalButton");
        var changed = Object.FindObjectOfType<RangerChangedWindow>();
        Assert.Equal("500", changed.transform.Find("Content/SpendPanel/Panel/CrystalText").GetComponent<Text>().text);
        Assert.Equal(600, pm.Crystals);

        Click(changed, "Content/OKButton");
        EngineLoop.Run(20);
        Assert.True(levelWindow.IsVisible, "closing the change reopens the level window");
        // Closing another ranger's offer keeps the rented ranger's pending price.
        Click(levelWindow, "Content/RangerPanel/ChangeButton");
        EngineLoop.Run(5);
        var rangers = Object.FindObjectOfType<ChangeRangerWindow>();
        // Item2 opens another ranger's offer, which is closed without paying, and then the ranger
        // list is closed too.
        Click(rangers, "Content/Item2/SelectButton");
        Click(offer, "CloseButton");
        Click(rangers, "CloseButton");
        EngineLoop.Run(20);
        // Go charges the pending rent (600 - 500 = 100), brings energy down to 4 and counts one
        // crystal rent. Tako stays locked, because renting does not unlock.
        Click(levelWindow, "Content/GoButton");
        Assert.Equal(100, pm.Crystals);
        Assert.Equal(4, pm.Energy);
        Assert.False(pm.IsRangerUnlocked(RangerType.Tako));
        Assert.Equal(1, pm.UseRangerCrystalCount);

        // An owned ranger is kept for free, also after another's rent couldn't be paid.
        pm.UnlockRanger(RangerType.Pinat);
        EngineLoop.Run(20);
        levels.GetComponentInChildren<LevelButton>().GetComponent<Button>().onClick.Invoke();
        Click(levelWindow, "Content/RangerPanel/ChangeButton");
        EngineLoop.Run(5);
        // Item1 is the now-owned Pinat, which goes straight to the changed window with no offer.
        Click(rangers, "Content/Item1/SelectButton");
        Click(changed, "Content/OKButton");
        EngineLoop.Run(20);
        Click(levelWindow, "Content/RangerPanel/ChangeButton");
        EngineLoop.Run(5);
        Click(rangers, "Content/Item2/SelectButton");
        // 100 crystals can't pay the other ranger's rent, so it is refused. Go then charges
        // nothing more, and only energy drops, to 3.
        Click(offer, "Content/UseCrystalButton");
        Assert.Equal("You don't have enough crystals!", Message());
        Click(Object.FindObjectOfType<ORMessageWindow>(), "CloseButton");
        Click(rangers, "CloseButton");
        EngineLoop.Run(20);
        Click(levelWindow, "Content/GoButton");
        Assert.Equal((100, 3), (pm.Crystals, pm.Energy));
        Assert.Empty(EngineLoop.errors);
    }
}
