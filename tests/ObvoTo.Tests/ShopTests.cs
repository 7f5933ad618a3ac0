/*
 * Drives ShopMenu through its buttons to buy items with crystals or coins and to open mystery
 * boxes from storage, then checks the profile's balances and storage. Shop builds every window and
 * prefab the menu instantiates, including a storage grid whose button prefab is set through
 * Serialized. It then activates the menu and runs one frame so the menu starts. Message reads the
 * text of the MessageWindow that is shown.
 */
using UnityEngine.EventSystems;
using static StartTests;

/// <summary>
/// The shop scene (J19) and opening a mystery box from its storage (J20), through ShopMenu's buttons.
/// </summary>
public class ShopTests : EngineTest
{
    [Fact]
    public void BuyingItemsIsRefusedWhenShortAndTakenFromTheBalance()
    {
        GameObject shop = Shop();
        PersonalManager pm = PersonalManager.Instance;
        // The shop now has 120 crystals and no coins: slot 3 of the first tab is priced in coins
        // and slot 0 in crystals.
        pm.AddCrystal(120);

        // With no coins, slot 3 shows a message instead of opening the buy window.
        Click(shop, "Content/ShopPanel/TabPane1/3");
        Click(shop, "Content/InfoPanel/BuyButton");
        Assert.Equal("You don't have enough coins.", Message());
        Assert.Null(GameObject.Find("BuyItemWindow(Clone)"));

        Click(shop, "Content/ShopPanel/TabPane1/0");
        Click(shop, "Content/InfoPanel/BuyButton");
        GameObject window = GameObject.Find("BuyItemWindow(Clone)");
        var press = new PointerEventData();
        var plus = window.transform.Find("Content/PlusPlusButton").GetComponent<RepeatButton>();
        // A single press and release of PlusPlus leaves the quantity at 2.
        plus.OnPointerDown(press);
        plus.OnPointerUp(press);
        Assert.Equal("2", Text(window, "Content/QuantityPanel/Text"));
        Click(window, "Content/BuyButton");

        // Two Strawberries cost 100 crystals, so 120 - 100 = 20 remain and CrystalSpent records
        // 100, with the label and the message following.
        Assert.Equal(20, pm.Crystals);
        Assert.Equal(100, pm.CrystalSpent);
        Item bought = Assert.Single(pm.GetStorageItems());
        Assert.Equal((ItemType.Strawberry, 2), (bought.Type, bought.Quantity));
        Assert.Equal("20", Text(shop, "CrystalCoinPanel/CrystalLabel/Text"));
        Assert.Equal("2 Strawberry added to Inventory.", Message());

        // Three coins buy slot 3 through the same window: 2 coins are spent, 1 is left, crystals
        // stay at 20, and storage holds a second item.
        pm.AddCoin(3);
        Click(shop, "Content/ShopPanel/TabPane1/3");
        Click(shop, "Content/InfoPanel/BuyButton");
        Click(window, "Content/BuyButton");
        Assert.Equal((1, 2, 20), (pm.Coins, pm.CoinSpent, pm.Crystals));
        Assert.Equal(2, pm.GetStorageItems().Length);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void OpeningAMysteryBoxTradesItForOneOfItsRewards()
    {
        GameObject shop = Shop();
        PersonalManager pm = PersonalManager.Instance;
        pm.AddStorageItem(ItemType.Box, 1);

        Click(shop, "NavigationPanel/ButtonPanel/StorageButton");
        EngineLoop.Run(3);
        // Storage shows the box as its only GridButton, and pressing it opens the box layer.
        Object.FindObjectOfType<GridButton>().GetComponent<Button>().onClick.Invoke();
        Click(GameObject.Find("OpenBoxLayer(Clone)"), "MessagePanel/OpenButton");
        // Forty-five frames run the opening before the reward is checked.
        EngineLoop.Run(45);

        // The box is gone, and storage holds one reward from the basic box's five possible
        // outcomes.
        Assert.Empty(pm.GetStorageBoxes());
        Item reward = Assert.Single(pm.GetStorageItems());
        Assert.Contains((reward.Type, reward.Quantity), new[] {
            (ItemType.Strawberry, 2), (ItemType.Strawberry, 3), (ItemType.Carrot, 1), (ItemType.Carrot, 2), (ItemType.Banana, 1) });
        Assert.Empty(EngineLoop.errors);

        // Every roll of the Silver box names one of its rewards; 200 opens miss a given 5% of rolls once in 30,000 runs.
        pm.AddStorageItem(ItemType.Box + 1, 200);
        // n is the number of boxes left after this open, counting 199 down to 0, and it is checked
        // against the storage sum.
        for (int n = 199; n >= 0; n--)
        {
            // The reward leaves storage before the click that closes it rebuilds the list, so the box is its only button.
            pm.UseStorageItem(pm.GetStorageItems()[0]);
            // A single mouse press closes the reward layer, and the storage list is then rebuilt
            // with only boxes.
            Input.mouseButtonsDown[0] = true;
            EngineLoop.Frame();
            Input.mouseButtonsDown[0] = false;
            EngineLoop.Run(3);
            Object.FindObjectOfType<GridButton>().GetComponent<Button>().onClick.Invoke();
            Click(GameObject.Find("OpenBoxLayer(Clone)"), "MessagePanel/OpenButton");
            EngineLoop.Run(45);
            Assert.Empty(EngineLoop.errors);
            reward = Assert.Single(pm.GetStorageItems());
            Assert.Contains((reward.Type, reward.Quantity), new[] { (ItemType.Strawberry, 5), (ItemType.Carrot, 2), (ItemType.Candy, 1), (ItemType.Banana, 2) });
            Assert.Equal(n, pm.GetStorageBoxes().Sum(b => b.Quantity));
        }
    }

    static string Message() { return Text(Object.FindObjectOfType<MessageWindow>().gameObject, "Content/MessageText"); }

    /// <summary>The shop scene's menu with its named children, and the windows and models it loads.</summary>
    static GameObject Shop()
    {
        new GameObject("SoundManager").AddComponent<SoundManager>();
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        GameObject buy = Window<ORWindow>("BuyItemWindow", "Content/BuyButton");
        At<Text>(buy, "Content/NameText", "Content/QuantityPanel/Text", "Content/PriceLabel/Text");
        At<Image>(buy, "Content/PriceLabel/Image");
        foreach (string b in new[] { "MinButton", "MinMinButton", "PlusButton", "PlusPlusButton" }) At<RepeatButton>(buy, "Content/" + b);

        GameObject storage = Window<StorageWindow>("StorageWindow", "Content/NextButton", "Content/PreviousButton", "Content/ShopButton");
        At<Transform>(storage, "Content/EmptyMessage");
        // The SnapScroller sits on Content, whose ScrollRect scrolls Content/Mask/ContentPane.
        At<SnapScroller>(storage, "Content").GetComponent<ScrollRect>().content = At<RectTransform>(storage, "Content/Mask/ContentPane");
        GameObject cell = Prefab("Prefabs/uGUI/StorageCell");
        At<Image>(cell, "Icon");
        At<Text>(cell, "CountText");
        // The page's button prefab is a serialized field that only the editor sets.
        Serialized(Prefab("Prefabs/uGUI/StorageGridPanel").AddComponent<GridPanel>(), "buttonPrefab", cell.AddComponent<GridButton>());

        GameObject layer = Prefab("Prefabs/uGUI/OpenBoxLayer");
        layer.AddComponent<Canvas>();
        At<Text>(layer, "MessagePanel/Text");
        At<Button>(layer, "MessagePanel/OpenButton", "MessagePanel/CancelButton");
        // Prefabs for both box types are named by their ItemType, each with the components the
        // layer drives.
        foreach (ItemType b in new[] { ItemType.Box, ItemType.Box + 1 })
        {
            GameObject box = Prefab("Prefabs/Display/Boxes/" + b);
            box.AddComponent<DisplayModel>();
            box.AddComponent<MysteriousBox>();
            box.AddComponent<Animation>();
        }
        // These models cover every reward the two box types can give.
        foreach (ItemType t in new[] { ItemType.Strawberry, ItemType.Carrot, ItemType.Banana, ItemType.Melon, ItemType.Candy })
            Prefab("Prefabs/Display/RecoveryItems/" + t).AddComponent<DisplayModel>();

        var shop = new GameObject("ShopMenu");
        // The menu stays inactive while its children are added, so ShopMenu starts only on
        // SetActive(true).
        shop.SetActive(false);
        At<Button>(shop, "BottomLeftPanel/BackButton", "NavigationPanel/ButtonPanel/StorageButton", "Content/InfoPanel/BuyButton",
            "Content/TabButton1", "Content/TabButton2");
        // There are eleven slots: i from 0 to 7 is TabPane1/0 to 7 and i from 8 to 10 is
        // TabPane2/0 to 2, so i = 9 gives "TabPane2/1".
        for (int i = 0; i < 11; i++) At<Button>(shop, "Content/ShopPanel/TabPane" + (i < 8 ? "1/" + i : "2/" + (i - 8)));
        At<Text>(shop, "Content/InfoPanel/TitleText", "Content/InfoPanel/DescText", "Content/InfoPanel/PriceLabel/Text");
        At<Image>(shop, "Content/InfoPanel/PriceLabel/Image", "CrystalCoinPanel/CrystalLabel/Image", "CrystalCoinPanel/CoinLabel/Image");
        CoinPanel(At<Transform>(shop, "CrystalCoinPanel").gameObject);
        shop.AddComponent<ShopMenu>();
        shop.SetActive(true);
        // One frame lets ShopMenu start before the test clicks.
        EngineLoop.Frame();
        return shop;
    }
}
