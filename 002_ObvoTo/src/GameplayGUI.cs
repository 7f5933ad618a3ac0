/*
 * Drives the in-game control and HUD canvases for the currently controlled OwnRanger. Awake finds
 * the Control and HUD children and builds the inventory slots, and Start wires the buttons and
 * subscribes to ranger and Gameplay events, so every lookup made in Start relies on Awake having
 * run first. Buttons write flags on ranger.Controller or call ranger methods, and ranger events
 * flow back into the ammo, combo, aim and status displays. A per-frame coroutine moves pooled
 * arrow marks and enemy health bars to follow tracked objects. OnDisable returns pooled items and
 * unsubscribes from the events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;

using ObvoTo.UI;

/// <summary>
/// Handles in-game menu.
/// </summary>
public class GameplayGUI : MonoBehaviour {

	/// <summary>
	/// Pixels added to the font size for the brief combo and break enlargement; UpdateTimer also
	/// uses it as its warning threshold in seconds.
	/// </summary>
	const int FOCUS_SIZE = 10;
	/// <summary>
	/// Cap on how many arrow marks GetMark will ever instantiate; once five exist, further requests
	/// get only pooled ones or null.
	/// </summary>
	const int MAX_MARK = 5;

	#region Fields =========================

	/// <summary>
	/// Cached in Awake and used by both tracking updates to project world positions.
	/// </summary>
	private Camera mainCamera;
	private OwnRanger ranger;

	#region UI Elements ------------------------

	private Transform guiTransform;
	private Transform controlTransform;
	private Transform hudTransform;

	private RepeatButton attackButton;
	private Joystick gunJoystick;
	private Button aimButton;
	/// <summary>
	/// Captured in Start from the button's initial image and pressed sprite; OnAutoAim swaps
	/// between the two.
	/// </summary>
	private Sprite manualAimSprite;
	private Sprite autoAimSprite;
	private Image gunAreaImage;

	// player status
	private Transform tagPanelTransform;
	private RangerStatusPanel statusPanel;

	private Button pauseButton;
	private Button jumpButton;
	private Button dashButton;
	private RepeatButton defendButton;
	private Button henshinButton;
	private Image henshinButtonImage;
	private Button swapWeaponButton;
	/// <summary>
	/// Default icon restored by UpdateHenshinButton; TriggerHenshin switches the icon to
	/// specialSprite.
	/// </summary>
	private Sprite henshinSprite;
	private Sprite specialSprite;

	// gun
	private Text ammoText;

	// combo
	private Text comboText;

	// inventory
	private Item[] items;
	/// <summary>
	/// Sprite names indexed through PersonalManager.GetItemIndex, so the same array is used at
	/// build time and in UpdateInventory.
	/// </summary>
	private string[] spriteNames;
	private Button[] inventoryButtons;
	private Image[] itemImages;
	private Text[] countTexts;
	private Inventory inventory;

	// combo count
	private bool comboBreak = false;
	/// <summary>
	/// Font size read from the prefab before any enlargement, so the combo coroutines can always
	/// restore it.
	/// </summary>
	private int defaultComboSize;
	/// <summary>
	/// Set while ShowComboHit is enlarging the text, so overlapping hits only change the text and
	/// do not stack size changes.
	/// </summary>
	private bool animComboHit = false;

	// controlled character status
	private GameObject[] rangerPanels;
	private Image[] avatarImages;
	private Image[] healthBarImages;
	private Image[] specialBarImages;

	// tracking
	private Transform trackGUITransform;
	private float trackGUIInverseScale;
	private Sprite[] trackTex;
	/// <summary>
	/// Viewport coordinates at which a mark sits flush with the right edge; they are computed from
	/// the first mark's size and -1 means not yet computed.
	/// </summary>
	private float xMarkEnd = -1f;
	private float yMarkEnd = -1f;
	private int markCount = 0;
	/// <summary>
	/// Marks freed by StopTrackObject or OnDisable are kept inactive here and reused before any new
	/// one is instantiated.
	/// </summary>
	private ObjectPool<RectTransform> markPool = new ObjectPool<RectTransform>();
	private List<ObjectTracker> objectTrackers = new List<ObjectTracker>();

	/// <summary>
	/// Pool for ordinary enemy bars only; the boss uses the single bossHealthBar, which is kept
	/// rather than pooled.
	/// </summary>
	private ObjectPool<EntityHealthBar> enemyHealthBarPool = new ObjectPool<EntityHealthBar>();
	private EntityHealthBar bossHealthBar;
	private List<EnemyHealthTracker> enemyHealthTrackers = new List<EnemyHealthTracker>();

	// chat
	private ChatManager chatManager;

	// damage
	private DamageGUI damageGUI;

	// mission log
	private MissionPanel missionPanel;

	// time
	private Text timerText;
	private Color timerColor;
	/// <summary>
	/// True while the CWarnTime coroutine should keep flashing the timer; clearing it ends the loop
	/// on its next cycle.
	/// </summary>
	private bool warnTime = false;

	#endregion

	#endregion

	#region Properties ========================

	public Joystick GunJoystick {
		get {
			return gunJoystick;
		}
	}

	#endregion

	#region Message Callbacks ========================

	/// <summary>
	/// Runs before Start, so controlTransform and hudTransform must be set here for GetControl and
	/// GetHUD to work in Start.
	/// </summary>
	void Awake() {
		mainCamera = Camera.main;

		guiTransform = GetComponent<Transform>();
		controlTransform = guiTransform.Find("Control");
		hudTransform = guiTransform.Find("HUD");

		damageGUI = guiTransform.Find("DamageGUI").GetComponent<DamageGUI>();
		missionPanel = GetHUD<MissionPanel>("MissionPanel");
		gunJoystick = GetControl<Joystick>("GunJoystick");
		gunAreaImage = gunJoystick.GetComponent<Image>();

		// Holding the gun joystick raises Pressed, which sets the attack flag just as the melee
		// button does, with a delay of 0.25 seconds.
		RepeatAdapter ga = gunJoystick.GetComponent<RepeatAdapter>();
		ga.Pressed += TriggerAttack;
		ga.delay = 0.25f;

		// Tutorial games get no inventory panel, which leaves inventoryButtons null, so
		// UpdateInventory must not be called then.
		if (!GameManager.Tutorial) {
			InitInventory();
		}
	}

	/// <summary>
	/// Looks the child up by path under Control on each call; a missing path gives a null from Find
	/// and the call throws.
	/// </summary>
	T GetControl<T>(string name) where T : Component {
		return controlTransform.Find(name).GetComponent<T>();
	}

	T GetHUD<T>(string name) where T : Component {
		return hudTransform.Find(name).GetComponent<T>();
	}

	void Show(Component c, bool show) {
		c.gameObject.SetActive(show);
	}

	// Use this for initialization
	void Start() {
		// tracking
		InitTrackGUI();

		// The ranger comes from GameManager here, not in Awake, and every listener below reads the
		// ranger field when it fires, so a later OnRangerChanged redirects them.
		GameManager gameManager = GameManager.Instance;
		ranger = gameManager.Character;

		#region Initialize UI elements

		// === controls ===
		// melee attack button
		attackButton = GetControl<RepeatButton>("AttackButton");
		attackButton.AddOnPressedListener(TriggerAttack);

		jumpButton = GetControl<Button>("JumpButton");
		jumpButton.onClick.AddListener(() => { ranger.Controller.Jump = true; });

		dashButton = GetControl<Button>("DashButton");
		dashButton.onClick.AddListener(() => { ranger.Controller.Dash = true; });

		defendButton = GetControl<RepeatButton>("DefendButton");
		// Sets Defend only while it is false, so holding the button does not reassign a flag that
		// is already on.
		defendButton.AddOnPressedListener(() => {
			RangerController c = ranger.Controller;
			if (!c.Defend) {
				c.Defend = true;
			}
		});

		// auto aim button
		aimButton = GetControl<Button>("BottomRightPanel/AutoAimButton");
		aimButton.onClick.AddListener(() => {
			ranger.AutoAim = !ranger.AutoAim;
		});
		// The pressed sprite of the button's sprite state becomes the auto-aim icon, and the
		// current image the manual one.
		manualAimSprite = aimButton.image.sprite;
		autoAimSprite = aimButton.spriteState.pressedSprite;

		// weapon swapping
		swapWeaponButton = GetControl<Button>("BottomRightPanel/SwapWeaponButton");
		// Swapping is wired only when both punch and gun are allowed; otherwise the button is made
		// non-interactable and covered.
		if (gameManager.AllowPunch && gameManager.AllowGun) {
			swapWeaponButton.onClick.AddListener(() => { ranger.SwapWeapon(); });
		} else {
			swapWeaponButton.interactable = false;

			// overlay disabled mark
			GameObject disMark = UIManager.CreateUI("Button/DisabledImage");
			RectTransform rt = disMark.GetComponent<RectTransform>();
			rt.SetParent(swapWeaponButton.transform, false);
			// Made the last child so the disabled mark draws over the button's own graphics.
			rt.SetAsLastSibling();
		}

		// pause button
		pauseButton = GetControl<Button>("PauseButton");
		pauseButton.onClick.AddListener(() => {
			gameManager.Pause(true);
		});

		henshinButton = GetControl<Button>("HenshinButton");
		henshinButton.onClick.AddListener(TriggerHenshin);
		henshinButtonImage = henshinButton.transform.Find("Icon").GetComponent<Image>();
		// Hidden at the start; it appears only when UpdateHenshinButton finds special points at
		// their maximum.
		Show(henshinButton, false);
		henshinSprite = henshinButtonImage.sprite;
		specialSprite = UIManager.LoadUISprite("Menu/Gameplay/bp_Special_52px");

		// === hud ===
		// gun ammo
		ammoText = GetHUD<Text>("AmmoPanel/AmmoText");
		ammoText.text = ranger.Ammo.ToString();

		// combo
		comboText = GetHUD<Text>("ComboText");
		// Read before the first Show call and before any coroutine changes the size.
		defaultComboSize = comboText.fontSize;
		Show(comboText, false);

		// Must come after attackButton, gunJoystick and aimButton are set and the aim sprites
		// captured, since it toggles all of them.
		RefreshCombatUI();

		// status bar
		statusPanel = GetHUD<RangerStatusPanel>("StatusPanel");
		statusPanel.OnRangerChanged(ranger);

		#endregion

		StartCoroutine(UpdateTrackUI());

		// Subscribed in Start and removed in OnDisable on the ranger then current.
		Gameplay.RangerChanged += OnRangerChanged;
		ranger.OnAmmoChanged += OnAmmoChanged;
		ranger.OnComboChained += OnComboChained;
		ranger.OnWeaponSwapped += OnWeaponSwapped;
	}

	void TriggerAttack() {
		ranger.Controller.Attack = true;
	}

	#endregion

	#region Item Inventory ========================

	private GameObject CreateInventoryPanel() {
		GameObject panel = (GameObject)Instantiate(Resources.Load("Prefabs/uGUI/InventoryPanel"));
		return panel;
	}

	/// <summary>
	/// Clones whatever object it is given; InitInventory passes the loaded InventoryButton prefab.
	/// </summary>
	private GameObject CreateInventoryButton(GameObject inventoryButton) {
		return (GameObject)Instantiate(inventoryButton);
	}

	void InitInventory() {
		inventory = Inventory.Instance;
		items = inventory.GetItems();

		// The slot count comes from PersonalManager while items comes from Inventory, so items
		// must hold at least items_count entries.
		int items_count = PersonalManager.Instance.InventorySlotCount;
		Transform panelTransform = CreateInventoryPanel().transform;
		panelTransform.SetParent(controlTransform, false);

		spriteNames = UIManager.GetItemTextureNames();

		inventoryButtons = new Button[items_count];
		itemImages = new Image[items_count];
		countTexts = new Text[items_count];

		GameObject prefab = Resources.Load<GameObject>("Prefabs/uGUI/Button/InventoryButton");

		for (int i = 0; i < items_count; i++) {
			Item item = items[i];
			GameObject buttonObj = CreateInventoryButton(prefab);
			buttonObj.name = "Slot" + i;
			Transform t = buttonObj.transform;
			t.SetParent(panelTransform, false);
			buttonObj.GetComponent<ButtonSFX>().ClickSFXName = "ItemButton";

			Image image = t.Find("Icon").GetComponent<Image>();
			Text countText = t.Find("CountText").GetComponent<Text>();

			// A for-loop variable is shared by all lambdas made in the loop, so without this copy
			// every button would use the final value of i.
			int idx = i; // capture index

			// setup using item
			Button button = buttonObj.GetComponent<Button>();
			button.onClick.AddListener(() => {
				// A negative result is treated as nothing used; otherwise the count, visibility
				// and effect are refreshed.
				int n = inventory.Use(idx, ranger);
				if (n >= 0) {
					int count = items[idx].Quantity;
					countText.text = count.ToString();
					if (count == 0) {
						buttonObj.SetActive(false);
					}

					// usage effect
					ItemType type = items[idx].Type;
					Vector3 pos = new Vector3(0f, 5f, 0f);
					// Item types from HealthPotion onward map to consecutive FX entries from
					// StrawberryFX; a HealthPotion plays StrawberryFX itself and the next type the
					// entry after it.
					ParticleManager.Instance.PlayFX(ParticleManager.FXType.StrawberryFX + ((int)type - (int)ItemType.HealthPotion), ranger.transform, pos);
				}
			});

			inventoryButtons[i] = button;
			itemImages[i] = image;
			countTexts[i] = countText;

			// initialize item images
			if (item.Quantity > 0) {
				Sprite icon = UIManager.LoadUISprite("Menu/Item/" + spriteNames[PersonalManager.GetItemIndex(item.Type)]);
				image.sprite = icon;
				countText.text = item.Quantity.ToString();
			} else {
				buttonObj.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Despite its name, melee is true when the gun is in use, so the gun joystick and aim button
	/// show and the melee attack button hides.
	/// </summary>
	void RefreshCombatUI() {
		bool melee = ranger.UsingGun;
		Show(attackButton, !melee);
		Show(gunJoystick, melee);
		Show(aimButton, melee);
		OnAutoAim(ranger.AutoAim);
	}

	/// <summary>
	/// On success the button hides once RangerMode is on; otherwise it stays visible with the
	/// special icon.
	/// </summary>
	void TriggerHenshin() {
		if (ranger.TryHenshin()) {
			if (ranger.RangerMode) {
				Show(henshinButton, false);
			} else {
				henshinButtonImage.sprite = specialSprite;
			}
		}
	}

	/// <summary>
	/// Does nothing while in RangerMode; outside it, the button shows only when SpecialPoint equals
	/// maxSP exactly.
	/// </summary>
	void UpdateHenshinButton() {
		if (!ranger.RangerMode) {
			if (ranger.SpecialPoint == ranger.Stat.maxSP) {
				Show(henshinButton, true);
				henshinButtonImage.sprite = henshinSprite;
			} else {
				Show(henshinButton, false);
			}
		}
	}

	#endregion

	#region Messages ========================

	/// <summary>
	/// In auto aim the gun joystick and its area image are disabled, leaving aiming to the ranger.
	/// </summary>
	public void OnAutoAim(bool autoAim) {
		if (autoAim) {
			aimButton.image.sprite = autoAimSprite;
		} else {
			aimButton.image.sprite = manualAimSprite;
		}

		gunJoystick.Enabled = !autoAim;
		gunAreaImage.enabled = !autoAim;
	}

	void OnAmmoChanged(int ammo) {
		ammoText.text = ammo.ToString();
	}

	public void OnHenshin() {
		UpdateHenshinButton();
		statusPanel.OnHenshin();
		RefreshCombatUI();
	}

	public void OnSpecialMax() {
		UpdateHenshinButton();
	}

	public void OnLevelUp() {
		statusPanel.OnLevelUp();
	}

	public void OnHealthChanged() {
		statusPanel.UpdateHealth();
	}

	public void OnSpecialChanged() {
		statusPanel.UpdateSpecial();
	}

	public void OnExpChanged() {
		statusPanel.UpdateExp();
	}

	public void OnAvatarIconChanged() {
		statusPanel.UpdateAvatarIcon();
	}

	/// <summary>
	/// Swapping characters rebuilds everything that depends on the ranger: the button state, the
	/// combat controls, the ammo and the status panel.
	/// </summary>
	internal void OnRangerChanged(OwnRanger newRanger) {
		ranger = newRanger;
		UpdateHenshinButton();
		RefreshCombatUI();

		OnAmmoChanged(newRanger.Ammo);

		statusPanel.OnRangerChanged(newRanger);
	}

	void OnWeaponSwapped(bool usingGun) {
		RefreshCombatUI();
	}

	/// <summary>
	/// A positive count shows or refreshes the hit text; zero or less starts the break animation
	/// only when the text is visible and no break is already running.
	/// </summary>
	void OnComboChained(int nCombo) {
		if (nCombo > 0) {
			// Clearing the flag here stops a running ShowComboBreak from hiding the text when its
			// one-second wait ends.
			if (comboBreak) {
				comboBreak = false;
			}

			if (!comboText.gameObject.activeSelf) {
				Show(comboText, true);
			}

			StartCoroutine(ShowComboHit(nCombo));
		} else if (comboText.gameObject.activeSelf && !comboBreak) {
			StartCoroutine(ShowComboBreak());
		}
	}

	/// <summary>
	/// For example, a chain of 3 shows "3 HIT" enlarged by 10 points for 0.1 seconds; a hit
	/// arriving during that window only updates the text.
	/// </summary>
	IEnumerator ShowComboHit(int nCombo) {
		comboText.text = nCombo + " HIT";

		if (!animComboHit) {
			animComboHit = true;
			comboText.fontSize = defaultComboSize + FOCUS_SIZE;
			yield return new WaitForSeconds(0.1f);
			comboText.fontSize = defaultComboSize;
			animComboHit = false;
		}
	}

	/// <summary>
	/// Enlarges "BREAK!!" for 0.1 seconds, waits another 0.9, then hides the text only if no new
	/// hit has cleared comboBreak.
	/// </summary>
	IEnumerator ShowComboBreak() {
		comboBreak = true;

		comboText.text = "BREAK!!";
		comboText.fontSize = defaultComboSize + FOCUS_SIZE;
		yield return new WaitForSeconds(0.1f);
		comboText.fontSize = defaultComboSize;

		yield return new WaitForSeconds(0.9f);

		if (comboBreak) {
			Show(comboText, false);
		}
	}

	#endregion

	#region STATUS ========================

	GameObject CreateTagPanel() {
		GameObject tagPanel = (GameObject)Instantiate(Resources.Load("Prefabs/uGUI/TagPanel"));
		return tagPanel;
	}

	GameObject CreateRangerPanel() {
		GameObject rangerPanel = (GameObject)Instantiate(Resources.Load("Prefabs/uGUI/RangerPanel"));
		return rangerPanel;
	}

	/// <summary>
	/// Does nothing for an empty array; otherwise it builds one panel per ranger under a tag panel
	/// on the HUD.
	/// </summary>
	void InitRangerPanel(OwnRanger[] tagRangers) {
		if (tagRangers.Length > 0) {
			GameObject tagObj = CreateTagPanel();
			tagPanelTransform = tagObj.transform;
			AddChildHUD(tagPanelTransform);

			int count = tagRangers.Length;
			rangerPanels = new GameObject[count];
			avatarImages = new Image[count];
			healthBarImages = new Image[count];
			specialBarImages = new Image[count];

			for (int i = 0, x = 0; i < count; i++) {
				// create panel for each ranger
				GameObject rpObj = CreateRangerPanel();
				RectTransform rpTransform = rpObj.GetComponent<RectTransform>();
				rpTransform.SetParent(tagPanelTransform, false);
				rpTransform.anchoredPosition = new Vector2(x, 0f);

				Image avatarIcon = rpTransform.Find("AvatarIcon").GetComponent<Image>();
				Image healthBar = rpTransform.Find("HealthBar").GetComponent<Image>();
				Image specialBar = rpTransform.Find("SpecialBar").GetComponent<Image>();

				rangerPanels[i] = rpObj;
				avatarImages[i] = avatarIcon;
				healthBarImages[i] = healthBar;
				specialBarImages[i] = specialBar;

				// Panels are spaced 45 units apart, so three rangers sit at x = 0, 45 and 90.
				x += 45;
			}

			UpdateRangerPanel(tagRangers);
		}
	}

	/// <summary>
	/// Fills are fractions of the stat maximums; 30 health of a maxHP of 120 gives a fill of 0.25.
	/// </summary>
	void UpdateRangerPanel(OwnRanger[] tagRangers) {
		int i = 0;
		if (tagRangers != null) {
			for (int count = tagRangers.Length; i < count; i++) {
				OwnRanger ranger = tagRangers[i];
				avatarImages[i].sprite = ranger.AvatarIcon;

				Image healthBar = healthBarImages[i];
				Image specialBar = specialBarImages[i];

				float health = (float)ranger.Health / ranger.Stat.maxHP;
				healthBar.fillAmount = health;
				float special = (float)ranger.SpecialPoint / ranger.Stat.maxSP;
				specialBar.fillAmount = special;
			}
		}

		// Any panel past the given rangers is destroyed; with a null array, i stays 0 and every
		// panel goes.
		for (; i < rangerPanels.Length; i++) {
			if (rangerPanels[i] != null) {
				Destroy(rangerPanels[i]);
			}
		}
	}

	#endregion

	#region Tracking ------------------------

	void InitTrackGUI() {
		trackGUITransform = guiTransform.Find("TrackGUI");
		// Health bars are placed from screen pixels, so this inverse of the canvas scale converts
		// them; a scale factor of 2 gives 0.5.
		trackGUIInverseScale = 1f / trackGUITransform.GetComponent<Canvas>().scaleFactor;
		// Indexed by TrackType cast to int; Boss reuses the enemy pointer sprite.
		trackTex = new Sprite[4];
		trackTex[(int)TrackType.Ammo] = GetMarkTexture("ammo_pointer");
		trackTex[(int)TrackType.Weapon] = GetMarkTexture("weapon_pointer");
		trackTex[(int)TrackType.Enemy] = GetMarkTexture("enemy_pointer");
		trackTex[(int)TrackType.Boss] = trackTex[(int)TrackType.Enemy];
	}

	/// <summary>
	/// Takes a pooled mark first and instantiates a new one only while fewer than MAX_MARK exist;
	/// markCount is never lowered, so at most five marks exist in total.
	/// </summary>
	RectTransform GetMark() {
		RectTransform markTransform = markPool.Get();

		if (markTransform == null) {
			if (markCount < MAX_MARK) {
				GameObject mark = (GameObject)Instantiate(Resources.Load("Prefabs/uGUI/ArrowNotif"));
				markTransform = mark.GetComponent<RectTransform>();
				markTransform.SetParent(trackGUITransform, false);

				markCount++;
			} else return null;
		}

		markTransform.gameObject.SetActive(true);
		return markTransform;
	}

	void AddPoolMark(RectTransform markTransform) {
		markTransform.gameObject.SetActive(false);
		markPool.Add(markTransform);
	}

	Sprite GetMarkTexture(string fileName) {
		return UIManager.LoadUISprite("Gameplay/" + fileName);
	}

	struct ObjectTracker
	{
		public ITrackable trackable;
		public RectTransform markTransform;

		public ObjectTracker(ITrackable o, RectTransform t) {
			trackable = o;
			markTransform = t;
		}
	}

	/// <summary>
	/// Returns true if the object is already tracked or a mark was found, and false only when no
	/// mark is available.
	/// </summary>
	public bool TrackObject(ITrackable o) {
		int trackerIdx = objectTrackers.FindIndex(x => x.trackable == o);
		if (trackerIdx < 0) {
			RectTransform markTransform = GetMark();
			if (markTransform != null) {
				Image mark = markTransform.GetComponent<Image>();
				mark.sprite = trackTex[(int)o.TrackType];

				// The first mark's size fixes the edge positions for all later marks; a mark 40
				// wide on the 800 reference gives 1 - 40/800 = 0.95.
				if (xMarkEnd < 0f) {
					xMarkEnd = 1f - markTransform.rect.width / 800f;
				}

				if (yMarkEnd < 0f) {
					yMarkEnd = 1f - markTransform.rect.height / 480f;
				}

				ObjectTracker tracker = new ObjectTracker(o, markTransform);
				// Positioned before it is added so a reused mark does not show for a frame at its
				// old spot.
				UpdateTrackedObject(tracker);
				objectTrackers.Add(tracker);

				return true;
			} else return false;

		} else {
			// no need to add the tracker
			return true;
		}
	}

	/// <summary>
	/// Runs once per frame while the component is enabled and moves every mark and health bar to
	/// its target.
	/// </summary>
	IEnumerator UpdateTrackUI() {
		while (enabled) {
			for (int i = 0; i < objectTrackers.Count; i++) {
				ObjectTracker to = objectTrackers[i];
				UpdateTrackedObject(to);
			}

			for (int i = 0; i < enemyHealthTrackers.Count; i++) {
				EnemyHealthTracker ht = enemyHealthTrackers[i];
				UpdateHealthTracker(ht);
			}

			yield return null;
		}
	}

	/// <summary>
	/// The raw viewport point is stored on the trackable before clamping; the clamped copy only
	/// positions the mark.
	/// </summary>
	void UpdateTrackedObject(ObjectTracker to) {
		Vector3 pos = mainCamera.WorldToViewportPoint(to.trackable.WorldPosition);
		to.trackable.ViewportPosition = pos;

		// Behind the camera the projection is mirrored, so negating it points the mark toward the
		// object's side; (0.3, 0.6, -2) becomes (-0.3, -0.6, 2) and clamps to (0, 0).
		if (pos.z < 0) pos *= -1f;

		// clamp
		if (pos.x < 0f) {
			pos.x = 0f;
		} else if (pos.x >= 1f) {
			// Values of 1 or more use the precomputed end so the mark stays fully on screen; with
			// xMarkEnd 0.95 the mark lands at x = 760.
			pos.x = xMarkEnd;
		}

		if (pos.y < 0f) {
			pos.y = 0f;
		} else if (pos.y >= 1f) {
			pos.y = yMarkEnd;
		}

		pos.z = 0;

		// length with reference to 800 x 480
		Vector2 anchoredPos = pos;
		anchoredPos.x *= 800f;
		anchoredPos.y *= 480f;
		to.markTransform.anchoredPosition = anchoredPos;
	}

	/// <summary>
	/// Untracked objects are ignored; a tracked one's mark goes back to the pool inactive.
	/// </summary>
	public void StopTrackObject(ITrackable o) {
		int i = objectTrackers.FindIndex(x => x.trackable == o);

		if (i >= 0) {
			AddPoolMark(objectTrackers[i].markTransform);
			objectTrackers.RemoveAt(i);
		}
	}

	#region HEALTH ------------------------

	struct EnemyHealthTracker
	{
		public IHealthTrackable trackable;
		public EntityHealthBar healthBar;

		public EnemyHealthTracker(IHealthTrackable o, EntityHealthBar bar) {
			trackable = o;
			healthBar = bar;
		}
	}

	EntityHealthBar GetEnemyHealthBar() {
		EntityHealthBar healthBar = enemyHealthBarPool.Get();
		if (healthBar == null) {
			GameObject n = (GameObject)Instantiate(Resources.Load("Prefabs/uGUI/EnemyHealthBar"));
			healthBar = n.GetComponent<EntityHealthBar>();
			healthBar.SetParent(trackGUITransform);
		}

		healthBar.SetVisible(true);

		return healthBar;
	}

	EntityHealthBar GetBossHealthBar() {
		if (bossHealthBar == null) {
			GameObject n = (GameObject)Instantiate(Resources.Load("Prefabs/uGUI/BossHealthBar"));
			bossHealthBar = n.GetComponent<EntityHealthBar>();
			bossHealthBar.SetParent(trackGUITransform);
		}

		bossHealthBar.SetVisible(true);

		return bossHealthBar;
	}

	/// <summary>
	/// Bosses always get the single boss bar and others a pooled or new bar; a duplicate call
	/// returns true without adding a tracker.
	/// </summary>
	public bool TrackEnemyHealth(IHealthTrackable o) {
		int trackerIdx = enemyHealthTrackers.FindIndex(x => x.trackable == o);
		if (trackerIdx < 0) {
			EntityHealthBar healthBar;

			if (o.TrackType == TrackType.Boss) {
				healthBar = GetBossHealthBar();
			} else {
				healthBar = GetEnemyHealthBar();
			}

			if (healthBar != null) {
				EnemyHealthTracker tracker = new EnemyHealthTracker(o, healthBar);

				// The cast requires every IHealthTrackable passed here to be a GameEntity;
				// otherwise it throws.
				healthBar.Target = (GameEntity)o;

				UpdateHealthTracker(tracker);
				enemyHealthTrackers.Add(tracker);

				return true;
			} else return false;

		} else {
			return true;
		}
	}

	/// <summary>
	/// Screen pixels are scaled into canvas units, so at a scale factor of 2 a point at (1000, 400)
	/// becomes (500, 200).
	/// </summary>
	void UpdateHealthTracker(EnemyHealthTracker ht) {
		EntityHealthBar healthBar = ht.healthBar;
		Vector2 anchoredPos = mainCamera.WorldToScreenPoint(ht.trackable.HealthPosition);
		anchoredPos = anchoredPos * trackGUIInverseScale;
		healthBar.Position = anchoredPos;
	}

	/// <summary>
	/// Clears the target and hides the bar either way; only non-boss bars go into the pool, since
	/// the boss bar is reused through its field.
	/// </summary>
	void AddPoolHealthBar(EntityHealthBar healthBar, TrackType type) {
		healthBar.Target = null;
		healthBar.SetVisible(false);

		if (type == TrackType.Boss) {
			// keep the bar
		} else {
			enemyHealthBarPool.Add(healthBar);
		}
	}

	public void StopTrackHealth(IHealthTrackable o) {
		int trackerIdx = enemyHealthTrackers.FindIndex(x => x.trackable == o);
		if (trackerIdx >= 0) {
			AddPoolHealthBar(enemyHealthTrackers[trackerIdx].healthBar, enemyHealthTrackers[trackerIdx].trackable.TrackType);
			enemyHealthTrackers.RemoveAt(trackerIdx);
		}
	}

	/// <summary>
	/// Toggles only bars currently tracked; pooled bars keep their hidden state.
	/// </summary>
	public void ShowEnemyHealth(bool show) {
		for (int i = 0; i < enemyHealthTrackers.Count; i++) {
			enemyHealthTrackers[i].healthBar.gameObject.SetActive(show);
		}
	}

	#endregion

	#endregion ------------------------

	internal bool MissionVisible {
		set {
			Transform t = missionPanel.transform;
			Show(t, value);
		}
	}

	/// <summary>
	/// These setters look up their child by path on each set instead of using cached fields.
	/// </summary>
	internal bool MoveJoystickVisible {
		set {
			Joystick joystick = GetControl<Joystick>("MoveJoystick");
			Show(joystick, value);
		}
	}

	internal bool BottomRightPanelVisible {
		set {
			Transform t = GetControl<Transform>("BottomRightPanel");
			Show(t, value);
			t = GetHUD<Transform>("AmmoPanel");
			Show(t, value);
		}
	}

	internal bool PauseButtonVisible {
		set {
			Button button = GetControl<Button>("PauseButton");
			Show(button, value);
		}
	}

	internal bool JumpButtonVisible {
		set {
			Show(jumpButton, value);
		}
	}

	internal bool DashButtonVisible {
		set {
			Show(dashButton, value);
		}
	}

	internal bool DefendButtonVisible {
		set {
			Show(defendButton, value);
		}
	}

	internal bool AttackButtonVisible {
		set {
			Show(attackButton, value);
		}
	}

	internal bool SwapButtonVisible {
		set {
			Show(swapWeaponButton, value);
		}
	}

	/// <summary>
	/// Showing the panel also refreshes health and special so it does not display values from while
	/// it was hidden.
	/// </summary>
	internal bool StatusBarVisible {
		set {
			Show(statusPanel, value);
			if (value) {
				OnHealthChanged();
				OnSpecialChanged();
			}
		}
	}

	internal bool HenshinButtonVisible {
		set {
			Show(henshinButton, value);
		}
	}

	internal HorizontalAnimator MissionPanelAnimator {
		get {
			return missionPanel.GetComponent<HorizontalAnimator>();
		}
	}

	/// <summary>
	/// Adds the child to the HUD canvas.
	/// </summary>
	/// <param name="t">Transform to add.</param>
	public void AddChildHUD(Transform t) {
		t.SetParent(hudTransform, false);
	}

	/// <summary>
	/// Show chat bubble on a position.
	/// </summary>
	/// <param name="worldPos">World position.</param>
	/// <param name="text">Text.</param>
	/// <param name="duration">Duration. Infinite if set to <c>0f</c>.</param>
	public void ShowChat(Vector3 worldPos, string text, float duration) {
		// The chat manager is fetched lazily on first use; CloseChat does nothing until one of the
		// show methods has fetched it.
		if (chatManager == null) {
			chatManager = UIManager.GetChatManager();
		}
		chatManager.ShowChat(worldPos, text, duration);
	}

	public void ShowChat(ISpeaker speaker, string text, float duration) {
		if (chatManager == null) {
			chatManager = UIManager.GetChatManager();
		}
		chatManager.ShowChat(speaker, text, duration);
	}

	public void CloseChat(ISpeaker speaker) {
		if (chatManager != null) {
			chatManager.CloseChat(speaker);
		}
	}

	public void ShowComicBaloon(bool show) {
		if (chatManager == null) {
			chatManager = UIManager.GetChatManager();
		}
		chatManager.ShowChat(show);
	}

	/// <summary>
	/// Toggles the Canvas components instead of the objects, so scripts and coroutines below keep
	/// running while hidden.
	/// </summary>
	public void Show(bool show) {
		controlTransform.GetComponent<Canvas>().enabled = show;
		hudTransform.GetComponent<Canvas>().enabled = show;

		// hide tracking GUI
		ShowTrackGUI(show);
	}

	public void ShowTrackGUI(bool show) {
		// hide tracking GUI
		if (trackGUITransform != null) {
			trackGUITransform.GetComponent<Canvas>().enabled = show;
		}
	}

	/// <summary>
	/// Called when combat UI is considered dirty to update.
	/// </summary>
	internal void OnCombatUIDirty() {
		RefreshCombatUI();
	}

	public void ShowDamage(bool show) {
		damageGUI.ShowDamage(show);
	}

	public void ShowDamage(Transform target, int damage, bool crit) {
		damageGUI.ShowDamage(target, damage, crit);
	}

	internal void UpdateMissionLog(string text) {
		missionPanel.MissionText = text;
	}

	/// <summary>
	/// Must run before UpdateTimer, which writes to timerText; the original text color is saved for
	/// CWarnTime to restore.
	/// </summary>
	internal void ShowTimer() {
		GameObject t = (GameObject)Instantiate(Resources.Load("Prefabs/uGUI/TimerText"));
		Transform tt = t.transform;
		tt.SetParent(missionPanel.transform, false);
		timerText = tt.Find("Text").GetComponent<Text>();
		timerColor = timerText.color;
	}

	internal void UpdateTimer(int seconds) {
		// Below FOCUS_SIZE (10) seconds the warning flash starts once; at 9 it starts, and at 10
		// or more the flag clears and the loop ends after its current cycle.
		if (seconds < FOCUS_SIZE) {
			if (!warnTime) {
				warnTime = true;
				StartCoroutine(CWarnTime());
			}
		} else if (warnTime) {
			warnTime = false;
		}
		timerText.text = UIManager.FormatTime(seconds);
	}

	IEnumerator CWarnTime() {
		Color red = Color.red;
		Color white = Color.white;

		// Each cycle fades to white and then to red over 0.5 seconds each, so the timer flashes
		// once per second.
		while (warnTime) {
			yield return StartCoroutine(UIHelper.CFadeColor(timerText, white, 0.5f));
			yield return StartCoroutine(UIHelper.CFadeColor(timerText, red, 0.5f));
		}

		timerText.color = timerColor;
	}

	#region Inventory Method ------------------------

	/// <summary>
	/// Rereads the items and for each slot either refreshes the icon and count and activates it, or
	/// deactivates it when empty.
	/// </summary>
	internal void UpdateInventory() {
		items = Inventory.Instance.GetItems();
		for (int i = 0; i < inventoryButtons.Length; i++) {
			GameObject button = inventoryButtons[i].gameObject;
			if (items[i].Quantity > 0) {
				Item item = items[i];
				Sprite icon = UIManager.LoadUISprite("Menu/Item/" + spriteNames[PersonalManager.GetItemIndex(item.Type)]);
				itemImages[i].sprite = icon;
				countTexts[i].text = item.Quantity.ToString();

				if (!button.activeSelf) {
					button.SetActive(true);
				}

			} else if (button.activeSelf) {
				button.SetActive(false);
			}
		}
	}

	#endregion

	public void ShowObjectiveCompleted() {
		StartCoroutine(CShowObjectiveCompleted());
	}

	/// <summary>
	/// Waits one frame after creating the two images, enters them from opposite sides, shows the
	/// overlays for one second once the objective image stops animating, waits another second, then
	/// exits both.
	/// </summary>
	IEnumerator CShowObjectiveCompleted() {
		GameObject objective = UIManager.CreateUI("ObjectiveImage");
		Transform objectiveTransform = objective.transform;
		objectiveTransform.SetParent(controlTransform, false);

		HorizontalAnimator objectiveAnimator = objective.GetComponent<HorizontalAnimator>();
		objectiveAnimator.Bounce = false;

		GameObject objectiveOverlay = objectiveTransform.Find("Overlay").gameObject;
		objectiveOverlay.SetActive(false);

		GameObject completed = UIManager.CreateUI("CompletedImage");
		Transform completedTransform = completed.transform;
		completedTransform.SetParent(controlTransform, false);

		HorizontalAnimator completedAnimator = completed.GetComponent<HorizontalAnimator>();
		completedAnimator.Bounce = false;

		GameObject completedOverlay = completedTransform.Find("Overlay").gameObject;
		completedOverlay.SetActive(false);

		yield return null;

		objectiveAnimator.ExitToRight = true;
		objectiveAnimator.Enter();
		completedAnimator.ExitToRight = false;
		completedAnimator.Enter();

		SoundManager.PlayVA(SoundManager.LoadVA("objective completed"));

		while (objectiveAnimator.Animating) {
			yield return null;
		}

		objectiveOverlay.SetActive(true);
		completedOverlay.SetActive(true);

		yield return new WaitForSeconds(1f);

		objectiveOverlay.SetActive(false);
		completedOverlay.SetActive(false);

		yield return new WaitForSeconds(1f);

		objectiveAnimator.Exit();
		completedAnimator.Exit();
	}

	#region OnDisable

	/// <summary>
	/// Returns all marks and non-boss bars to their pools before clearing the lists, then
	/// unsubscribes from the events on the ranger that is current.
	/// </summary>
	void OnDisable() {
		int count = objectTrackers.Count;

		for (int i = 0; i < count; i++) {
			RectTransform markTransform = objectTrackers[i].markTransform;
			if (markTransform != null) {
				AddPoolMark(markTransform);
			}
		}
		objectTrackers.Clear();

		count = enemyHealthTrackers.Count;

		for (int i = 0; i < count; i++) {
			EntityHealthBar b = enemyHealthTrackers[i].healthBar;
			if (b != null) {
				AddPoolHealthBar(b, enemyHealthTrackers[i].trackable.TrackType);
			}
		}
		enemyHealthTrackers.Clear();

		// unregister events
		Gameplay.RangerChanged -= OnRangerChanged;
		ranger.OnAmmoChanged -= OnAmmoChanged;
		ranger.OnComboChained -= OnComboChained;
		ranger.OnWeaponSwapped -= OnWeaponSwapped;
	}

	#endregion

}
