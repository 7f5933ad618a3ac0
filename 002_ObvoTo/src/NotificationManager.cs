/*
 * Turns gameplay, character, inventory and wave events into short text notifications stacked
 * downward inside this rect. Each event handler calls ShowNotif, which queues a Notification and
 * starts CShowNotif unless it is already running. That coroutine takes queued entries, fills a
 * label from GetLabel and slides it in below the active ones every half second. CStartNotifTimer
 * runs alongside it, holding the top label for STAY_DURATION, then exiting it, shifting the rest
 * up with CMoveUp and returning it to the pool. The two coroutines coordinate through notifTime,
 * moveUp and timerStarted, and GetLabel creates at most MAX_LABEL labels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NotificationManager : MonoBehaviour {
	enum GameEventType {
		WaveStarted,
		BossSpawned,
		EXPGained,
		ItemCollected,
		ItemSpawned,
		OutAmmo,
		RecoveryItemUsed,
		AddStorageItem,
		ItemUsed,
		WeaponBroken,
		Custom
	}

	/// <summary>
	/// Pending entry in notifQueue; value is the variable part that SetLabelText splices into the
	/// message for type, and it may be null for types with fixed text.
	/// </summary>
	struct Notification {
		public GameEventType type;
		public string value;
		
		public Notification(GameEventType eventType, string eventValue = null) {
			type = eventType;
			value = eventValue;
		}
	}

	const float STAY_DURATION		= 1.5f;
	const float	MOVE_DURATION		= 0.2f;
	/// <summary>
	/// Cap on labels GetLabel instantiates; once four exist, a new notification must wait for one
	/// to return to labelPool.
	/// </summary>
	const int MAX_LABEL				= 4;

	int labelCount;
	ObjectPool<NotificationLabel> labelPool;
	LinkedList<NotificationLabel> activeLabels;
	ObjectPool<Notification> notifQueue;
	RectTransform rectTransform;

	/// <summary>
	/// Remaining stay time of the top label, counted down by CStartNotifTimer; CShowNotif zeroes it
	/// to cut the wait short when it needs a free label.
	/// </summary>
	float notifTime;
	bool showingNotif;
	/// <summary>
	/// True from the moment the top label starts exiting until it is back in labelPool; CShowNotif
	/// polls it to learn when a label frees up.
	/// </summary>
	bool moveUp;
	bool timerStarted;

	/// <summary>
	/// SetLabelText resets every label to defaultColor before choosing its text, so a pooled label
	/// that last showed redColor does not stay red.
	/// </summary>
	Color defaultColor = new Color32(92, 255, 253, 255);
	Color redColor = new Color32(255, 0, 0, 255);

	GameManager gameManager;

	void Awake() {
		rectTransform = transform as RectTransform;
		labelPool = new ObjectPool<NotificationLabel>();
		activeLabels = new LinkedList<NotificationLabel>();
		notifQueue = new ObjectPool<Notification>();
	}

	/// <summary>
	/// Reads GameManager.Instance and its Character here and subscribes each handler; OnDestroy
	/// removes the same subscriptions, and the wave-start listener is added and removed only in
	/// ClearWave mode.
	/// </summary>
	void Start () {
		gameManager = GameManager.Instance;

		//Listen for item to be spawned
		ItemManager.OnItemSpawned += HandleOnItemSpawned;

		//Player character observation
		OwnRanger character = gameManager.Character;

		//Gameplay observation
		Gameplay.GetItem += OnGetItem;
		Gameplay.AddStorageItem += OnAddStorageItem;

		//UI observation
		character.OnExpGained += OnExpGained;
		character.OnNoAmmo += OnNoAmmo;
		character.OnSpecialFull += OnSpecialFull;
		WeaponCollectible.OnWeaponUsed += OnWeaponUsed;	
		WeaponCollectible.OnWeaponBroken += OnWeaponBroken;
		Inventory.Instance.RecoveryItemUsed += OnRecoveryItemUsed;

		switch (GameManager.Mode) {
			case GameMode.ClearWave:
				gameManager.AddWaveStartedListener(HandleOnWaveStarted);
				break;
		}
	}

	void OnSpecialFull() {
		ShowNotif(GameEventType.Custom, "Special Bar is Full");
	}

	void OnWeaponBroken(ItemType type) {
		ShowNotif(GameEventType.WeaponBroken, UIManager.GetItemName(type));
	}

	void OnWeaponUsed(ItemType type, int useCount, int maxUse) {
		// Builds the text from the enum's string form rather than UIManager.GetItemName, giving
		// the type name followed by " (2/5)" for the second of five uses, which SetLabelText then
		// prefixes with "Use ".
		string text = type + " (" + useCount + "/" + maxUse + ")";
		ShowNotif(GameEventType.ItemUsed, text);
	}
	
	void OnNoAmmo() {
		ShowNotif(GameEventType.OutAmmo);
	}

	/// <summary>
	/// Queues two notifications: the item name as an ItemUsed entry, then the amount. Types from
	/// HealthSmall through HealthLarge count as health and any other as MP, so value 50 of a health
	/// type reads "50 HP recovered".
	/// </summary>
	void OnRecoveryItemUsed(ItemType itemType, int value) {
		ShowNotif(GameEventType.ItemUsed, UIManager.GetItemName(itemType));

		bool isHealth = itemType >= ItemType.HealthSmall && itemType <= ItemType.HealthLarge;
		ShowNotif(GameEventType.RecoveryItemUsed, 
			value + " " + (isHealth ? "HP" : "MP") + " recovered");
	}

	void OnExpGained(int exp) {
		ShowNotif(GameEventType.EXPGained, UIManager.FormatNumber(exp));
	}
	
	void OnGetItem(Collectible c) {
		//Ammo, health pack, special bar, battle only
		ItemType type = c.Type;
		
		//Exclude recovery item
		if (type >= ItemType.AmmoPack && type <= ItemType.SpecialBar) {
			ShowNotif(GameEventType.RecoveryItemUsed, c.Value + " HP recovered");
			return;
		}
		
		string itemName;
		switch (type) {
			// Crystals show their count, so Value 30 becomes "30 Crystals Collected"; every other
			// type shows its item name.
			case ItemType.Crystal:
				itemName = c.Value + " Crystals";
			break;
			default:
				itemName = UIManager.GetItemName(type);
			break;
		}

		ShowNotif(GameEventType.ItemCollected, itemName);
	}

	void OnAddStorageItem(ItemType type) {
		ShowNotif(GameEventType.AddStorageItem, UIManager.GetItemName(type));
	}

	void HandleOnBossStarted(Enemy boss) {
		SoundManager.PlaySFX("Warning", 1f);
		ShowNotif(GameEventType.BossSpawned, boss.name);
	}

	void HandleOnWaveStarted(int wave) {
		ShowNotif(GameEventType.WaveStarted, wave.ToString());
	}

	void HandleOnItemSpawned(Collectible item) {
		ItemType type = item.Type;
		// Only Ammo and types from Health through Special are announced when spawned; other
		// spawned items are ignored.
		if (type == ItemType.Ammo || (type >= ItemType.Health && type <= ItemType.Special))
			ShowNotif(GameEventType.ItemSpawned, UIManager.GetItemName(type));
	}

	/// <summary>
	/// The showingNotif check keeps a single CShowNotif running; notifications queued meanwhile are
	/// drained by its loop.
	/// </summary>
	void ShowNotif(GameEventType eventType, string value = null) {
		Notification notif = new Notification(eventType, value);
		notifQueue.Add(notif);

		//Start coroutine if not animate label to prevent movement lagging
		if (!showingNotif)
			StartCoroutine(CShowNotif());
	}

	IEnumerator CShowNotif() {
		showingNotif = true;
		do {
			NotificationLabel label = GetLabel();
			// GetLabel returns null when the pool is empty and MAX_LABEL labels already exist, so
			// this branch waits for CStartNotifTimer to free one.
			if (label == null) {
				//Stop timer to speed up notif of higher priority
				if (notifTime > 0f) {
					notifTime = 0f;
					while(!moveUp)
						yield return null;
				}

				// moveUp goes false only after the exited label has been added back to labelPool,
				// so the second GetLabel call can take it.
				while(moveUp)
					yield return null;

				label = GetLabel();
			}

			//Set label text and color
			Notification notif = notifQueue.Get();
			SetLabelText(label, notif);

			//Set label position and animate slide in
			Vector2 pos = Vector2.zero;
			// Each label is 35 units tall, so with two labels already active the new one goes at y
			// = -70, just below them.
			pos.y = activeLabels.Count * -35; //label height
			label.UpdatePosition(pos);
			label.Enter();

			//Add label to active labels
			activeLabels.AddLast(label);

			// The timer coroutine ends once activeLabels empties, so a new run is needed whenever
			// a label arrives after the stack has cleared.
			if (!timerStarted)
				StartCoroutine(CStartNotifTimer());

			// Spaces entries half a second apart; the queue is checked after the wait, so
			// notifications added during it are still shown.
			yield return new WaitForSeconds(0.5f);
		} while (notifQueue.Count > 0);
		showingNotif = false;
	}

	/// <summary>
	/// Reads First straight away, which relies on CShowNotif adding a label to activeLabels before
	/// starting this coroutine.
	/// </summary>
	IEnumerator CStartNotifTimer() {
		timerStarted = true;

		//Wait for top label to enter screen
		NotificationLabel topLabel = activeLabels.First.Value;
		while (topLabel.Animating) {
			yield return null;
		}

		// Each pass removes exactly one label from the top; the loop ends when none are left, and
		// clearing timerStarted lets CShowNotif start a new timer next time.
		do {
			//Wait for notifLabel to stay for some time
			notifTime = STAY_DURATION;
			while (notifTime > 0f) {
				yield return null;
				notifTime -= Time.deltaTime;
			}

			//Wait for bottom label to enter
			NotificationLabel bottomLabel = activeLabels.Last.Value;
			while (bottomLabel.Animating) {
				yield return null;
			}

			moveUp = true;

			//Exit the top label
			topLabel = activeLabels.First.Value;
			topLabel.Exit();
			// The label leaves activeLabels before the others move, so labels added afterwards are
			// placed by the reduced count.
			activeLabels.RemoveFirst();

			//Move all label up while exiting top label
			if (activeLabels.Count > 0) {
				// Each remaining label gets its own CMoveUp, all running at the same time over
				// MOVE_DURATION.
				foreach (NotificationLabel label in activeLabels) {
					StartCoroutine(CMoveUp(label));
				}
			}

			//Return to pool after exiting
			while (topLabel.Animating) {
				yield return null;
			}

			// Returned only after its exit animation ends, so GetLabel never hands out a label
			// that is still animating out.
			labelPool.Add(topLabel);
			moveUp = false;
		} while (activeLabels.Count > 0);
		timerStarted = false;
	}

	/// <summary>
	/// Slides a label up by one label height over MOVE_DURATION. mod is 1 / 0.2 = 5, so at t = 0.1
	/// the label is halfway, moving from -70 to -52.5; Mathf.Lerp clamps r to 1, so a last frame
	/// that overshoots the duration lands exactly on yEnd.
	/// </summary>
	IEnumerator CMoveUp(NotificationLabel label) {
		//Read position
		Vector3 pos = label.Position;
		float yStart = pos.y;
		float yEnd = yStart + 35f;

		//Animation factor
		float t = 0f;
		float dur = MOVE_DURATION;
		float mod = 1f / dur;

		while (t < dur) {
			yield return null;
			t += Time.deltaTime;

			float r = t * mod;	
			pos.y = Mathf.Lerp(yStart, yEnd, r);
			label.Position = pos;
		}
	}

	/// <summary>
	/// Prefers a pooled label; otherwise it instantiates the prefab from Resources, parents it
	/// under this rect without keeping world position, deactivates it and counts it. Returns null
	/// once the pool is empty and labelCount has reached MAX_LABEL.
	/// </summary>
	NotificationLabel GetLabel() {
		NotificationLabel label = null;
		if (labelPool.Count > 0) {
			label = labelPool.Get();
		}
		else if (labelCount < MAX_LABEL) {
			GameObject go = Instantiate(Resources.Load("Prefabs/uGUI/NotificationLabel")) as GameObject;
			label = go.GetComponent<NotificationLabel>();

			label.SetParent(rectTransform);
			go.SetActive(false);

			labelCount ++;
		}
		return label;
	}

	/// <summary>
	/// Removes the subscriptions made in Start; the character and wave listeners are reached
	/// through gameManager, so they are skipped when it is null.
	/// </summary>
	void OnDestroy() {
		//Character & UI observation
		Inventory.Instance.RecoveryItemUsed -= OnRecoveryItemUsed;
		WeaponCollectible.OnWeaponUsed -= OnWeaponUsed;
		WeaponCollectible.OnWeaponBroken -= OnWeaponBroken;

		//Gameplay observation
		Gameplay.GetItem -= OnGetItem;
		Gameplay.AddStorageItem -= OnAddStorageItem;

		//Listen for item to be spawned
		ItemManager.OnItemSpawned -= HandleOnItemSpawned;

		//May be null if editor exit play mode
		if (gameManager != null) {
			//Player character observation
			OwnRanger character = gameManager.Character;

			//UI observation
			character.OnSpecialFull -= OnSpecialFull;
			character.OnNoAmmo -= OnNoAmmo;
			character.OnExpGained -= OnExpGained;
			
			switch (GameManager.Mode) {
				case GameMode.ClearWave:
					gameManager.RemoveWaveStartedListener(HandleOnWaveStarted);
					break;
			}
		}
	}

	/// <summary>
	/// Maps a notification to its label text and colour, so WaveStarted with value "3" gives "Wave
	/// 3 Started". OutAmmo and AddStorageItem ignore the value, and an unlisted type leaves the
	/// text null.
	/// </summary>
	void SetLabelText (NotificationLabel label, Notification notif) {
		//Set color
		label.TextColor = defaultColor;

		string v = notif.value;
		string text = null;

		//Set text
		switch (notif.type) {
			case GameEventType.WaveStarted:
				text = "Wave " + v + " Started";
				break;
				
			case GameEventType.ItemSpawned:
				text = v + " Spawned";
				break;

			case GameEventType.EXPGained:
				text = v + "XP Gained";
				break;

			case GameEventType.ItemCollected:
				text = v + " Collected";
				break;

			case GameEventType.OutAmmo:
				label.TextColor = redColor;
				text = "Run Out of Ammo";
				break;

			case GameEventType.BossSpawned:
				text = v + " Spotted!";
				break;

			case GameEventType.RecoveryItemUsed:
				text = v;
				break;

			case GameEventType.AddStorageItem:
				text = "Added to Storage";
				break;

			case GameEventType.ItemUsed:
				text = "Use " + v;
				break;

			case GameEventType.WeaponBroken:
				text = v + " is Broken!";
				break;

			case GameEventType.Custom:
				text = v;
				break;

			default:
			break;
		}

		label.Text = text;
	}
}
