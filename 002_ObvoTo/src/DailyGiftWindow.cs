/// <summary>
/// Runs a daily gift calendar with 20 normal day slots and 4 special slots, plus a separate battle
/// reward window driven by a 10-entry claim state array. Awake loads the last claim date into
/// static fields, loads or builds the reward tables, wires the UI and advances the day counter by
/// the number of calendar days elapsed; UpdateUI then paints each slot from the state arrays
/// PersonalManager returns. Clicking a slot opens a lazily built 3D box overlay whose coroutine
/// grants the reward, animates the item model and waits for a click or Escape before hiding.
/// PersonalManager holds all persistent progress, and this class reads it back after each change.
/// </summary>
internal class DailyGiftWindow : ORWindow {
	private const int DAILY_COUNT = 20;
	private const int MAX_DAILY_DAY = 19;
	private const int SPECIAL_DAY = 6;
	private const int SPECIAL_COUNT = 4;
	
	/// <summary>
	/// Static, so the last claim date is shared by every instance and outlives the window; -1 means
	/// not yet loaded from PersonalManager, which Awake does only once.
	/// </summary>
	private static int lastYear = -1;
	private static int lastMonth;
	private static int lastDay;
	
	private PersonalManager personalManager;
	private ItemType[] normalItems;
	private RewardItem[] specialItems;
	
	private UnityEngine.UI.Button[] normalButtons;
	private UnityEngine.UI.Image[] normalImages;
	private UnityEngine.UI.Text[] normalTexts;
	
	private UnityEngine.UI.Button[] specialButtons;
	private UnityEngine.UI.Image[] specialImages;
	private UnityEngine.UI.Text[] specialTexts;

	#region Check gift settings	
	protected override void Awake() {
		base.Awake();
		
		personalManager = PersonalManager.Instance;
		// After the first load, a later instance keeps the date CheckGift last wrote rather than
		// rereading the stored one.
		if (lastYear < 0) {
			lastYear = personalManager.LastDailyYear;
			lastMonth = personalManager.LastDailyMonth;
			lastDay = personalManager.LastDailyDay;
		}
		
		// Order matters: rewards must exist before CheckGift, which may replace them on rollover,
		// and InitUI must fill the slot arrays that UpdateUI indexes in Start.
		InitRewards();
		InitUI();
		CheckGift();
	}
	
	private void Start() {
		UpdateUI();
	}
	
	private void InitRewards() {
		// A stored year above zero means gift tables were saved before; otherwise this is a first
		// run and the default tables are built and stored.
		if (personalManager.LastDailyYear > 0) {
			normalItems = personalManager.GetNormalGifts();
			specialItems = personalManager.GetSpecialGifts();
		}
		else
			ResetRewards();
	}
	
	/// <summary>
	/// Builds the default tables: one item per day for slots 0 to 19 and four specials of 5 each,
	/// then hands both to PersonalManager so they are saved with the reset.
	/// </summary>
	private void ResetRewards() {
		normalItems = new ItemType[DAILY_COUNT];
		normalItems[0] = ItemType.Strawberry;
		normalItems[1] = ItemType.Carrot;
		normalItems[2] = ItemType.Strawberry;
		normalItems[3] = ItemType.Strawberry;
		normalItems[4] = ItemType.Carrot;
		normalItems[5] = ItemType.Candy;
		normalItems[6] = ItemType.Strawberry;
		normalItems[7] = ItemType.Strawberry;
		normalItems[8] = ItemType.Candy;
		normalItems[9] = ItemType.Strawberry;
		normalItems[10] = ItemType.Strawberry;
		normalItems[11] = ItemType.Carrot;
		normalItems[12] = ItemType.Carrot;
		normalItems[13] = ItemType.Candy;
		normalItems[14] = ItemType.Carrot;
		normalItems[15] = ItemType.Banana;
		normalItems[16] = ItemType.Candy;
		normalItems[17] = ItemType.Carrot;
		normalItems[18] = ItemType.Banana;
		normalItems[MAX_DAILY_DAY] = ItemType.Candy;
		
		specialItems = new RewardItem[SPECIAL_COUNT];
		specialItems[0] = new RewardItem(ItemType.Melon, 5);
		specialItems[1] = new RewardItem(ItemType.IceCream, 5);
		specialItems[2] = new RewardItem(ItemType.Peach, 5);
		specialItems[3] = new RewardItem(ItemType.Lollipop, 5);
		
		personalManager.ResetGifts(normalItems, specialItems);
	}
	
	private bool IsNextDate(System.DateTime now) {
		// True when no date is stored yet or today is later than the last stored date.
		return lastYear <= 0 || now > new System.DateTime(lastYear, lastMonth, lastDay);
	}
	
	private bool CheckGift() {
		System.DateTime now = System.DateTime.Today;
		
		if (IsNextDate(now)) {
			// The new day index is the stored day plus the days elapsed, e.g. stored day 4 and a
			// last date three days ago gives 7.
			int inc = personalManager.DailyDay;

			// tambah hari
			if (lastYear > 0) {
				System.TimeSpan span = now.Subtract(new System.DateTime(lastYear, lastMonth, lastDay));
				inc += span.Days;
			}
			
			// roll over
			if (inc > MAX_DAILY_DAY) {
				ResetRewards();
				inc %= DAILY_COUNT;
			}
			
			personalManager.UpdateDailyReward(inc);
			// Only the in-memory static date is updated here; it is also what IsNextDate compares
			// against on the next call.
			lastYear = now.Year;
			lastMonth = now.Month;
			lastDay = now.Day;
			
			return true;
		}
		else
			return false;
	}
	#endregion
	
	#region Claim gift
	/// <summary>
	/// The item is read at DailyDay after GiveNormalGift runs, so the returned type follows
	/// whatever index that call leaves in place.
	/// </summary>
	private ItemType GiveReward() {
		personalManager.GiveNormalGift();
		UpdateUI();
		
		return normalItems[personalManager.DailyDay];
	}
	
	private RewardItem GiveSpecialReward(int week) {
		personalManager.GiveSpecialGift(week);
		UpdateUI();
			
		return specialItems[week];
	}
	#endregion
	
	#region UI settings
	private void InitUI() {
		normalButtons = new UnityEngine.UI.Button[DAILY_COUNT];
		normalImages = new UnityEngine.UI.Image[normalButtons.Length];
		normalTexts = new UnityEngine.UI.Text[normalButtons.Length];
		
		specialButtons = new UnityEngine.UI.Button[SPECIAL_COUNT];
		specialImages = new UnityEngine.UI.Image[specialButtons.Length];
		specialTexts = new UnityEngine.UI.Text[specialButtons.Length];
		
		UnityEngine.Transform content = GetContentTransform();
		UnityEngine.UI.Button button;
		UnityEngine.UI.Image image;
		UnityEngine.UI.Text text;
		UnityEngine.Events.UnityAction action;
		
		UnityEngine.Transform normalGifts = content.Find("NormalGift");
		int i = 0;
		// Slots are matched to array indexes by child order under NormalGift, so the scene must
		// hold exactly DAILY_COUNT children in day order.
		foreach (UnityEngine.Transform child in normalGifts) {
			button = child.GetComponent<UnityEngine.UI.Button>();
			image = child.Find("Icon").GetComponent<UnityEngine.UI.Image>();
			text = child.Find("Text").GetComponent<UnityEngine.UI.Text>();
			
			// The loop variable is copied so each listener captures its own day; capturing i
			// directly would hand every button the final count.
			int day = i;
			action = () => OnNormalClicked(day);
			button.onClick.AddListener(action);
			
			normalButtons[i] = button;
			normalImages[i] = image;
			normalTexts[i] = text;			
			++i;
		}
		
		UnityEngine.Transform specialGifts = content.Find("SpecialGift");
		i = 0;
		foreach (UnityEngine.Transform child in specialGifts) {
			button = child.GetComponent<UnityEngine.UI.Button>();
			image = child.Find("Icon").GetComponent<UnityEngine.UI.Image>();
			text = child.Find("Text").GetComponent<UnityEngine.UI.Text>();
			
			int week = i;
			action = () => OnSpecialClicked(week);
			button.onClick.AddListener(action);
			
			specialButtons[i] = button;
			specialImages[i] = image;
			specialTexts[i] = text;
			++i;
		}
		
		button = content.Find("ClaimButton").GetComponent<UnityEngine.UI.Button>();
		button.onClick.AddListener(ShowClaimCouponWindow);
		
		button = content.Find("RewardButton").GetComponent<UnityEngine.UI.Button>();
		button.onClick.AddListener(ShowBattleRewardWindow);

		// The reward button overlay is shown when any of the 10 battle reward entries is 0, the
		// state the reward window treats as ready to claim.
		overlayReward = content.Find("RewardButton").Find("Overlay").gameObject;
		overlayReward.SetActive(false);
		for (int j = 0; j < 10; j++) {
			if (personalManager.ClaimedBluetooth[j] == 0) overlayReward.SetActive(true);
		}
	}

	private void ShowHelper(int input)
	{
		UIManager.ShowMessage("Please win against " + input + " different friends to get this item.",
							  null);
	}

	/// <summary>
	/// Marks battle reward idx as claimed, refreshes the reward window, then grants it: idx 4 and 9
	/// give crystals, and the other eight index an item table.
	/// </summary>
	private void ShowHelper2(string input, int idx)
	{
		UIManager.ShowMessage("Congratulations! You got " + input,
							  null);

		int[] asal = personalManager.ClaimedBluetooth;
		asal[idx] = 1;

		// Assigns the edited array back through the property so PersonalManager receives the
		// change.
		personalManager.ClaimedBluetooth = asal;

		updateReward();

		if (idx == 4) personalManager.AddCrystal(5000);
		else if (idx == 9) personalManager.AddCrystal(10000);
		else
		{
			int[] itemtypes = new int[8]{12, 17, 13, 18, 14, 15, 16, 19};
			// Indexes 4 and 9 are crystal rewards, so items above 4 shift down one to fill the
			// 8-entry table, e.g. idx 6 becomes 5 and grants item type 15.
			if (idx > 4) idx--;
			personalManager.AddStorageItem((ItemType)itemtypes[idx], 1);
		}

	}
	
	// event handlers
	protected override System.Collections.IEnumerator CEnter() {
		// Re-checks the date on every entry so a day that passed while the window was hidden is
		// picked up before it shows.
		if (CheckGift())
			UpdateUI();
		
		yield return StartCoroutine(base.CEnter());
	}
	
	private void OnNormalClicked(int day) {
		TryOpenBox(false, day);
	}
	
	private void OnSpecialClicked(int week) {
		TryOpenBox(true, week);
	}
	
	/// <summary>
	/// Normal slot states: below 0 shows a question mark with the Button component disabled, above
	/// 0 shows the item as claimed, and 0 is clickable only on today's slot, otherwise closed.
	/// </summary>
	private void UpdateUI() {
		int today = personalManager.DailyDay;

		// load fixed sprites
		UnityEngine.Sprite questionMark = UIManager.LoadUISprite("Menu/DailyGift/bp_QMark");
		UnityEngine.Sprite closeSprite = UIManager.LoadUISprite("Menu/Icon/bp_Close");
		
		// get textures
		string[] itemTextures = UIManager.GetItemTextureNames();
		
		// update normal
		int[] states = personalManager.GetNormalGiftStates();
		int count = states.Length;
        for (int i = 0; i < count; ++i) {
			int state = states[i];
			if (state < 0) {
				normalImages[i].sprite = questionMark;
				normalButtons[i].enabled = false;
				normalButtons[i].interactable = true;
				normalTexts[i].gameObject.SetActive(false);
			}
			else if (state > 0) {
				// Item type values are offset by 12 to index the texture name array, so only types
				// from 12 up map to a texture.
				normalImages[i].sprite = UIManager.LoadUISprite("Menu/Item/" + itemTextures[(int)normalItems[i] - 12]);
				normalButtons[i].enabled = true;
				normalButtons[i].interactable = false;
				normalTexts[i].text = "Claimed";
				normalTexts[i].gameObject.SetActive(true);
			}
			else if (i == today) {
				normalImages[i].sprite = UIManager.LoadUISprite("Menu/DailyGift/GiftBox");
				normalButtons[i].enabled = true;
				normalButtons[i].interactable = true;
				normalTexts[i].gameObject.SetActive(false);
			}
			else {
				normalImages[i].sprite = closeSprite;
				normalButtons[i].enabled = true;
				normalButtons[i].interactable = false;
				normalTexts[i].gameObject.SetActive(false);
			}
		}
		
		// update special
		states = personalManager.GetSpecialGiftStates();
		count = states.Length;
		for (int i = 0; i < count; ++i) {
			// Special states: -2 is hidden, -1 is ready to open, above 0 is claimed, and any other
			// value, including 0, shows the closed sprite.
			int week = states[i];
			if (week == -2) {
				specialImages[i].sprite = questionMark;
				specialButtons[i].enabled = false;
				specialButtons[i].interactable = true;
				specialTexts[i].gameObject.SetActive(false);
			}
			else if (week == -1) {
				specialImages[i].sprite = UIManager.LoadUISprite("Menu/DailyGift/SpecialGiftBox");
				specialButtons[i].enabled = true;
				specialButtons[i].interactable = true;
				specialTexts[i].gameObject.SetActive(false);
			}
			else if (week > 0) {
				specialImages[i].sprite = UIManager.LoadUISprite("Menu/Item/" + itemTextures[(int)specialItems[i].Type - 12]);
				specialButtons[i].enabled = true;
				specialButtons[i].interactable = false;
				specialTexts[i].text = "Claimed";
				specialTexts[i].gameObject.SetActive(true);
			}
			else {
				specialImages[i].sprite = closeSprite;
				specialButtons[i].enabled = true;
				specialButtons[i].interactable = false;
				specialTexts[i].gameObject.SetActive(false);
			}
		}
	}
	#endregion

	#region Open Box
	private bool specialGift;
	private int iGift;
	
	private const float BOX_VIEW_X = 0.5f;
	private const float BOX_VIEW_Y = 0.4235845f;
	private const float BOX_VIEW_Z = 5.474439f;
	/// <summary>
	/// ViewportToWorldPoint takes z as distance from the camera, so the box sits at this fixed
	/// depth in front of the main camera at horizontal centre.
	/// </summary>
	private static readonly UnityEngine.Vector3 boxViewportPos = new UnityEngine.Vector3(BOX_VIEW_X, BOX_VIEW_Y, BOX_VIEW_Z);
	
	private UnityEngine.GameObject openBoxLayer;
	private UnityEngine.UI.Text messageText;
	private UnityEngine.UI.Button openButton;
	private UnityEngine.UI.Button cancelButton;
	
	private MysteriousBox box;
	private UnityEngine.Material boxMat;
	private UnityEngine.Texture normalBoxTex;
	private UnityEngine.Texture specialBoxTex;
	
	/// <summary>
	/// Cached item models for item types 12 to 19, one slot each, created on first use by
	/// GetRewardTransform.
	/// </summary>
	private UnityEngine.Transform[] rewardTransforms = new UnityEngine.Transform[8];
	
	private UnityEngine.GameObject overlayReward;

	private ORWindow battleRewardWindow;
	private UnityEngine.UI.Button[] bNormalReward;
	private UnityEngine.UI.Image[] iNormalReward;
	private UnityEngine.UI.Text[] tNormalReward;

	private UnityEngine.UI.Button[] bSpecialReward;
	private UnityEngine.UI.Image[] iSpecialReward;
	private UnityEngine.UI.Text[] tSpecialReward;

	private ORWindow claimWindow;
	private UnityEngine.Events.UnityAction OnGiftClaimed;
	
	/// <summary>
	/// Records which slot is being opened for COpenBox, then shows the overlay and box, creating
	/// each on first use.
	/// </summary>
	private void TryOpenBox(bool special, int n) {
		specialGift = special;
		iGift = n;
		
		if (openBoxLayer == null) {
			openBoxLayer = UIManager.CreateUI("OpenBoxLayer");
			openBoxLayer.GetComponent<UnityEngine.Canvas>().worldCamera = UnityEngine.Camera.main;
			
			UnityEngine.Transform panel = openBoxLayer.transform.Find("MessagePanel");
			messageText = panel.Find("Text").GetComponent<UnityEngine.UI.Text>();
			openButton = panel.Find("OpenButton").GetComponent<UnityEngine.UI.Button>();
			cancelButton = panel.Find("CancelButton").GetComponent<UnityEngine.UI.Button>();
			
			openButton.onClick.AddListener(OpenBox);
			cancelButton.onClick.AddListener(CloseBox);
		}
		else {
			// On reuse, the prompt text, alignment and buttons are restored, since COpenBox
			// changes them to show the result.
			messageText.text = "Open Gift Box?";
			messageText.alignment = UnityEngine.TextAnchor.UpperCenter;
			openButton.gameObject.SetActive(true);
			cancelButton.gameObject.SetActive(true);
			openBoxLayer.SetActive(true);
		}
		
		if (box == null) {
			UnityEngine.GameObject go = UIManager.CreateDisplay("Boxes/GiftBox");
			UnityEngine.Transform t = go.transform;
			
			t.position = UnityEngine.Camera.main.ViewportToWorldPoint(boxViewportPos);
			t.rotation = UnityEngine.Quaternion.Euler(30f, 180f, 0f);
			t.localScale = new UnityEngine.Vector3(0.4f, 0.4f, 0.4f);
			
			box = go.GetComponent<MysteriousBox>();
			// Changes go to the shared material, so switching the texture below affects every
			// renderer that uses it.
			boxMat = t.Find("BoxKado").renderer.sharedMaterial;
			normalBoxTex = UIManager.LoadUITexture("Menu/DailyGift/BoxKado256");
			specialBoxTex = UIManager.LoadUITexture("Menu/DailyGift/BoxKadoSpecial256");
		}
		else
			box.SetVisible(true);
		
		boxMat.mainTexture = special ? specialBoxTex : normalBoxTex;
	}
	
	private void OpenBox() {
		StartCoroutine(COpenBox());
	}
	
	private void CloseBox() {
		if (box != null && box.Visible)
			box.SetVisible(false);
		
		if (openBoxLayer != null && openBoxLayer.activeSelf)
			openBoxLayer.SetActive(false);
	}
	
	private System.Collections.IEnumerator COpenBox() {
		// Button components are disabled rather than hidden so the prompt stays visible but a
		// second click cannot start another claim during the animation.
		openButton.enabled = false;
		cancelButton.enabled = false;
		
		box.Open();
		
		yield return new UnityEngine.WaitForSeconds(0.3f);
		
		ItemType rewardType;
		string rewardStr;
		if (specialGift) {
			RewardItem reward = GiveSpecialReward(iGift);
			rewardType = reward.Type;
			rewardStr = "You got " + UIManager.GetItemName(rewardType) + " x" + reward.Count + "!";
			// Claim counters are incremented after the reward is granted and before the handler
			// runs, so a listener sees the updated count.
			personalManager.SpecialDailyClaimed++;
		}
		else {
			rewardType = GiveReward();
			rewardStr = "You got " + UIManager.GetItemName(rewardType) + "!";
			personalManager.DailyClaimed++;
		}
		
		if (OnGiftClaimed != null)
			OnGiftClaimed.Invoke();
		
		UnityEngine.Transform rewardTransform = GetRewardTransform(rewardType);
		UnityEngine.Vector3 startPos = box.Position + new UnityEngine.Vector3(0f, 0f, -0.5f);
		UnityEngine.Vector3 endPos = startPos + new UnityEngine.Vector3(0f, 0.5f, 0f);
		
		rewardTransform.position = startPos;
		
		const float duration = 0.5f;
		float t = 0f;
		// Lerp is driven by t times 2, so the item reaches endPos at 0.5 seconds; Lerp clamps, so
		// the last frame's overshoot stays at endPos.
		while (t < duration) {
			yield return null;
			t += UnityEngine.Time.deltaTime;
			rewardTransform.position = UnityEngine.Vector3.Lerp(startPos, endPos, t * 2f);
		}
		
		messageText.text = rewardStr;
		messageText.alignment = UnityEngine.TextAnchor.MiddleCenter;
		openButton.gameObject.SetActive(false);
		cancelButton.gameObject.SetActive(false);
		// Re-enabled while hidden so that the next TryOpenBox, which only reactivates the objects,
		// gets working buttons.
		openButton.enabled = true;
		cancelButton.enabled = true;
		
		// The pause stops the click that started the claim from also dismissing the result at
		// once.
		yield return new UnityEngine.WaitForSeconds(0.5f);
		
		while (!UnityEngine.Input.GetMouseButtonDown(0) && !UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
			yield return null;
		
		rewardTransform.gameObject.SetActive(false);
		CloseBox();
	}
	
	private UnityEngine.Transform GetRewardTransform(ItemType type) {
		// Types 12 to 19 map to cache slots 0 to 7, e.g. type 15 uses slot 3; a new model has its
		// DisplayModel disabled and is scaled to 0.6.
		if ((int)type >= 12 && (int)type <= 19) {
			int i = (int)type - 12;
			UnityEngine.Transform item = rewardTransforms[i];
			
			if (item == null) {
				UnityEngine.Transform t = UIManager.CreateDisplay("RecoveryItems/" + type).transform;
				t.GetComponent<DisplayModel>().enabled = false;
				
				t.rotation = UnityEngine.Quaternion.identity;
				t.localScale *= 0.6f;
				rewardTransforms[i] = t;
				return t;
			}
			else {
				item.gameObject.SetActive(true);
				return item;
			}
		}
		
		return null;
	}
	
	public override void Close() {
		// While the overlay is up, Close only dismisses the box at the prompt stage; during the
		// animation or result it does nothing, since COpenBox ends that stage itself.
		if (openBoxLayer != null && openBoxLayer.activeSelf) {
			if (openButton.gameObject.activeSelf && openButton.enabled)
				CloseBox();
		}
		else
			base.Close();
	}
	#endregion

	/// <summary>
	/// Slot i of the eight item buttons reads entry i below 4 and entry i+1 from 4 up, which skips
	/// entries 4 and 9; those two drive the crystal buttons in the second loop.
	/// </summary>
	public void updateReward()
	{
		int[] persist = personalManager.ClaimedBluetooth;
		overlayReward.SetActive(false);

		// The overlay is turned off first and turned back on by any entry still at 0.
		for(int i=0;i<8;i++)
		{
			if (i < 4)
			{
				if (persist[i] == 1)
				{
					tNormalReward[i].text = "CLAIMED";
					bNormalReward[i].interactable = false;
				}
				else if (persist[i] == 0)
				{
					overlayReward.SetActive(true);
				}
			}
			else
			{
				if (persist[i+1] == 1)
				{
					tNormalReward[i].text = "CLAIMED";
					bNormalReward[i].interactable = false;
				}
				else if (persist[i+1] == 0)
				{
					overlayReward.SetActive(true);
				}
			}
		}

		// Runs for i = 4 and 9 only, mapped to crystal buttons 0 and 1 by i/5.
		for(int i=4;i<10;i+=5)
		{
			if (persist[i] == 1)
			{
				tSpecialReward[i/5].text = "CLAIMED";
				bSpecialReward[i/5].interactable = false;
			}
			else if (persist[i] == 0)
			{
				overlayReward.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Builds the reward window once; later calls only hide this window and show that one, and its
	/// closed listener shows this window again.
	/// </summary>
	public void ShowBattleRewardWindow()
	{
		if (battleRewardWindow == null)
		{
			string[] itemTextures = UIManager.GetItemTextureNames();
			UnityEngine.Sprite normalBoxSprite = UIManager.LoadUISprite("Menu/DailyGift/GiftBox");

			UnityEngine.GameObject go = UIManager.CreateUI("Window/BluetoothWinWindow");

			battleRewardWindow = go.GetComponent<ORWindow>();
			UIManager.RegisterWindow(battleRewardWindow);

			UnityEngine.Transform content = go.transform.Find("Content");

			var description = content.Find("Keterangan").GetComponent<UnityEngine.UI.Text>();
			description.text = "Win Battle Lab Against Different Friends to claim this reward\n"
			   			     + "Friends defeated " + personalManager.countEnemy() + " / 10";
			UnityEngine.Transform normalGifts = content.Find("NormalGift");
			UnityEngine.Transform specialGifts = content.Find("SpecialGift");

			bNormalReward = new UnityEngine.UI.Button[normalGifts.childCount];
			iNormalReward = new UnityEngine.UI.Image[normalGifts.childCount];
			tNormalReward = new UnityEngine.UI.Text[normalGifts.childCount];

			int[] persist = personalManager.ClaimedBluetooth;

			int i = 0;

			// Maps each of the eight item buttons to a texture name index.
			int[] generator = new int[]{0, 5, 1, 6, 2, 3, 4, 7};
			// Ten handlers indexed by claim entry; each tells how many wins the reward needs, e.g.
			// entry 6 asks for 7 friends.
			UnityEngine.Events.UnityAction[] action = new UnityEngine.Events.UnityAction[]
			{
				() => { ShowHelper(1);},
				() => { ShowHelper(2);},
				() => { ShowHelper(3);},
				() => { ShowHelper(4);},
				() => { ShowHelper(5);},

				() => { ShowHelper(6);},
				() => { ShowHelper(7);},
				() => { ShowHelper(8);},
				() => { ShowHelper(9);},
				() => { ShowHelper(10);}
			};

			// Ten claim handlers indexed the same way as the claim entries.
			UnityEngine.Events.UnityAction[] pTamer = new UnityEngine.Events.UnityAction[]
			{
				() => { ShowHelper2("Strawberry", 0);},
				() => { ShowHelper2("Candy", 1);},
				() => { ShowHelper2("Carrot", 2);},
				() => { ShowHelper2("Ice Cream", 3);},
				() => { ShowHelper2("5000 crystal", 4);},

				() => { ShowHelper2("Banana", 5);},
				() => { ShowHelper2("Melon", 6);},
				() => { ShowHelper2("Peach", 7);},
				() => { ShowHelper2("Lollipop", 8);},
				() => { ShowHelper2("10000 crystal", 9);}
			};

			foreach (UnityEngine.Transform c in normalGifts) {
				bNormalReward[i] = c.GetComponent<UnityEngine.UI.Button>();
				iNormalReward[i] = c.Find("Icon").GetComponent<UnityEngine.UI.Image>();
				tNormalReward[i] = c.Find("Text").GetComponent<UnityEngine.UI.Text>();


				// Each button gets one listener chosen from its state at build time: -1 shows the
				// win count, 0 claims and 1 is disabled; item buttons from 4 up use entry i+1, so
				// button 4 reads entry 5 and shows 6 WIN.
				if (i < 4) {
					iNormalReward[i].sprite = UIManager.LoadUISprite("Menu/Item/" + itemTextures[generator[i]]);

					if(persist[i] == -1)
					{
						tNormalReward[i].text = (i+1) + " WIN";
							bNormalReward[i].onClick.AddListener(action[i]);
					}
					else if(persist[i] == 0)
					{
						tNormalReward[i].text = "CLAIM";
						bNormalReward[i].onClick.AddListener(pTamer[i]);
					}
					else if(persist[i] == 1)
					{
						tNormalReward[i].text = "CLAIMED";
						bNormalReward[i].interactable = false;
					}
				}
				else {
					iNormalReward[i].sprite = UIManager.LoadUISprite("Menu/Item/" + itemTextures[generator[i]]);
					if(persist[i+1] == -1)
					{
						tNormalReward[i].text = (i+2) + " WIN";
							bNormalReward[i].onClick.AddListener(action[i+1]);
					}
					else if(persist[i+1] == 0)
					{
						tNormalReward[i].text = "CLAIM";
						bNormalReward[i].onClick.AddListener(pTamer[i+1]);
					}
					else if(persist[i+1] == 1)
					{
						tNormalReward[i].text = "CLAIMED";
						bNormalReward[i].interactable = false;
					}
				}
				++i;
			}

			bSpecialReward = new UnityEngine.UI.Button[specialGifts.childCount];
			iSpecialReward = new UnityEngine.UI.Image[specialGifts.childCount];
			tSpecialReward = new UnityEngine.UI.Text[specialGifts.childCount];
			// i steps 5 and 10, so buttons 0 and 1 read entries 4 and 9, show 5 WIN and 10 WIN and
			// load crystal sprites 1 and 2.
			i = 5;
			foreach (UnityEngine.Transform c in specialGifts) {
				bSpecialReward[i/5-1] = c.GetComponent<UnityEngine.UI.Button>();
				iSpecialReward[i/5-1] = c.Find("Icon").GetComponent<UnityEngine.UI.Image>();
				tSpecialReward[i/5-1] = c.Find("Text").GetComponent<UnityEngine.UI.Text>();

				iSpecialReward[i/5-1].sprite = UIManager.LoadUISprite("Menu/IAP/imgIAPCrystal" + i/5);
				if(persist[i-1] == -1)
				{
					tSpecialReward[i/5-1].text = i + " WIN";
						bSpecialReward[i/5-1].onClick.AddListener(action[i-1]);
				}
				else if(persist[i-1] == 0)
				{
					tSpecialReward[i/5-1].text = "CLAIM";
					bSpecialReward[i/5-1].onClick.AddListener(pTamer[i-1]);
				}
				else if(persist[i-1] == 1)
				{
					tSpecialReward[i/5-1].text = "CLAIMED";
					bSpecialReward[i/5-1].interactable = false;
				}
				i += 5;
			}

			battleRewardWindow.AddWindowClosedListener(() => { SetVisible(true); });
		}

		SetVisible(false);
		UIManager.ShowWindow(battleRewardWindow);
	}

	/// <summary>
	/// Built once on first use; like the reward window, it hides this window while shown and shows
	/// it again when closed.
	/// </summary>
	private void ShowClaimCouponWindow()
	{
		if (claimWindow == null)
		{
			UnityEngine.GameObject go = UIManager.CreateUI("Window/ClaimCouponWindow");

			claimWindow = go.GetComponent<ORWindow>();
			UIManager.RegisterWindow(claimWindow);
			claimWindow.AddWindowClosedListener(() => { SetVisible(true); });
		}

		SetVisible(false);
		UIManager.ShowWindow(claimWindow);
	}

	/// <summary>
	/// Holds a single handler, so each call replaces the previous one; COpenBox invokes it after
	/// every claim.
	/// </summary>
	public void SetOnGiftClaimedHandler(UnityEngine.Events.UnityAction handler) {
		OnGiftClaimed = handler;
	}
}
