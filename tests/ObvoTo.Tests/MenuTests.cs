/*
 * Builds a bare main menu by hand and drives it the way a player would: clicks, direct handler
 * calls and runs of EngineLoop frames. After each step the tests check the shown texts, the
 * message window, the PersonalManager profile and the name of the scene the game asked to load.
 * MainMenu keeps the "Menu" object inactive while it adds children along slash paths and attaches
 * components, and activates it only at the end. OpenLevel goes on from that menu to the Park level
 * selection and the level window. StorageAssets and LevelWindowAssets register the prefabs those
 * windows instantiate, so they must run before the clicks that open them.
 */
using System;
using Billing;
using ObvoTo.Networking.Bluetooth;
using static StartTests;

/// <summary>
/// The main menu (J2), choosing a level and starting it (J3), and filling or buying inventory slots in the level
/// window (J16), through NMainMenu in a bare "MainMenu" scene.
/// </summary>
public class MenuTests : EngineTest
{
    [Fact]
    public void TheMenuShowsTheUnlockedStagesAndRefusesALockedOne()
    {
        PersonalManager pm = PersonalManager.Instance;
        // Eight Park levels at 3 stars and 100 points each give the values checked on panel 3:
        // score 8 × 100 = 800, stars 8 × 3 = 24 of 66, and 8 of 22 levels, about 36.4%, shown as
        // 36%.
        for (int i = 0; i < 8; i++) pm.FinishLevel(StageType.Park, i, 3, 100);
        pm.HighScoreTrainingGround = 1234;
        GameSettings.NewAlmanac = true;
        GameObject menu = MainMenu().gameObject;
        EngineLoop.Run(90);

        Transform stages = menu.transform.Find("StageSelection/StageView/Content");
        // MainMenu hides panels 1 and 2 at setup, so true here means the menu turned them on from
        // the profile; panels 4 and 5 stay off.
        Assert.Equal(new[] { true, true, true, true, false, false, true }, Enumerable.Range(0, 7).Select(i => stages.GetChild(i).gameObject.activeSelf));
        Assert.Equal("0%", Text(stages, "0/Progress/Value"));
        Assert.Equal("1234", Text(stages, "1/Progress/Value"));
        Assert.Equal("0/0", Text(stages, "2/Progress/Value"));
        Assert.Equal(("800", "8/22", "24/66", "36%"),
            (Text(stages, "3/Score/Value"), Text(stages, "3/Level/Value"), Text(stages, "3/Stars/Value"), Text(stages, "3/Progress/Value")));
        // The setup turns every navigation overlay off, so this one being active comes from
        // GameSettings.NewAlmanac.
        Assert.True(menu.transform.Find("StageSelection/NavigationPanel/ButtonPanel/AlmanacButton/Overlay").gameObject.activeSelf);

        // The handler is called directly, without any locked button being clicked.
        menu.GetComponent<NMainMenu>().OnLockedButtonClicked();
        Assert.Equal("Stage Locked!", Message().Title);
        Assert.Equal("Complete Stage: Park first before continuing to the next stage.", MessageText());
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void GoIsRefusedWithoutEnergyAndWithEnergySpendsOneAndLoadsTheLevel()
    {
        PersonalManager pm = PersonalManager.Instance;
        while (pm.Energy > 0) pm.UseEnergy();
        string loaded = null;
        // Loads are caught by name, so the test can assert on what the game asked for.
        EngineLoop.sceneLoading = (index, name) => loaded = name;
        GameObject window = OpenLevel();
        Assert.Equal("Park - Level 1", window.GetComponent<LevelWindow>().Title);

        Click(window.transform, "Content/GoButton");
        Assert.Equal("You don't have enough energy.", MessageText());
        // The extra frames show that the refusal is final and no load starts late.
        EngineLoop.Run(30);
        Assert.Null(loaded);

        pm.AddEnergy(1);
        Click(window.transform, "Content/GoButton");
        EngineLoop.Run(300, () => loaded != null);
        Assert.Equal("ParkLevel1", loaded);
        Assert.Equal(0, pm.Energy);
        // Spending the last energy also drains the energy app's pool, so its regeneration timer is
        // running.
        Assert.True(EnergyManager.Seconds > 0, "the energy app's pool is below full and regenerates");
        EngineLoop.Run(5);
        Transform gate = GameObject.Find("UIManager/LoadingGate/MonitorPanel").transform;
        // After the load, the loading gate shows the level title and its mission line.
        Assert.Equal(("Park - Level 1", "- Clear all 1 waves"), (Text(gate, "TitleText"), Text(gate, "ContentText")));
        Assert.True(gate.Find("TaptoContinue").gameObject.activeSelf);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void AStoredItemFillsASlotAndOnlyAPaidPurchaseAddsOne()
    {
        PersonalManager pm = PersonalManager.Instance;
        pm.AddStorageItem(ItemType.Strawberry, 3);
        // Clears the static Inventory so that it is rebuilt from the profile now holding the
        // strawberries, as in LevelScene's constructor.
        Serialized(typeof(Inventory), "instance", null);
        Transform slots = OpenLevel().transform.Find("Content/InventoryPanel");
        // Registered before the slot click below, because the storage and buy windows are made
        // from these prefabs.
        StorageAssets();

        Click(slots, "MenuInventoryButton(Clone)");
        EngineLoop.Run(60);
        // Picking the only storage entry moves all three strawberries into the first slot and
        // empties storage.
        Click(GameObject.Find("StorageWindow(Clone)").transform, "Content/Mask/ContentPane/StorageGridPanel(Clone)/StorageButton(Clone)");
        Assert.Empty(pm.GetStorageItems());
        Item slot = pm.GetInventoryItems()[0];
        Assert.Equal((ItemType.Strawberry, 3), (slot.Type, slot.Quantity));
        Assert.Equal("3", Text(slots, "MenuInventoryButton(Clone)/CountPanel/CountText"));

        Click(slots, "AddInventoryButton(Clone)");
        EngineLoop.Run(60);
        Button buyNext = GameObject.Find("BuyInventorySlotWindow(Clone)").transform.Find("Content/ScrollRect/Content/SlotPanel/BuyButton").GetComponent<Button>();
        buyNext.onClick.Invoke();
        EngineLoop.Run(5);
        // With BillingStore.Paid false the purchase fails and the slot count stays at 2.
        Assert.Equal("Purchase Failed.", MessageText());
        Assert.Equal(2, pm.InventorySlotCount);
        Message().Close();
        EngineLoop.Run(30);
        BillingStore.Paid = true;
        // The try/finally resets Paid even when a click throws, so no later purchase in this test
        // inherits a paid store.
        try { buyNext.onClick.Invoke(); }
        finally { BillingStore.Paid = false; }
        EngineLoop.Run(5);
        Assert.Equal("Purchase Success.", MessageText());
        Assert.Equal(3, pm.InventorySlotCount);
        // The open window gains the slot at once, before its add button; at five slots that button is gone.
        Func<string[]> buttons = () => Enumerable.Range(0, slots.childCount).Select(i => slots.GetChild(i).name.Substring(0, 4)).ToArray();
        Assert.Equal(new[] { "Menu", "Menu", "Menu", "AddI" }, buttons());
        BillingStore.Paid = true;
        // Each round closes the previous result message before buying again; two paid purchases
        // bring the count from 3 to 5.
        try { for (int i = 0; i < 2; i++) { Message().Close(); EngineLoop.Run(30); buyNext.onClick.Invoke(); EngineLoop.Run(5); } }
        finally { BillingStore.Paid = false; }
        Assert.Equal(Enumerable.Repeat("Menu", 5), buttons());
        // A new slot takes an item.
        Message().Close();
        EngineLoop.Run(30);
        // The buy window is closed so the next click reaches the new fifth slot (child 4).
        GameObject.Find("BuyInventorySlotWindow(Clone)").GetComponent<BuyInventorySlotWindow>().Close();
        EngineLoop.Run(30);
        pm.AddStorageItem(ItemType.Carrot, 2);
        slots.GetChild(4).GetComponent<Button>().onClick.Invoke();
        EngineLoop.Run(60);
        Click(GameObject.Find("StorageWindow(Clone)").transform, "Content/Mask/ContentPane/StorageGridPanel(Clone)/StorageButton(Clone)");
        // The carrots land in inventory index 4, the slot just bought.
        Assert.Equal((ItemType.Carrot, 2), (pm.GetInventoryItems()[4].Type, pm.GetInventoryItems()[4].Quantity));
        Assert.Equal("2", Text(slots.GetChild(4), "CountPanel/CountText"));
        Assert.Empty(EngineLoop.errors);
    }

    /// <summary>The storage window and its page prefab, and the window selling slots.</summary>
    static void StorageAssets()
    {
        // Only the parts StorageWindow looks up are made; the scroll rect's content is wired to
        // the pane that holds the pages.
        GameObject storage = Window("StorageWindow");
        At<ScrollRect>(storage, "Content").content = At<RectTransform>(storage, "Content/Mask/ContentPane");
        At<SnapScroller>(storage, "Content");
        At<Button>(storage, "Content/NextButton", "Content/PreviousButton", "Content/ShopButton");
        At<Transform>(storage, "Content/EmptyMessage");
        storage.AddComponent<StorageWindow>();
        GameObject item = Prefab("StorageButton");
        At<Image>(item, "Icon");
        At<Text>(item, "CountText");
        // The page prefab's buttonPrefab is wired to the button's GridButton, so each page clones
        // that button for every stored item.
        Serialized(Prefab("Prefabs/uGUI/StorageGridPanel").AddComponent<GridPanel>(), "buttonPrefab", item.AddComponent<GridButton>());

        GameObject slots = Window("BuyInventorySlotWindow");
        // The single-slot row and the all-slots row are built with the same set of parts.
        foreach (string row in new[] { "Content/ScrollRect/Content/SlotPanel/", "Content/ScrollRect/Content/AllPanel/" })
        {
            At<Text>(slots, row + "NameText", row + "DescText", row + "PriceText");
            At<Button>(slots, row + "BuyButton");
        }
        slots.AddComponent<BuyInventorySlotWindow>();
    }

    /// <summary>
    /// The menu, then the Park stage's level selection as its panel button does, and a click on level 1; returns the
    /// level window.
    /// </summary>
    GameObject OpenLevel()
    {
        NMainMenu menu = MainMenu();
        // The window assets are registered after MainMenu because LevelWindowAssets needs the room
        // tagged SpecialLevel that MainMenu creates.
        LevelWindowAssets();
        EngineLoop.Run(60);
        // Calls the same method the Park stage's panel button would.
        menu.ToLevelSelection((int)StageType.Park);
        EngineLoop.Run(60);
        // Only the first level button found is clicked; after a fresh menu that is level 1, as the
        // window title check confirms.
        UnityEngine.Object.FindObjectOfType<LevelButton>().GetComponent<Button>().onClick.Invoke();
        EngineLoop.Run(60);
        return UnityEngine.Object.FindObjectOfType<LevelWindow>().gameObject;
    }

    /// <summary>The level window and what it and the ranger base room make from prefabs.</summary>
    static void LevelWindowAssets()
    {
        GameObject window = Window("LevelWindow");
        At<Text>(window, "Content/MissionPanel/MissionText", "Content/RecordPanel/ScoreText", "Content/RecordPanel/Label", "Content/RangerPanel/LevelText");
        At<Image>(window, "Content/RangerPanel/NameImage");
        At<Transform>(window, "Content/RangerPanel/ChangeButton/LockImage", "Content/InventoryPanel");
        At<Button>(window, "Content/RangerPanel/ChangeButton", "Content/GoButton");
        window.AddComponent<LevelWindow>();
        GameObject slot = Prefab("Prefabs/uGUI/Button/MenuInventoryButton");
        At<Transform>(slot, "DefaultIcon");
        At<Image>(slot, "Icon");
        At<Text>(slot, "CountPanel/CountText");
        slot.AddComponent<Button>();
        Prefab("Prefabs/uGUI/Button/AddInventoryButton").AddComponent<Button>();
        // One plain prefab is registered for each RangerType value.
        foreach (RangerType r in Enum.GetValues(typeof(RangerType))) Prefab("Prefabs/Plain" + r);
        GameObject ranger = Prefab("Prefabs/RoomTako");
        At<Renderer>(ranger, "FaceTako");
        ranger.AddComponent<CharacterController>();
        ranger.AddComponent<Animation>();
        // Adds the hatch animation under the ranger base room from MainMenu; with no such room
        // this lookup would fail.
        At<Animation>(GameObject.FindWithTag("SpecialLevel"), "TakoRoom/Hatch");
    }

    public override void Dispose()
    {
        ForgetScenes();
        base.Dispose();
    }

    /// <summary>
    /// A bare "MainMenu" scene: NMainMenu with the children its Awake looks up (stage view with the tutorial,
    /// training, battle-lab, three stage and last panels; navigation and bottom-left buttons; the level
    /// selection), the ranger base room, VersusMenu on "Menu" and the BluetoothManager it finds.
    /// </summary>
    internal static NMainMenu MainMenu()
    {
        Basics();
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // A BluetoothManager is added only when none exists yet, so repeated menu builds keep a
        // single one.
        if (UnityEngine.Object.FindObjectOfType<BluetoothManager>() == null) new GameObject("BluetoothManager").AddComponent<BluetoothManager>();
        Prefab("Prefabs/uGUI/Window/DailyGiftWindow");
        var room = new GameObject("RangerBase") { tag = "SpecialLevel" };
        At<Transform>(room, "Beacon");
        room.AddComponent<RangerBaseRoom>();

        var menu = new GameObject("Menu") { tag = "Menu" };
        // The menu stays inactive until all its parts exist, so components that look up children
        // when they awake find them in place.
        menu.SetActive(false);
        At<Text>(menu, "TitlePanel/Text");
        At<TitlePanel>(menu, "TitlePanel");
        // Seven stage panels are built; panels 0 to 5 get score, level, stars, progress and
        // completed parts, while panel 6 stays a bare object.
        for (int i = 0; i < 7; i++)
        {
            string panel = "StageSelection/StageView/Content/" + i;
            if (i < 6)
            {
                At<Text>(menu, panel + "/Score/Value", panel + "/Level/Value", panel + "/Stars/Value", panel + "/Progress/Value");
                At<Transform>(menu, panel + "/Completed");
                At<StagePanel>(menu, panel);
            }
            // The training ground and battle lab panels are locked in the scene until progress shows them.
            At<Transform>(menu, panel).gameObject.SetActive(i != 1 && i != 2);
        }
        At<ScrollRect>(menu, "StageSelection/StageView");
        At<StageView>(menu, "StageSelection/StageView");
        foreach (string nav in new[] { "Squad", "Shop", "Achievement", "Almanac", "Gift" })
        {
            At<Button>(menu, "StageSelection/NavigationPanel/ButtonPanel/" + nav + "Button");
            At<Transform>(menu, "StageSelection/NavigationPanel/ButtonPanel/" + nav + "Button/Overlay").gameObject.SetActive(false);
        }
        At<HorizontalAnimator>(menu, "StageSelection/NavigationPanel/ButtonPanel", "BottomLeftPanel/Settings", "BottomLeftPanel/BackButton", "BottomLeftPanel");
        At<NavigationPanel>(menu, "StageSelection/NavigationPanel");
        At<Button>(menu, "BottomLeftPanel/Settings/SettingsButton", "BottomLeftPanel/Settings/CloseButton", "BottomLeftPanel/BackButton");
        // The level selection's inspector values: its grid page prefab, whose own is the level button prefab.
        GameObject button = Prefab("LevelButton");
        At<Text>(button, "Text");
        At<Transform>(button, "StarPanel");
        GameObject grid = Prefab("GridPanel");
        grid.AddComponent<HorizontalAnimator>();
        Serialized(grid.AddComponent<GridPanel>(), "buttonPrefab", button.AddComponent<LevelButton>());
        LevelSelection levels = At<LevelSelection>(menu, "LevelSelection/Content");
        Serialized(levels, "gridPanelPrefab", grid.GetComponent<GridPanel>());
        // Eight buttons per grid page, matching the eight Park levels finished in the first test.
        Serialized(levels, "buttonCount", 8);
        menu.AddComponent<GraphicRaycaster>();
        menu.AddComponent<VersusMenu>();
        var main = menu.AddComponent<NMainMenu>();
        // Activation awakes NMainMenu and the other components with the whole hierarchy already in
        // place.
        menu.SetActive(true);
        return main;
    }
}
