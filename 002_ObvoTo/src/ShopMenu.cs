/*
 * Runs the shop screen, which has two tabs: recovery items, and mystery boxes. Picking a button in
 * a tab loads that item's display model the first time it is picked, then fills the info panel
 * from price, currency and description tables read by currTab and lastIdx. Buying opens a quantity
 * window whose maximum comes from the player's balance, capped at 99, then charges crystals or
 * coins and adds the items to storage. Choosing a box in the storage window opens a lock layer
 * where a coroutine plays the opening, draws a weighted reward, adds it to storage and waits for a
 * click before closing.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ShopMenu : ORMenu {
    // public member
    public static bool BackToLevel { private get; set; }

    // component
    Transform menuTransform;
    Button backButton;
    Text titleText;
    Image priceImage;
    Text priceText;
    Text descText;
    CrystalCoinPanel crystalCoinPanel;
    Button[] tabButtons;
    GameObject[] tabs;
    /// <summary>
    /// One array per tab and one slot per button in that tab's pane. Each slot stays null until
    /// OnButtonClicked first instantiates that button's model.
    /// </summary>
    DisplayModel[][] shopObjects;

    int currTab;
    /// <summary>
    /// A value of -1 means no button is selected. ItemPrice and ItemPriceInCrystal index with it,
    /// so they are only valid once a button has been picked.
    /// </summary>
    int lastIdx = -1;
    PersonalManager personalManager;
    Sprite crystalSprite;
    Sprite coinSprite;
    StorageWindow storageWindow;

    // data
    int ItemPrice { get { return itemPrices[currTab][lastIdx]; } }
    bool ItemPriceInCrystal { get { return isPriceInCrystals[currTab][lastIdx]; } }

    DisplayModel[] CurrObjects { get { return shopObjects[currTab]; } }

    // Mystery Box
    int boxId;
    /// <summary>
    /// Holds one cached box model per box type, indexed by boxId. The three slots match the three
    /// rows of boxRewards and boxRewardRates.
    /// </summary>
    MysteriousBox[] boxes = new MysteriousBox[3];
    /// <summary>
    /// Passed to ViewportToWorldPoint: x and y are fractions of the screen, and z is the distance
    /// in world units in front of the camera.
    /// </summary>
    readonly Vector3 boxViewportPos = new Vector3(0.5f, 0.4235845f, 5.474439f);

    // Lock UI
    GameObject openBoxLayer;
    Text messageText;
    Button openButton;
    Button cancelButton;

    // Reward
    Transform[] rewardTransforms = new Transform[8];
    /// <summary>
    /// Row boxId lists that box's possible rewards. Each entry pairs with the weight at the same
    /// position in boxRewardRates.
    /// </summary>
    RewardItem[][] boxRewards = new RewardItem[][] {
        new RewardItem[] {
            new RewardItem(ItemType.Strawberry, 2), new RewardItem(ItemType.Strawberry, 3),
            new RewardItem(ItemType.Carrot, 1), new RewardItem(ItemType.Carrot, 2),
            new RewardItem(ItemType.Banana, 1)
        },
        new RewardItem[] {
            new RewardItem(ItemType.Strawberry, 5), new RewardItem(ItemType.Carrot, 2),
            new RewardItem(ItemType.Candy, 1), new RewardItem(ItemType.Banana, 2)
        },
        new RewardItem[] {
            new RewardItem(ItemType.Melon, 2), new RewardItem(ItemType.Melon, 3),
            new RewardItem(ItemType.Peach, 2), new RewardItem(ItemType.IceCream, 2),
            new RewardItem(ItemType.Lollipop, 3)
        }
    };
    /// <summary>
    /// Percent weights; each row adds up to 100, for example 10+25+35+25+5. GetReward walks a row's
    /// running total against a roll from 0 to 99.
    /// </summary>
    int[][] boxRewardRates = new int[][] {
        new int[] { 10, 25, 35, 25, 5 },
        new int[] { 40, 40, 10, 10 },
        new int[] { 20, 20, 30, 15, 15 }
    };

    // shop data
    int[][] itemPrices = new int[][] {
        new int[] { 50, 150, 300, 2, 5, 200, 4, 8 },
        new int[] { 200, 500, 8 }
    };
    /// <summary>
    /// Matches itemPrices entry for entry: true means the price is in crystals, false means coins.
    /// For example, tab 0 button 3 costs 2 coins.
    /// </summary>
    bool[][] isPriceInCrystals = new bool[][] {
        new bool[] { true, true, true, false, false, true, false, false },
        new bool[] { true, true, false }
    };
    /// <summary>
    /// Read by [currTab][lastIdx], so each row needs at least as many entries as its tab pane has
    /// buttons.
    /// </summary>
    readonly string[][] itemDescriptions = new string[][] {
        new string[] {
            "Heal 250 HP", "Heal 500 HP",
            "Tropical fruit that can heal 1000 HP",
            "Restore 2000 HP!",
            "With extraordinary taste, Peach will heal 3000 HP!",
            "Boost 50 Ranger Points", "Ice Cream will boost 70 Ranger Points!",
            "Tasty Lollipop! Yum! Boost 100 Ranger Points!"
        },
        new string[] {
            "Contains a random package of HP recovery items.",
            "Contains a random package of HP & MP recovery items.",
            "Contains a random package of premium items."
        }
    };

    // Buy
    ORWindow buyItemWindow;
    Text buyNameText;
    Text buyQuantityText;
    Image buyPriceImage;
    Text buyPriceText;
    bool usingCrystal;
    /// <summary>
    /// Set by SetBuyQuantity as ItemPrice times buyQuantity. OnBuyItem charges this amount.
    /// </summary>
    int totalPrice;
    int buyQuantity;
    int maxQuantity;

    private void Start() {
        SoundManager.PlayBGM("OtherMenu", true);

        // uibutton
        menuTransform = GetComponent<Transform>();
        personalManager = PersonalManager.Instance;

        backButton = menuTransform.Find("BottomLeftPanel/BackButton").GetComponent<Button>();
        backButton.onClick.AddListener(OnBack);

        Button storageButton = menuTransform.Find("NavigationPanel/ButtonPanel/StorageButton").GetComponent<Button>();
        storageButton.onClick.AddListener(OpenStorage);

        Transform crystalCoinTrans = menuTransform.Find("CrystalCoinPanel");
        crystalCoinPanel = crystalCoinTrans.GetComponent<CrystalCoinPanel>();
        crystalSprite = crystalCoinTrans.Find("CrystalLabel/Image").GetComponent<Image>().sprite;
        coinSprite = crystalCoinTrans.Find("CoinLabel/Image").GetComponent<Image>().sprite;

        Transform content = menuTransform.Find("Content");
        Transform infoPanel = content.Find("InfoPanel");
        titleText = infoPanel.Find("TitleText").GetComponent<Text>();
        descText = infoPanel.Find("DescText").GetComponent<Text>();
        priceText = infoPanel.Find("PriceLabel/Text").GetComponent<Text>();
        priceImage = infoPanel.Find("PriceLabel/Image").GetComponent<Image>();
        infoPanel.Find("BuyButton").GetComponent<Button>().onClick.AddListener(OnBuy);

        tabButtons = new Button[2] {
            content.Find("TabButton1").GetComponent<Button>(),
            content.Find("TabButton2").GetComponent<Button>()
        };
        // listener tombol tab
        tabButtons[0].onClick.AddListener(ShowItemShop);
        tabButtons[1].onClick.AddListener(ShowBoxShop);

        tabs = new GameObject[tabButtons.Length];
        shopObjects = new DisplayModel[tabs.Length][];

        // listener tombol itembutton di masing-masing tab
        Transform shopPanel1 = content.Find("ShopPanel/TabPane1"), shopPanel2 = content.Find("ShopPanel/TabPane2");
        int i;

        tabs[0] = shopPanel1.gameObject;
        tabs[1] = shopPanel2.gameObject;

        i = 0;
        foreach (Transform child in shopPanel1) {
            // Copies the counter for each button, because the listener would otherwise capture the
            // shared i and see its final value, the child count.
            int idx = i;
            child.GetComponent<Button>().onClick.AddListener(delegate {
                OnButtonClicked(idx);
            });
            i++;
        }
        // The array is sized to the number of buttons found, so button index and model slot line
        // up.
        shopObjects[0] = new DisplayModel[i];

        i = 0;
        foreach (Transform child in shopPanel2) {
            int idx = i;
            child.GetComponent<Button>().onClick.AddListener(delegate {
                OnButtonClicked(idx);
            });
            i++;
        }
        shopObjects[1] = new DisplayModel[i];

        // Starting on tab 1 makes Show(0) inside ShowItemShop see a different tab. It then hides
        // pane 1, shows pane 0 and puts the tab buttons in order.
        currTab = 1;
        ShowItemShop();
        UpdateCrystalCoin();
    }

    void UpdateCrystalCoin() {
        crystalCoinPanel.UpdateCrystalCoin();
    }

    ItemType GetItemType() {
        ItemType itemType = currTab == 0 ? ItemType.Strawberry : ItemType.Box;
        // Relies on the ItemType enum order. Tab 0 button i maps to Strawberry + i and tab 1 button i
        // maps to Box + i. For example, tab 1 with lastIdx 2 gives Box + 2.
        return itemType + lastIdx;
    }

    void Show(int tabId) {
        // Does nothing when the tab is already current. Otherwise it hides the selected model and
        // resets lastIdx first, so the old index is never used on the new tab's array.
        if (currTab != tabId) {
            if (lastIdx >= 0) {
                CurrObjects[lastIdx].Visible = false;
                lastIdx = -1;
            }
            tabs[currTab].SetActive(false);
            // A last sibling draws on top in Unity UI, so the active tab button ends up drawn
            // above the other one.
            tabButtons[currTab].GetComponent<RectTransform>().SetAsFirstSibling();
            currTab = tabId;
            tabButtons[currTab].GetComponent<RectTransform>().SetAsLastSibling();
            tabs[currTab].SetActive(true);
        }
    }

    /// <summary>menampilkan tab item</summary>
    void ShowItemShop() {
        Show(0);
        // Each tab switch selects button 0, so the info panel always shows the tab's first item.
        OnButtonClicked(0);

        // The active tab's button is disabled so it can't be clicked again.
        tabButtons[0].enabled = false;
        tabButtons[1].enabled = true;
    }

    /// <summary>menampilkan tab boxes</summary>
    void ShowBoxShop() {
        Show(1);
        OnButtonClicked(0);

        tabButtons[1].enabled = false;
        tabButtons[0].enabled = true;
    }

    /// <summary>menampilkan model dari item yang dipilih</summary>
    void OnButtonClicked(int idx) {
        DisplayModel[] objects = CurrObjects;
        // Hides the previous model. If the same button is clicked again, that model is hidden and
        // then shown again below.
        if (lastIdx >= 0) {
            objects[lastIdx].Visible = false;
        }
        lastIdx = idx;

        ItemType itemType = GetItemType();
        // The first pick loads the prefab by path, for example "Prefabs/Display/Boxes/" followed
        // by the ItemType name. Later picks only make the cached model visible.
        if (objects[idx] == null) {
            string itemPath = "Prefabs/Display/" + (currTab == 0 ? "RecoveryItems" : "Boxes") + "/" + itemType;
            objects[idx] = ((GameObject) Instantiate(Resources.Load(itemPath))).GetComponent<DisplayModel>();
        } else {
            objects[idx].Visible = true;
        }
        titleText.text = UIManager.GetItemName(itemType);
        descText.text = itemDescriptions[currTab][lastIdx];
        priceText.text = UIManager.FormatNumber(ItemPrice);
        priceImage.sprite = ItemPriceInCrystal ? crystalSprite : coinSprite;
    }

    // shop function
    void OnBuy() {
        ShowBuyWindow();
    }

    // inventory function
    void OpenStorage() {
        // The storage window is built once. It lists boxes but not recovery items, and picking an
        // entry calls TryOpenBox.
        if (!storageWindow) {
            GameObject go = UIManager.CreateUI("Window/StorageWindow");
            storageWindow = go.GetComponent<StorageWindow>();
            storageWindow.ShowShopButton(false);
            storageWindow.ShowBox = true;
            storageWindow.RecoveryItemSelectable = false;
            storageWindow.ItemSelected += TryOpenBox;
            storageWindow.AddWindowClosedListener(UIManager.CloseWindow);
            UIManager.RegisterWindow(storageWindow);
        }
        // A fresh open resets the scroll position. CloseBox sets this to false so the list stays
        // where it was when the player returns from a box.
        storageWindow.ResetScroll = true;
        UIManager.ShowWindow(storageWindow);
    }

    void TryOpenBox(Item item, Sprite boxSprite) {
        // set storage window invisible
        storageWindow.SetVisible(false);

        // create lock UI
        if (openBoxLayer == null) {
            openBoxLayer = UIManager.CreateUI("OpenBoxLayer");
            openBoxLayer.GetComponent<Canvas>().worldCamera = Camera.main;

            Transform messagePanel = openBoxLayer.transform.Find("MessagePanel");
            messageText = messagePanel.Find("Text").GetComponent<Text>();
            openButton = messagePanel.Find("OpenButton").GetComponent<Button>();
            cancelButton = messagePanel.Find("CancelButton").GetComponent<Button>();

            openButton.onClick.AddListener(OpenBox);
            cancelButton.onClick.AddListener(CloseBox);
        } else {
            // Restores the prompt text, alignment and buttons that COpenBox changed to show the
            // reward message.
            messageText.text = "Open Mystery Box?";
            messageText.alignment = TextAnchor.UpperCenter;
            openButton.gameObject.SetActive(true);
            cancelButton.gameObject.SetActive(true);
            openBoxLayer.SetActive(true);
        }

        // create box
        ItemType boxType = item.Type;
        // The offset from ItemType.Box picks the slot; for example, Box + 2 gives boxId 2.
        boxId = boxType - ItemType.Box;
        if (boxes[boxId] == null) {
            GameObject go = UIManager.CreateDisplay("Boxes/" + boxType);

            // visible = false
            go.GetComponent<DisplayModel>().enabled = false;

            Transform display = go.transform;
            // A new box is placed in front of the main camera, tilted and shrunk. It is then
            // cached so later opens reuse it.
            display.position = Camera.main.ViewportToWorldPoint(boxViewportPos);
            display.rotation = Quaternion.Euler(30, 180, 0);
            display.localScale = new Vector3(0.4f, 0.4f, 0.4f);
            boxes[boxId] = go.GetComponent<MysteriousBox>();
        } else {
            // A reused box had its lock hidden by the last COpenBox, so the lock is shown again.
            ShowLock(boxes[boxId], true);
            boxes[boxId].SetVisible(true);
        }
    }

    void OpenBox() {
        StartCoroutine(COpenBox());
    }

    void CloseBox() {
        MysteriousBox box = boxes[boxId];

        // close box
        if (box != null && box.Visible) {
            box.SetVisible(false);
        }

        // close open box layer
        if (openBoxLayer != null && openBoxLayer.activeSelf) {
            openBoxLayer.SetActive(false);
        }
        // Setting boxId to -1 marks that no box is being opened.
        boxId = -1;
        storageWindow.ResetScroll = false;
        storageWindow.SetVisible(true);
    }

    IEnumerator COpenBox() {
        MysteriousBox box = boxes[boxId];
        ItemType boxType = ItemType.Box + boxId;

        // close button can't be clicked
        openButton.enabled = false;
        cancelButton.enabled = false;

        box.Open();
        yield return new WaitForSeconds(0.3f);

        //#debugging
        Debug.Log("item kluar");

        // remove item from storage
        personalManager.UseStorageItem(boxType);
        ShowLock(box, false);

        // get item from box
        RewardItem reward = GetReward(boxType);
        //#debugging
        Debug.Log(reward.Type + " x" + reward.Count);

        int rewardCount = reward.Count;
        // GetReward returns a count of 0 only when a row's weights add up to less than 100. In
        // that case nothing is added and the layer closes at once.
        if (rewardCount > 0) {
            ItemType rewardType = reward.Type;
            personalManager.AddStorageItem(rewardType, rewardCount);
            Transform rewardTransform = GetRewardTransform(rewardType);

            // from box
            Vector3 startPos = box.Position + new Vector3(0, 0, -0.5f);
            Vector3 endPos = startPos + new Vector3(0, 0.5f, 0);
            rewardTransform.position = startPos;

            // animation
            for (float t = 0; t < 0.5f;) {
                yield return null;
                t += Time.deltaTime;
                rewardTransform.position = Vector3.Lerp(startPos, endPos, t * 2);
            }

            messageText.text = "You got " + rewardCount + " " + UIManager.GetItemName(rewardType) + "!";
            messageText.alignment = TextAnchor.MiddleCenter;
            openButton.gameObject.SetActive(false);
            cancelButton.gameObject.SetActive(false);

            openButton.enabled = true;
            cancelButton.enabled = true;
            // The half-second wait keeps the same click from dismissing the message at once. After
            // it, a left click or Escape ends the wait.
            yield return new WaitForSeconds(0.5f);

            while (!Input.GetMouseButtonDown(0) && !Input.GetKeyDown(KeyCode.Escape)) {
                yield return null;
            }

            rewardTransform.gameObject.SetActive(false);
        }
        CloseBox();
    }

    void ShowLock(MysteriousBox box, bool show) {
        // The lock is an optional child named "Lock"; boxes without one are skipped.
        Transform lockTransform = box.transform.Find("Lock");
        if (lockTransform != null) {
            lockTransform.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// Draws from row boxId using cumulative weights. For example, box 0 with roll 30: the totals
    /// are 10, then 35, and 30 &lt; 35 picks entry 1, Strawberry x3.
    /// </summary>
    RewardItem GetReward(ItemType type) {
        int[] rates = boxRewardRates[boxId];
        int roll = Random.Range(0, 100);
        int rate = 0;
        for (int i = 0; i < rates.Length; i++) {
            rate += rates[i];
            if (roll < rate) {
                return boxRewards[boxId][i];
            }
        }
        // Reached only if the roll passes every running total; a count of 0 tells COpenBox to skip
        // the reward.
        return new RewardItem(ItemType.Strawberry, 0);
    }

    Transform GetRewardTransform(ItemType type) {
        // Only Strawberry through YellowCandy have a slot in rewardTransforms. Each slot holds one
        // model per type, which is reused on later opens.
        if (type >= ItemType.Strawberry && type <= ItemType.YellowCandy) {
            int rewardId = type - ItemType.Strawberry;
            Transform trans = rewardTransforms[rewardId];

            if (trans == null) {
                // local scale small, set not visible
                GameObject go = UIManager.CreateDisplay("RecoveryItems/" + type);
                go.GetComponent<DisplayModel>().enabled = false;
                trans = go.transform;
                trans.rotation = Quaternion.identity;
                // The model is scaled to 0.6 of its size so it fits beside the box.
                trans.localScale *= 0.6f;
                rewardTransforms[rewardId] = trans;
            } else {
                trans.gameObject.SetActive(true);
            }
            return trans;
        }
        return null;
    }

    void OnBack() {
        // The flag is used once: it is cleared here and handed to NMainMenu before the main menu
        // loads.
        if (BackToLevel) {
            BackToLevel = false;
            NMainMenu.BackToLevel = true;
        }
        LoadingGate.Load("MainMenu");
    }

    internal override bool OnBackPressed() {
        if (openBoxLayer != null && openBoxLayer.activeSelf) {
            // While the box layer is up, back closes it only at the "Open" prompt. During the
            // animation the buttons are disabled, and on the reward message they are hidden, so
            // back is taken but does nothing.
            if (openButton.gameObject.activeSelf && openButton.enabled) {
                CloseBox();
            }
            return true;
        } else if (!UIManager.AnyVisibleWindow) {
            OnBack();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called the first time the player buys something; the window and its text references are then
    /// reused.
    /// </summary>
    void InitBuyItemWindow() {
        GameObject go = UIManager.CreateUI("Window/BuyItemWindow");
        buyItemWindow = go.GetComponent<ORWindow>();
        buyItemWindow.AddWindowClosedListener(UIManager.CloseWindow);
        UIManager.RegisterWindow(buyItemWindow);

        Transform content = go.transform.Find("Content");
        buyNameText = content.Find("NameText").GetComponent<Text>();
        buyQuantityText = content.Find("QuantityPanel/Text").GetComponent<Text>();
        buyPriceText = content.Find("PriceLabel/Text").GetComponent<Text>();
        buyPriceImage = content.Find("PriceLabel/Image").GetComponent<Image>();

        // The ±1 and ±5 buttons pass raw values; SetBuyQuantity keeps the result within range.
        content.Find("MinButton").GetComponent<ObvoTo.UI.RepeatButton>().AddOnPressedListener(delegate {
            SetBuyQuantity(buyQuantity - 1);
        });
        content.Find("MinMinButton").GetComponent<ObvoTo.UI.RepeatButton>().AddOnPressedListener(delegate {
            SetBuyQuantity(buyQuantity - 5);
        });
        content.Find("PlusButton").GetComponent<ObvoTo.UI.RepeatButton>().AddOnPressedListener(delegate {
            SetBuyQuantity(buyQuantity + 1);
        });
        content.Find("PlusPlusButton").GetComponent<ObvoTo.UI.RepeatButton>().AddOnPressedListener(delegate {
            SetBuyQuantity(buyQuantity + 5);
        });
        content.Find("BuyButton").GetComponent<Button>().onClick.AddListener(OnBuyItem);
    }

    void SetBuyQuantity(int quantity) {
        // Clamps to 1..maxQuantity, checking the top first. For example, 97 + 5 = 102 becomes 99.
        if (quantity > maxQuantity) {
            buyQuantity = maxQuantity;
        } else if (quantity < 1) {
            buyQuantity = 1;
        } else {
            buyQuantity = quantity;
        }
        totalPrice = ItemPrice * buyQuantity;
        buyQuantityText.text = buyQuantity.ToString();
        buyPriceText.text = UIManager.FormatNumber(totalPrice);
    }

    void ShowBuyWindow() {
        // Integer division gives how many the player can afford; for example, 130 coins at price 8
        // gives 16.
        maxQuantity = (ItemPriceInCrystal ? personalManager.Crystals : personalManager.Coins) / ItemPrice;
        if (maxQuantity > 0) {
            if (maxQuantity > 99) maxQuantity = 99;

            if (buyItemWindow == null) InitBuyItemWindow();
            // Copies the item name and currency icon from the info panel for the current
            // selection.
            buyNameText.text = titleText.text;
            buyPriceImage.sprite = priceImage.sprite;
            SetBuyQuantity(1);
            UIManager.ShowWindow(buyItemWindow);
        } else {
            UIManager.ShowMessage("You don't have enough " + (ItemPriceInCrystal ? "crystals" : "coins") + ".");
        }
    }

    void OnBuyItem() {
        buyItemWindow.SetVisible(false);
        UIManager.CloseWindow();
        // Each charge method returns whether it succeeded, and the items are added only if it did.
        if (ItemPriceInCrystal ? personalManager.UseCrystalsInShop(totalPrice) : personalManager.UseCoins(totalPrice)) {
            personalManager.AddStorageItem(GetItemType(), buyQuantity);
            UIManager.ShowMessage("Purchase Success", buyQuantity + " " + buyNameText.text + " added to Inventory.");
        } else {
            UIManager.ShowMessage("Purchase Failed", "Try again later");
        }
        // Refreshes the shown balance after both success and failure.
        UpdateCrystalCoin();
    }
}
