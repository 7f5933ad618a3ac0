/*
 * Shows the pre-level panel: stage title, mission and record text, the chosen ranger's name, level
 * and 3D model, and up to five inventory slots. Awake reads the UI from the prefab and builds one
 * slot button per owned slot, plus an add button when fewer than five are owned. The caller then
 * fills stage and ranger data through the Set methods before the window is shown. Pressing a slot
 * opens a shared storage popup that writes the chosen item into that slot. The add button fetches
 * store listings before opening a popup for buying slots, whose purchases build the new slots;
 * entering places the ranger model and closing slides it down with the window.
 */
using System.Collections;
using ObvoTo.UI;
using UnityEngine;
using UnityEngine.UI;

class LevelWindow : ORWindow
{
    /// <summary>
    /// Uniform scale applied to the ranger model each time CEnter places it.
    /// </summary>
    private const float scale = 0.6f;
    private Text missionText, scoreText;
    private Transform inventoryTransform;
    /// <summary>
    /// Per-slot UI, indexed by slot number; a null entry in defaultImgObjects marks a slot that is
    /// not built yet.
    /// </summary>
    private GameObject[] defaultImgObjects;
    private Image[] slotImages;
    private GameObject[] slotCountPanels;
    private Text[] slotCountTexts;
    private GameObject addInventoryObj;

    public string MissionText
    {
        get { return missionText.text; }
    }

    private Image nameImage;
    private Text levelText;
    private Button changeButton;
    private GameObject lockObj;

    /// <summary>
    /// Read only by CEnter, so a change takes effect the next time the window opens.
    /// </summary>
    public bool AllowChangeRanger
    {
        private get;
        set;
    }

    private Button goButton;
    private RangerType selectedRanger;
    private GameObject[] rangerObjects;
    private Sprite[] rangerNameSprites;
    /// <summary>
    /// World position for the ranger model, fixed in Awake from the main camera as it is at that
    /// moment.
    /// </summary>
    private Vector3 rangerPos;

    private Text bestText;

    /// <summary>
    /// Slot that opened the storage popup; the popup's single ItemSelected handler reads it at
    /// selection time, so the pick goes to the slot pressed last.
    /// </summary>
    private int selectedSlot;
    private StorageWindow storageWindow;

    /// <summary>
    /// All slot arrays are sized for the most slots, five. Entries for slots that are not built
    /// stay null.
    /// </summary>
    public LevelWindow()
    {
        defaultImgObjects = new GameObject[5];
        slotImages = new Image[5];
        slotCountTexts = new Text[5];
        slotCountPanels = new GameObject[slotCountTexts.Length];
    }

    /// <summary>
    /// Static, so it outlives this window; set when the storage popup's shop button is clicked and
    /// cleared by the next LevelWindow's Awake.
    /// </summary>
    public static bool ShopClicked
    {
        get;
        private set;
    }

    protected override void Awake()
    {
        base.Awake();

        // The ranger position is worked out once, from viewport coordinates: x and y as screen
        // fractions, z as distance from the camera.
        var defaultPos = new Vector3(0.7132077f, 0.3356579f, 8.572986f);
        rangerPos = Camera.main.ViewportToWorldPoint(defaultPos);

        var contentTransform = transform.Find("Content");
        missionText = contentTransform.Find("MissionPanel/MissionText").GetComponent<Text>();
        scoreText = contentTransform.Find("RecordPanel/ScoreText").GetComponent<Text>();
        nameImage = contentTransform.Find("RangerPanel/NameImage").GetComponent<Image>();
        levelText = contentTransform.Find("RangerPanel/LevelText").GetComponent<Text>();
        changeButton = contentTransform.Find("RangerPanel/ChangeButton").GetComponent<Button>();
        lockObj = changeButton.transform.Find("LockImage").gameObject;
        goButton = contentTransform.Find("GoButton").GetComponent<Button>();
        bestText = contentTransform.Find("RecordPanel/Label").GetComponent<Text>();

        inventoryTransform = contentTransform.Find("InventoryPanel");

        var buttonPrefab = UIManager.LoadUI("Button/MenuInventoryButton");
        var slotCount = PersonalManager.Instance.InventorySlotCount;
        // Slots are built in index order, so slot i is the i-th child of the inventory panel.
        for (var i = 0; i < slotCount; i++)
        {
            AddInventorySlot(i, buttonPrefab);
        }
        // Created after the slots so the add button sits last in the panel.
        if (slotCount < 5)
        {
            addInventoryObj = UIManager.CreateUI("Button/AddInventoryButton");
            addInventoryObj.transform.SetParent(inventoryTransform, false);
            var buttonAdd = addInventoryObj.GetComponent<Button>();
            buttonAdd.onClick.AddListener(TryAddInventorySlot);
        }

        var itemTypeNames = UIManager.GetItemTextureNames();
        var items = Inventory.Instance.GetItems();
        // Loops over all five entries but only touches built slots; an empty slot keeps its
        // default icon and hides the item icon and count. Example: an item with quantity 3 gets
        // its type's sprite and the text "3".
        for (var i = 0; i < defaultImgObjects.Length; i++)
        {
            GameObject defaultImgObject = defaultImgObjects[i];
            if (defaultImgObject != null)
            {
                Item item = items[i];
                if (item.Quantity > 0)
                {
                    defaultImgObject.SetActive(false);

                    Image slotImage = slotImages[i];
                    Text slotCountText = slotCountTexts[i];

                    // Sprite path is Menu/Item/ plus the texture name found through the item
                    // type's index.
                    Sprite itemSprite = UIManager.LoadUISprite("Menu/Item/" + itemTypeNames[PersonalManager.GetItemIndex(item.Type)]);
                    slotImage.sprite = itemSprite;
                    slotCountText.text = item.Quantity.ToString();
                    slotImage.gameObject.SetActive(true);
                    slotCountPanels[i].SetActive(true);
                }
                else
                {
                    slotImages[i].gameObject.SetActive(false);
                    slotCountPanels[i].SetActive(false);
                }
            }
        }

        if (ShopClicked)
        {
            ShopClicked = false;
        }
    }

    /// <summary>
    /// Instantiates one slot button under the inventory panel and records its parts in the slot
    /// arrays at idx. Without a prefab argument it loads the prefab itself, which AddBoughtSlots
    /// relies on. The lambda captures idx, so each button reports its own slot.
    /// </summary>
    private void AddInventorySlot(int idx, GameObject buttonPrefab = null)
    {
        if (buttonPrefab == null)
        {
            buttonPrefab = UIManager.LoadUI("Button/MenuInventoryButton");
        }

        var obj = (GameObject)Instantiate(buttonPrefab);
        var t = obj.transform;
        t.SetParent(inventoryTransform, false);

        var button = obj.GetComponent<Button>();
        button.onClick.AddListener(() => OnInventoryPressed(idx));

        defaultImgObjects[idx] = t.Find("DefaultIcon").gameObject;
        slotImages[idx] = t.Find("Icon").GetComponent<Image>();
        var countTr = t.Find("CountPanel");
        slotCountTexts[idx] = countTr.Find("CountText").GetComponent<Text>();
        slotCountPanels[idx] = countTr.gameObject;
    }

    public void SetBestText(string text)
    {
        bestText.text = text;
    }

    public void SetRangerObjects(GameObject[] rangers, Sprite[] nameSprites)
    {
        rangerObjects = rangers;
        rangerNameSprites = nameSprites;
    }

    public void SetStageInfoTrainingGround(int bestScore)
    {
        Title = "Training Ground";
        missionText.text = "Defeat as many boredom as you can!";
        scoreText.text = UIManager.FormatScore(bestScore);
    }

    /// <summary>
    /// Example: with 7 distinct enemies beaten the mission asks for 3 more; from 10 on only the
    /// first line is shown. The score reads wins over total battles, such as 4/9.
    /// </summary>
    public void SetStageInfoBattleLab(int win, int totBattle)
    {
        Title = "Battle Lab";
        int countEnemy = PersonalManager.Instance.countEnemy();
        if (countEnemy < 10)
        {
            missionText.text = "- Let's battle with your friends!\n- Win against " + (10 - countEnemy) + " different friends to get special battle reward";
        }
        else
        {
            missionText.text = "- Let's battle with your friends!";
        }
        scoreText.text = win + "/" + totBattle;
    }

    public void SetStageInfo(StageType stage, int level, string strObjective, int bestScore)
    {
        // Title is the stage's enum name followed by " - Level " and the number.
        Title = stage + " - Level " + level;
        missionText.text = strObjective;
        scoreText.text = UIManager.FormatScore(bestScore);
    }

    public void SetStageInfo(StageType stage, bool bossHard, string strObjective, int bestScore)
    {
        // Boss number is 2 for the hard boss and 1 otherwise.
        Title = stage + " - Boss " + (bossHard ? 2 : 1);
        missionText.text = strObjective;
        scoreText.text = UIManager.FormatScore(bestScore);
    }

    /// <summary>
    /// Indexes the name sprites by the ranger's enum value, so SetRangerObjects must run first and
    /// both arrays must follow RangerType's order.
    /// </summary>
    public void SetRanger(RangerType ranger, int rangerLevel)
    {
        selectedRanger = ranger;
        var rangerId = (int)selectedRanger;

        nameImage.sprite = rangerNameSprites[rangerId];
        levelText.text = "Lv." + rangerLevel;
    }

    /// <summary>
    /// Needs rangerObjects and selectedRanger set before the window is enabled. Every model is
    /// hidden while the base animation opens the window, and only the selected one is placed and
    /// shown once it finishes.
    /// </summary>
    protected override IEnumerator CEnter()
    {
        if (AllowChangeRanger)
        {
            if (!changeButton.interactable)
            {
                changeButton.interactable = true;
            }
            if (lockObj.activeSelf)
            {
                lockObj.SetActive(false);
            }
        }
        else
        {
            if (changeButton.interactable)
            {
                changeButton.interactable = false;
            }
            if (!lockObj.activeSelf)
            {
                lockObj.SetActive(true);
            }
        }

        for (var i = 0; i < rangerObjects.Length; i++)
        {
            rangerObjects[i].SetActive(false);
        }

        yield return StartCoroutine(base.CEnter());

        var rangerId = (int)selectedRanger;
        var rangerObj = rangerObjects[rangerId];
        var rt = rangerObj.transform;
        rt.position = rangerPos;
        rt.localScale = new Vector3(scale, scale, scale);
        rangerObj.SetActive(true);
    }

    public void AddOnChangeRangerListener(UnityEngine.Events.UnityAction listener)
    {
        changeButton.onClick.AddListener(listener);
    }

    public void AddOnGoListener(UnityEngine.Events.UnityAction listener)
    {
        goButton.onClick.AddListener(listener);
    }

    /// <summary>
    /// Hides the selected model when the window is disabled; the null check covers a window whose
    /// rangers were never set.
    /// </summary>
    protected override void OnDisable()
    {
        if (rangerObjects != null)
        {
            int idx = (int)selectedRanger;
            var obj = rangerObjects[idx];
            if (obj != null)
            {
                obj.SetActive(false);
            }
        }
    }

    /// <summary>
    /// CExitRanger is started after base.Close because that call stops all coroutines on this
    /// object; started earlier, it would be cancelled at once.
    /// </summary>
    public override void Close()
    {
        base.Close();

        StartCoroutine(CExitRanger());
    }

    /// <summary>
    /// Slides the model one screen height down over the window's exit time. The viewport y minus 1
    /// gives the point directly below, and z is replaced by the world z gap to the camera as the
    /// depth for the conversion back. Example: at half of ExitDur r is 0.5, halfway; Vector3.Lerp
    /// clamps r, so the last frame ends exactly at exitPos.
    /// </summary>
    private IEnumerator CExitRanger()
    {
        var rangerId = (int)selectedRanger;
        var rangerObj = rangerObjects[rangerId];
        var rt = rangerObj.transform;

        var mainCamera = Camera.main;
        var viewportPos = mainCamera.WorldToViewportPoint(rt.position);
        viewportPos.y -= 1;
        viewportPos.z = rt.position.z - mainCamera.transform.position.z;

        var startPos = rt.position;
        var exitPos = mainCamera.ViewportToWorldPoint(viewportPos);

        var t = 0f;
        var dur = ExitDur;
        var mod = 1 / dur;
        while (t < dur)
        {
            yield return null;

            t += UIHelper.DeltaTime;
            var r = t * mod;
            rt.position = Vector3.Lerp(startPos, exitPos, r);
        }
    }

    /// <summary>
    /// Creates the storage popup on the first press only, so its handlers are attached once; later
    /// presses just update selectedSlot and show it again.
    /// </summary>
    private void OnInventoryPressed(int idx)
    {
        selectedSlot = idx;

        if (storageWindow == null)
        {
            var obj = UIManager.CreateUI("Window/StorageWindow");
            storageWindow = obj.GetComponent<StorageWindow>();
            storageWindow.RecoveryItemSelectable = true;
            storageWindow.ItemSelected += (item, sprite) =>
            {
                // Selecting an item writes it to the inventory, switches the slot from its default
                // icon to the item's sprite and count, then closes the popup.
                Inventory.Instance.Set(selectedSlot, item);
                defaultImgObjects[selectedSlot].SetActive(false);
                var image = slotImages[selectedSlot];
                var text = slotCountTexts[selectedSlot];
                image.gameObject.SetActive(true);
                slotCountPanels[selectedSlot].SetActive(true);
                image.sprite = sprite;
                text.text = item.Quantity.ToString();
                storageWindow.Close();
            };

            storageWindow.AddOnShopClickedListener(() => ShopClicked = true);

            UIManager.RegisterPopupWindow(storageWindow);
        }
        UIManager.ShowPopupWindow(storageWindow);
    }

    /**
     * On back button handler
     */

    public void OnBackPressed()
    {
        if (storageWindow != null && storageWindow.IsVisible)
        {
            storageWindow.Close();
        }
        else if (buyInventorySlotWindow != null && buyInventorySlotWindow.IsVisible)
        {
            buyInventorySlotWindow.Close();
        }
        else
        {
            Close();
        }
    }

    /// <summary>
    /// Static, so they are looked up from the scene's IAPProvider once and shared by every
    /// LevelWindow.
    /// </summary>
    private static GameIAP gameIAP;
    private static ObvoTo.IAP.IAPManager iapManager;
    /// <summary>
    /// Set by the Waiting message's cancel callback and polled by CShowAddInventorySlotWindow.
    /// </summary>
    private bool cancelRequest;
    private BuyInventorySlotWindow buyInventorySlotWindow;

    private void TryAddInventorySlot()
    {
        if (gameIAP == null)
        {
            IAPProvider iapProvider = FindObjectOfType<IAPProvider>();
            gameIAP = iapProvider.GameIAP;
            iapManager = iapProvider.IAPManager;
        }

        StartCoroutine(CShowAddInventorySlotWindow());
    }

    /// <summary>
    /// Polls the listing request once per frame. A cancel ends the coroutine right away, without
    /// hiding the popup or showing any result. On success the purchase popup is built on first use
    /// and AddBoughtSlots is subscribed only then, so it is never attached twice; on failure a
    /// network error message is shown.
    /// </summary>
    private IEnumerator CShowAddInventorySlotWindow()
    {
        cancelRequest = false;
        UIManager.ShowMessage("Waiting...", CancelRequest);

        iapManager.RequestProductListings();

        while (iapManager.Requesting)
        {
            yield return null;

            if (cancelRequest)
            {
                yield break;
            }
        }

        UIManager.HidePopup();

        if (iapManager.Success)
        {
            if (buyInventorySlotWindow == null)
            {
                var obj = UIManager.CreateUI("Window/BuyInventorySlotWindow");
                buyInventorySlotWindow = obj.GetComponent<BuyInventorySlotWindow>();
                buyInventorySlotWindow.InitIAP(gameIAP, iapManager);
                iapManager.OnPurchased += AddBoughtSlots;
                UIManager.RegisterPopupWindow(buyInventorySlotWindow);
            }

            UIManager.ShowPopupWindow(buyInventorySlotWindow);
        }
        else
        {
            UIManager.ShowMessage("Network error.", null);
        }
    }

    private void CancelRequest()
    {
        cancelRequest = true;
    }

    /// <summary>
    /// Runs on every store purchase once the slot window exists. Builds, empty, the slots bought
    /// since, keeping the add button last until all five are owned.
    /// </summary>
    private void AddBoughtSlots(string productID)
    {
        var slotCount = PersonalManager.Instance.InventorySlotCount;
        for (var i = 0; i < slotCount; i++)
        {
            // A null default icon marks an unbuilt slot. Example: going from 3 to 4 owned slots
            // builds slot 3 with its icon and count hidden, so its default icon shows.
            if (defaultImgObjects[i] == null)
            {
                AddInventorySlot(i);
                slotImages[i].gameObject.SetActive(false);
                slotCountPanels[i].SetActive(false);
            }
        }
        // New slots are appended at the end, so the add button is moved back behind them; once
        // five are owned it is removed.
        if (slotCount < 5)
            addInventoryObj.transform.SetAsLastSibling();
        else if (addInventoryObj != null)
            Destroy(addInventoryObj);
    }

    /// <summary>
    /// Unsubscribes only when the purchase popup exists, the same condition under which
    /// AddBoughtSlots was subscribed on the shared static manager.
    /// </summary>
    protected override void OnDestroy()
    {
        if (buyInventorySlotWindow != null)
            iapManager.OnPurchased -= AddBoughtSlots;
    }
}
