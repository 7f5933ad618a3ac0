/*
 * Drives the squad room menu, where the player picks a ranger, spends status points, switches the
 * ranger into ranger mode and upgrades its gun. Awake builds the gun display and wires the UI, and
 * Start then selects the first ranger, so ChangeRanger can rely on both. Selecting, spending
 * points or switching mode all go through UpdateStatus, which swaps the name sprite and restarts a
 * coroutine that counts the stat labels from their shown numbers to the values read from
 * PersonalManager. Ranger objects, name sprites, gun meshes and gun textures are loaded on first
 * need and kept in arrays indexed by enum value. Progress is saved on destroy only if points were
 * spent.
 */
using System.Collections;
using ObvoTo;
using ObvoTo.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

internal class SquadRoom : ORMenu
{
	public SquadRoom()
	{
		// Because RangerType values are used as array indices everywhere below, this count covers
		// them only when they run from 0 without gaps.
		this.rangerCount = global::System.Enum.GetValues(typeof(RangerType)).Length;
	}

	private void Awake()
	{
		this.personalManager = PersonalManager.Instance;
		this.rangers = new SquadRoomRanger[this.rangerCount];
		// Holds two name sprites per ranger: the normal one at the type index and the ranger-mode
		// one at that index plus rangerCount.
		this.nameSprites = new Sprite[this.rangerCount * 2];
		// InitGun runs first because it needs no UI, and Start later calls ChangeRanger, which
		// uses both the gun objects and the UI references.
		this.InitGun();
		this.InitUI();
	}

	private void InitUI()
	{
		Transform root = base.transform;
		Transform content = root.Find("LayerBack/Content");
		this.henshinButton = content.Find("HenshinButton").GetComponent<Button>();
		this.henshinButton.onClick.AddListener(new UnityAction(this.OnHenshin));
		this.henshinIcon = this.henshinButton.transform.Find("Icon").GetComponent<Image>();
		this.transformSprite = this.henshinIcon.sprite;
		this.deformSprite = UIManager.LoadUISprite("Menu/Gameplay/bp_Deform_52px");
		this.nameImage = content.Find("NameLevelPanel/NameImage").GetComponent<Image>();
		this.levelText = content.Find("NameLevelPanel/LevelText").GetComponent<Text>();
		this.statusPointText = content.Find("StatusPointPanel/Text").GetComponent<Text>();
		Transform baseStatusPanel = content.Find("BaseStatusPanel");
		this.hpText = baseStatusPanel.Find("HPLabel/Text").GetComponent<Text>();
		this.atkText = baseStatusPanel.Find("ATKLabel/Text").GetComponent<Text>();
		this.defText = baseStatusPanel.Find("DEFLabel/Text").GetComponent<Text>();
		this.spdText = baseStatusPanel.Find("SPDLabel/Text").GetComponent<Text>();
		this.basePointText = baseStatusPanel.Find("PointPanel/Text").GetComponent<Text>();
		// Both add buttons call AddPoint: false spends a point on the base stats, true on the
		// squad stats.
		baseStatusPanel.Find("PointPanel/AddButton").GetComponent<Button>().onClick.AddListener(delegate()
		{
			this.AddPoint(false);
		});
		Transform squadPanel = content.Find("SquadPanel");
		this.squadPowerText = squadPanel.Find("PowerLabel/Text").GetComponent<Text>();
		this.squadTimeText = squadPanel.Find("TimeLabel/Text").GetComponent<Text>();
		this.squadPointText = squadPanel.Find("PointPanel/Text").GetComponent<Text>();
		squadPanel.Find("PointPanel/AddButton").GetComponent<Button>().onClick.AddListener(delegate()
		{
			this.AddPoint(true);
		});
		Transform frontLayer = root.Find("LayerFront");
		this.backButton = frontLayer.Find("BottomLeftPanel/BackButton").GetComponent<Button>();
		this.backButton.onClick.AddListener(new UnityAction(this.BackToMainMenu));
		Transform buttonPanel = frontLayer.Find("NavigationPanel/ButtonPanel");
		int index = 0;
		// Each child button of the panel maps to the RangerType whose value equals its position,
		// so child order must match the enum order.
		foreach (object obj in buttonPanel)
		{
			Transform child = (Transform)obj;
			// The loop counter is copied so each listener captures its own index rather than the
			// final value of index.
			int idx = index;
			child.GetComponent<Button>().onClick.AddListener(delegate()
			{
				this.ChangeRanger((RangerType)idx);
			});
			index++;
		}
		content = frontLayer.Find("Content");
		this.upgradeGunButton = content.Find("WeaponPanel/UpgradeButton").GetComponent<Button>();
		this.upgradeGunButton.onClick.AddListener(new UnityAction(this.OnUpgradeGun));
		content.Find("SkillPanel/UpgradeButton").GetComponent<Button>().onClick.AddListener(new UnityAction(this.OnUpgradeSkill));
	}

	private void OnUpgradeSkill()
	{
	}

	private void Start()
	{
		SoundManager.PlayBGM("OtherMenu", true);
		this.ChangeRanger(RangerType.Tako);
		this.UpdateStatus();
	}

	private void BackToMainMenu()
	{
		LoadingGate.Load("MainMenu");
	}

	internal override bool OnBackPressed()
	{
		// While the upgrade window is open, the back key goes to it first. If the window does not
		// take it, the preview gun is hidden and false is returned. Otherwise the screen goes back
		// to the main menu.
		if (this.upgradeGunWindow != null && this.upgradeGunWindow.IsVisible)
		{
			if (this.upgradeGunWindow.OnBackPressed())
			{
				return true;
			}
			this.ShowNextGun(false);
			return false;
		}
		else
		{
			this.BackToMainMenu();
		}
		return true;
	}

	private void UpdateStatus()
	{
		RangerType type = this.selectedRanger.Type;
		int spriteIndex = (int)type;
		// Example: with four ranger types, type 1 in ranger mode reads slot 5 of nameSprites.
		if (this.selectedRanger.RangerMode)
		{
			spriteIndex += this.rangerCount;
		}
		Sprite sprite = this.nameSprites[spriteIndex];
		this.nameImage.sprite = sprite;
		// The name image is resized to the sprite's own width, because the name sprites differ in
		// width.
		this.nameImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sprite.rect.width);
		// The coroutine is stopped and started by name, so a new update replaces a running one,
		// and the count-up continues from whatever numbers the labels show right now.
		base.StopCoroutine("CUpdateBaseStatus");
		base.StartCoroutine("CUpdateBaseStatus");
	}

	private IEnumerator CUpdateBaseStatus()
	{
		RangerType type = this.selectedRanger.Type;
		// The targets come from PersonalManager. In ranger mode the first value from
		// GetRangerStatus scales all four base stats, and the result is cut to an int.
		int level = this.personalManager.GetLevel(type);
		int statusPoint = this.personalManager.GetStatusPoint(type);
		int charaPoint = this.personalManager.GetCharaPoint(type);
		int rangerPoint = this.personalManager.GetRangerPoint(type);
		Status stat = OwnRanger.GetNormalStatus(type, level, charaPoint);
		float[] rStat = OwnRanger.GetRangerStatus(type, rangerPoint);
		if (this.selectedRanger.RangerMode)
		{
			float mod = rStat[0];
			stat.maxHP = (int)((float)stat.maxHP * mod);
			stat.attack = (int)((float)stat.attack * mod);
			stat.defense = (int)((float)stat.defense * mod);
			stat.speed = (int)((float)stat.speed * mod);
		}
		// The start values are parsed from the labels, so each label must already hold a number in
		// a form int.Parse or float.Parse accepts.
		int startLevel = int.Parse(this.levelText.text);
		int startStatusPoint = int.Parse(this.statusPointText.text);
		int maxHP = int.Parse(this.hpText.text);
		int attack = int.Parse(this.atkText.text);
		int defense = int.Parse(this.defText.text);
		float speed = float.Parse(this.spdText.text);
		int startCharaPoint = int.Parse(this.basePointText.text);
		float startRangerPower = float.Parse(this.squadPowerText.text);
		float startRangerTime = float.Parse(this.squadTimeText.text);
		int startRangerPoint = int.Parse(this.squadPointText.text);
		float rangerPower = rStat[0];
		float rangerTime = rStat[1];
		float dur = 0.5f;
		float t = 0f;
		// r runs at twice the elapsed time, so the count-up takes 0.5 s. Mathf.Lerp clamps r to 1,
		// so the last frame lands exactly on the targets. Example: at t = 0.25, r = 0.5, and a
		// level going from 3 to 5 shows 4.
		while (t < dur)
		{
			yield return null;
			t += Time.deltaTime;
			float r = t * 2f;
			this.levelText.text = ((int)Mathf.Lerp((float)startLevel, (float)level, r)).ToString();
			this.statusPointText.text = ((int)Mathf.Lerp((float)startStatusPoint, (float)statusPoint, r)).ToString();
			this.hpText.text = ((int)Mathf.Lerp((float)maxHP, (float)stat.maxHP, r)).ToString();
			this.atkText.text = ((int)Mathf.Lerp((float)attack, (float)stat.attack, r)).ToString();
			this.defText.text = ((int)Mathf.Lerp((float)defense, (float)stat.defense, r)).ToString();
			this.spdText.text = Mathf.Lerp(speed, stat.speed, r).ToString("#.#");
			this.basePointText.text = ((int)Mathf.Lerp((float)startCharaPoint, (float)charaPoint, r)).ToString();
			this.squadPowerText.text = Mathf.Lerp(startRangerPower, rangerPower, r).ToString("#.#");
			this.squadTimeText.text = Mathf.Lerp(startRangerTime, rangerTime, r).ToString("#.#");
			this.squadPointText.text = ((int)Mathf.Lerp((float)startRangerPoint, (float)rangerPoint, r)).ToString();
		}
		yield break;
	}

	private void AddPoint(bool ranger)
	{
		// UseStatusPoint reports whether a point could be spent. The labels refresh only on
		// success, and dirty makes OnDestroy save.
		if (this.personalManager.UseStatusPoint(this.selectedRanger.Type, ranger))
		{
			this.UpdateStatus();
			if (!this.dirty)
			{
				this.dirty = true;
			}
		}
		else
		{
			UIManager.ShowMessage("You don't have enough status points!", null);
		}
	}

	private void OnHenshin()
	{
		// After TryHenshin, IsStartingRangerMode tells whether a change into ranger mode has
		// begun. If not, the ranger is taken to be back in normal mode, and the icon returns to
		// the transform sprite.
		this.selectedRanger.TryHenshin();
		if (this.selectedRanger.IsStartingRangerMode)
		{
			base.StartCoroutine(this.CWaitHenshin());
		}
		else
		{
			this.henshinIcon.sprite = this.transformSprite;
			this.UpdateStatus();
		}
	}

	private IEnumerator CWaitHenshin()
	{
		GameObject buttonObj = this.henshinButton.gameObject;
		// The button stays hidden while the transform plays, so it cannot be pressed again. Every
		// half second the coroutine checks whether the transform has ended or the ranger is no
		// longer active.
		buttonObj.SetActive(false);
		while (this.selectedRanger.IsStartingRangerMode && this.selectedRanger.Active)
		{
			yield return new WaitForSeconds(0.5f);
		}
		buttonObj.SetActive(true);
		// After transforming, the icon offers the reverse action, and the stats are recounted with
		// the ranger-mode modifier.
		this.henshinIcon.sprite = this.deformSprite;
		this.UpdateStatus();
		yield break;
	}

	private void ChangeRanger(RangerType type)
	{
		if (this.selectedRanger != null)
		{
			// Picking the ranger already shown does nothing, so the stat animation and gun are not
			// reloaded.
			if (this.selectedRanger.Type == type)
			{
				return;
			}
			int previousIndex = (int)this.selectedRanger.Type;
			this.rangers[previousIndex].SetActive(false);
		}
		int index = (int)type;
		SquadRoomRanger ranger = this.rangers[index];
		if (ranger == null)
		{
			// On first selection the ranger prefab is loaded from a path built from the enum name.
			// Both of its name sprites are loaded at the same time, so UpdateStatus always finds
			// them.
			GameObject rangerObj = (GameObject)Object.Instantiate(Resources.Load("Prefabs/SquadRoom/" + type));
			ranger = rangerObj.GetComponent<SquadRoomRanger>();
			this.rangers[index] = ranger;
			string namePrefix = "Menu/SquadRoom/Nama";
			// The mode name has its spaces removed to form the sprite asset name.
			string modeName = UIManager.GetRangerModeName(type).Replace(" ", string.Empty);
			this.nameSprites[index] = UIManager.LoadUISprite(namePrefix + type);
			this.nameSprites[index + this.rangerCount] = UIManager.LoadUISprite(namePrefix + modeName);
		}
		else
		{
			ranger.SetActive(true);
		}
		this.selectedRanger = ranger;
		this.UpdateStatus();
		this.UpdateGun();
		// A newly selected ranger always shows the transform icon.
		this.henshinIcon.sprite = this.transformSprite;
	}

	private void OnDestroy()
	{
		// Points are written out once, when the screen is torn down, and only if at least one was
		// spent.
		if (this.dirty)
		{
			this.personalManager.Save();
		}
	}

	private void InitGun()
	{
		this.gunMeshes = new Mesh[global::System.Enum.GetValues(typeof(GunType)).Length];
		// Gun textures are cached per pair of gun type and ranger type, while meshes are shared by
		// all rangers.
		this.gunTextures = new Texture[this.gunMeshes.Length, this.rangerCount];
		this.displayParent = GameObject.Find("DisplayGunParent").transform;
		this.upgradeParent = GameObject.Find("UpgradeGunParent").transform;
		// The same prefab is instantiated twice. One copy is the displayed gun, and the other is
		// the next-level preview under the upgrade parent. Both get a new mesh and texture later,
		// so this prefab serves only as a shell.
		GameObject gunPrefab = Resources.Load<GameObject>("Prefabs/Gun/Gun1/Gun1");
		GameObject gunObj = (GameObject)Object.Instantiate(gunPrefab);
		this.gunFilter = gunObj.GetComponent<MeshFilter>();
		this.gunRenderer = gunObj.GetComponent<MeshRenderer>();
		this.gunTransform = gunObj.GetComponent<Transform>();
		this.MoveGun(this.gunTransform, this.displayParent);
		gunObj = (GameObject)Object.Instantiate(gunPrefab);
		this.nextGunFilter = gunObj.GetComponent<MeshFilter>();
		this.nextGunRenderer = gunObj.GetComponent<MeshRenderer>();
		this.nextGunTransform = gunObj.GetComponent<Transform>();
		this.MoveGun(this.nextGunTransform, this.upgradeParent);
		this.ShowNextGun(false);
	}

	private void UpdateGun()
	{
		RangerType type = this.selectedRanger.Type;
		// The equipped gun for the selected ranger comes from PersonalManager. Its mesh and
		// texture are loaded from "Prefabs/Gun/<gun>/<gun>" and "<gun><ranger>" the first time
		// they are needed.
		this.gunType = this.personalManager.GetGun(type);
		int gunIndex = (int)this.gunType;
		Mesh mesh = this.gunMeshes[gunIndex];
		if (mesh == null)
		{
			string gunName = this.gunType.ToString();
			mesh = Resources.Load<GameObject>("Prefabs/Gun/" + gunName + "/" + gunName).GetComponent<MeshFilter>().sharedMesh;
			this.gunMeshes[gunIndex] = mesh;
		}
		this.gunFilter.mesh = this.gunMeshes[gunIndex];
		int rangerIndex = (int)type;
		Texture texture = this.gunTextures[gunIndex, rangerIndex];
		if (texture == null)
		{
			string gunName = this.gunType.ToString();
			texture = Resources.Load<Texture>("Prefabs/Gun/" + gunName + "/" + gunName + type);
			this.gunTextures[gunIndex, rangerIndex] = texture;
		}
		// Reading Renderer.material gives this renderer its own material instance, so only the
		// displayed gun changes texture.
		this.gunRenderer.material.mainTexture = texture;
		// Gun types below 4 have a next level, so the preview is prepared and the upgrade button
		// shown. At 4 or above the button is hidden.
		if ((int)this.gunType < 4)
		{
			this.UpdateNextGun();
			this.upgradeGunButton.gameObject.SetActive(true);
		}
		else
		{
			this.upgradeGunButton.gameObject.SetActive(false);
		}
	}

	private void UpdateNextGun()
	{
		if ((int)this.gunType < 4)
		{
			// This mirrors UpdateGun but for gunType + 1 and writes to the preview copy. The
			// texture still matches the selected ranger.
			GunType nextGunType = this.gunType + 1;
			int gunIndex = (int)nextGunType;
			Mesh mesh = this.gunMeshes[gunIndex];
			if (mesh == null)
			{
				string gunName = nextGunType.ToString();
				mesh = Resources.Load<GameObject>("Prefabs/Gun/" + gunName + "/" + gunName).GetComponent<MeshFilter>().sharedMesh;
				this.gunMeshes[gunIndex] = mesh;
			}
			this.nextGunFilter.mesh = this.gunMeshes[gunIndex];
			RangerType type = this.selectedRanger.Type;
			int rangerIndex = (int)type;
			Texture texture = this.gunTextures[gunIndex, rangerIndex];
			if (texture == null)
			{
				string gunName = nextGunType.ToString();
				texture = Resources.Load<Texture>("Prefabs/Gun/" + gunName + "/" + gunName + type);
				this.gunTextures[gunIndex, rangerIndex] = texture;
			}
			this.nextGunRenderer.material.mainTexture = texture;
		}
	}

	private void MoveGun(Transform gt, Transform parent)
	{
		gt.parent = parent;
		// Both gun copies sit at the same local pose under their parents, so they line up within
		// their own views.
		gt.localPosition = this.gunPos;
		gt.localRotation = Quaternion.identity;
		gt.localScale = Vector3.one;
	}

	private void ShowNextGun(bool show)
	{
		this.nextGunTransform.gameObject.SetActive(show);
	}

	private static GameObject CreateGun(GunType gType, string suffix = "")
	{
		string gunName = gType.ToString();
		return (GameObject)Object.Instantiate(Resources.Load("Prefabs/Gun/" + gunName + "/" + gunName + suffix));
	}

	private static Texture LoadGunTexture(GunType gType, RangerType rType)
	{
		string gunName = gType.ToString();
		// Builds the same texture path as the inline loads in UpdateGun, gun name twice followed
		// by the ranger name.
		return Resources.Load<Texture>("Prefabs/Gun/" + gunName + "/" + gunName + rType.ToString());
	}

	private void OnUpgradeGun()
	{
		// The window and its label references are built once and reused. Its close button also
		// hides the 3D preview, which is not part of the UI.
		if (this.upgradeGunWindow == null)
		{
			GameObject windowObj = UIManager.CreateUI("Window/UpgradeGunWindow");
			this.upgradeGunWindow = windowObj.GetComponent<UpgradeGunWindow>();
			UIManager.RegisterWindow(this.upgradeGunWindow);
			this.upgradeGunWindow.AddWindowClosedListener(new UnityAction(UIManager.CloseWindow));
			Transform windowTransform = windowObj.transform;
			Transform content = windowTransform.Find("Content");
			this.upgradeNameText = content.Find("NameText").GetComponent<Text>();
			this.beforeText = content.Find("UpgradeLabel/BeforeText").GetComponent<Text>();
			this.afterText = content.Find("UpgradeLabel/AfterText").GetComponent<Text>();
			this.gunPriceText = content.Find("PriceLabel/Text").GetComponent<Text>();
			this.gunPriceImage = content.Find("PriceLabel/Image").GetComponent<Image>();
			content.Find("UpgradeButton").GetComponent<Button>().onClick.AddListener(new UnityAction(this.UpgradeGun));
			windowTransform.Find("CloseButton").GetComponent<Button>().onClick.AddListener(delegate()
			{
				this.ShowNextGun(false);
			});
			this.coinSprite = UIManager.LoadUISprite("Menu/iconCoinL");
			this.crystalSprite = UIManager.LoadUISprite("Menu/iconCrystalL");
		}
		int gunIndex = (int)this.gunType;
		int currentPower = this.personalManager.GetGunPower(this.gunType);
		int nextIndex = gunIndex + 1;
		int nextPower = this.personalManager.GetGunPower((GunType)nextIndex);
		// The current gun index is one below its displayed level, so the upgrade is shown as index
		// + 2. Example: gun 0 upgrades to "Lv.2".
		this.upgradeNameText.text = "Laser Gun Lv." + (gunIndex + 2);
		this.beforeText.text = currentPower.ToString();
		this.afterText.text = nextPower.ToString();
		// The price is gunPrices[gunIndex]. Guns below index 3 are paid in crystals and index 3 in
		// coins. Example: index 2 costs 10000 crystals, and index 3 costs 50 coins.
		this.gunPriceText.text = UIManager.FormatNumber(this.gunPrices[gunIndex]);
		this.gunPriceImage.sprite = ((int)this.gunType >= 3) ? this.coinSprite : this.crystalSprite;
		UIManager.ShowWindow(this.upgradeGunWindow);
		base.StartCoroutine(this.CShowUpgradeGunWindow());
	}

	private IEnumerator CShowUpgradeGunWindow()
	{
		Window window = this.upgradeGunWindow.GetComponent<Window>();
		GameObject content = window.GetContentTransform().gameObject;
		// The preview gun appears only once the window content is active, so it does not show
		// before the window does.
		while (!content.activeSelf)
		{
			yield return null;
		}
		this.ShowNextGun(true);
		yield break;
	}

	private void UpgradeGun()
	{
		int price = this.gunPrices[(int)this.gunType];
		// The currency is read back from the sprite chosen in OnUpgradeGun, so both methods must
		// agree on the coin and crystal sprites.
		bool useCoins = this.gunPriceImage.sprite == this.coinSprite;
		bool paid = (!useCoins) ? this.personalManager.UseCrystals(price) : this.personalManager.UseCoins(price);
		if (paid)
		{
			// Only after payment succeeds is the gun upgraded in PersonalManager. UpdateGun then
			// reloads the displayed gun and the preview from the new gun type.
			this.personalManager.UpgradeGun(this.selectedRanger.Type);
			this.UpdateGun();
			this.ShowNextGun(false);
			UIManager.HideWindow();
			UIManager.ShowMessage("Upgraded to " + this.upgradeNameText.text + "!", null);
		}
		else
		{
			UIManager.ShowMessage("You don't have enough " + ((!useCoins) ? "Crystals" : "Coins"), null);
		}
	}

	private Button backButton;

	private Button henshinButton;

	private Image henshinIcon;

	private Sprite transformSprite;

	private Sprite deformSprite;

	private Image nameImage;

	private Text levelText;

	private Text statusPointText;

	private Text hpText;

	private Text atkText;

	private Text defText;

	private Text spdText;

	private Text basePointText;

	private Text squadPowerText;

	private Text squadTimeText;

	private Text squadPointText;

	private Button upgradeGunButton;

	/// <summary>
	/// Laid out as described in Awake: normal names first, then ranger-mode names.
	/// </summary>
	private Sprite[] nameSprites;

	/// <summary>
	/// Filled only as rangers are first selected. Unvisited slots stay null.
	/// </summary>
	private SquadRoomRanger[] rangers;

	private SquadRoomRanger selectedRanger;

	private PersonalManager personalManager;

	/// <summary>
	/// Set once the first point is spent, and read only in OnDestroy.
	/// </summary>
	private bool dirty;

	private readonly int rangerCount;

	private Transform displayParent;

	private Transform upgradeParent;

	private Transform gunTransform;

	private MeshFilter gunFilter;

	private MeshRenderer gunRenderer;

	private Transform nextGunTransform;

	private MeshFilter nextGunFilter;

	private MeshRenderer nextGunRenderer;

	private Mesh[] gunMeshes;

	/// <summary>
	/// First index is the gun type, second the ranger type. A null slot means not loaded yet.
	/// </summary>
	private Texture[,] gunTextures;

	private readonly Vector3 gunPos = new Vector3(-0.227f, 0.039f, -0.169f);

	/// <summary>
	/// The selected ranger's equipped gun, set in UpdateGun. It is read for the next level, the
	/// price and the upgrade label.
	/// </summary>
	private GunType gunType;

	private UpgradeGunWindow upgradeGunWindow;

	private Text upgradeNameText;

	private Text beforeText;

	private Text afterText;

	/// <summary>
	/// Indexed by the current gun type, with one entry for each gun that can be upgraded. The
	/// currency is picked in OnUpgradeGun.
	/// </summary>
	private int[] gunPrices = new int[]
	{
		2500,
		5000,
		10000,
		50
	};

	private Image gunPriceImage;

	private Text gunPriceText;

	private Sprite coinSprite;

	private Sprite crystalSprite;
}
