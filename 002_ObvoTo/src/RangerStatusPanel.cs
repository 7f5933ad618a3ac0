/*
 * Shows the current ranger's HUD: level text, avatar icon, and fill bars for experience, health
 * and special points, plus a Dying2 icon while the ranger is dying. OnRangerChanged must run
 * before the other public methods, since it stores the ranger and the maximum values every fill
 * divides by. UpdateHealth and UpdateSpecial start looping colour pulses while the ranger is dying
 * or the special bar is full, and a back health bar that drains toward the front one after damage.
 * Coroutines are started only while the panel object is active.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using ObvoTo.UI;

public class RangerStatusPanel : MonoBehaviour {
	GameObject panelObj;
	RectTransform rectTransform;

	Image expBarImage;
	Image healthBarImage;
	Image specialBarImage;
	Image avatarIcon;
	Text levelText;

	RectTransform avatarIconTransform;
	RectTransform dying2IconTransform;

	OwnRanger ranger;

	int maxHealth;
	int maxSpecial;
	int maxExp;

	bool dying;
	IEnumerator dyingRoutine;
	GameObject dying2IconObject;
	Image dying2Icon;
	/// <summary>
	/// Avatar sprite captured when dying began; UpdateAvatarIcon shows the Dying2 icon only while
	/// the avatar is still that same sprite.
	/// </summary>
	Sprite dyingSprite;

	bool specialMax;
	IEnumerator specialRoutine;

	/// <summary>
	/// Lags behind the health bar: CDecreaseBackFill lerps it down, and UpdateHealth restarts that
	/// lerp through the shared routineStarted, routineTime and startFill fields.
	/// </summary>
	Image backImage;
	bool routineStarted;
	IEnumerator decreaseRoutine;
	float routineTime;
	float startFill;

	void Awake () {
		panelObj = gameObject;
		rectTransform = GetComponent<RectTransform>();

		expBarImage = rectTransform.Find("ExpBar").GetComponent<Image>();

		Transform o = rectTransform.Find("StatusBar");
		levelText = o.Find("LevelText").GetComponent<Text>();
		healthBarImage = o.Find("HealthBar").GetComponent<Image>();
		specialBarImage = o.Find("SpecialBar").GetComponent<Image>();

		avatarIconTransform = o.Find("AvatarIcon") as RectTransform;
		avatarIcon = avatarIconTransform.GetComponent<Image>();

		dying2IconTransform = o.Find("Dying2Icon") as RectTransform;
		dying2IconObject = dying2IconTransform.gameObject;
		dying2Icon = dying2IconObject.GetComponent<Image>();

		backImage = o.Find("BackHealthBar").GetComponent<Image>();

		//Original dying2Icon color
		dying2Icon.color = new Color(1f, 1f, 1f, 0.5f);
		dying2IconObject.SetActive(false);
	}

	/// <summary>
	/// Sets fill as the fraction of the maximum, so 30 of 120 gives 0.25; the float cast keeps
	/// integer division from truncating it to 0.
	/// </summary>
	void UpdateFill(Image img, int value, int maxValue) {
		img.fillAmount = (float) value / maxValue;
	}

	/// <summary>
	/// Pulses the health bar to red and back while the Dying2 icon fades to half transparent and
	/// back, each step taking 0.5 s. dying is checked once per full cycle, so after it clears the
	/// current cycle finishes, then the colour is restored and dyingRoutine cleared.
	/// </summary>
	IEnumerator CFadeHealthBar() {
		Color original = healthBarImage.color;
		Color red = Color.red;
		Color white = Color.white;
		Color transparent = new Color(1f, 1f, 1f, 0.5f);

		while (dying) {
			StartCoroutine(UIHelper.CFadeColor(dying2Icon, transparent, 0.5f));
			yield return StartCoroutine(UIHelper.CFadeColor(healthBarImage, red, 0.5f));

			StartCoroutine(UIHelper.CFadeColor(dying2Icon, white, 0.5f));
			yield return StartCoroutine(UIHelper.CFadeColor(healthBarImage, original, 0.5f));
		}

		healthBarImage.color = original;
		dyingRoutine = null;
	}

	/// <summary>
	/// Same pulse for the special bar, toward white, ending after the cycle in which specialMax
	/// turns false.
	/// </summary>
	IEnumerator CFadeSpecialBar() {
		Color original = specialBarImage.color;
		Color white = Color.white;

		while (specialMax) {
			yield return StartCoroutine(UIHelper.CFadeColor(specialBarImage, white, 0.5f));
			yield return StartCoroutine(UIHelper.CFadeColor(specialBarImage, original, 0.5f));
		}

		specialBarImage.color = original;
		specialRoutine = null;
	}

	/// <summary>
	/// routineTime * 2 reaches 1 at 0.5 s, so going from 0.8 toward 0.6 the back bar reads 0.7 at
	/// 0.25 s. The target is read every frame, so damage taken during the run is followed.
	/// </summary>
	IEnumerator CDecreaseBackFill() {
		routineStarted = true;
		startFill = backImage.fillAmount;
		routineTime = 0f;
		
		while (routineTime < 0.5f) {
			yield return null;
			routineTime += Time.deltaTime;
			backImage.fillAmount = Mathf.Lerp(startFill, healthBarImage.fillAmount, routineTime * 2);
		}
		
		decreaseRoutine = null;
		routineStarted = false;
	}

	public void UpdateAvatarIcon() {
		Sprite sprite = ranger.AvatarIcon;
		avatarIcon.sprite = sprite;
		
		Rect spriteRect = sprite.rect;
		avatarIconTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, spriteRect.width);
		avatarIconTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, spriteRect.height);
		
		// Compares sprite references, so the Dying2 icon stays visible only while the avatar
		// sprite is the one held in dyingSprite.
		if (dyingSprite == sprite) {
			dying2IconObject.SetActive(true);
		}
		else if (dying2IconObject.activeSelf)
			dying2IconObject.SetActive(false);
	}

	public void UpdateHealth() {
		// Work happens only on the change into dying: any old pulse is stopped, a new one starts
		// if the panel is active, and the current avatar sprite is captured before the Dying2
		// sprite is loaded from the Super or Normal folder by RangerMode and ranger.Type.
		if (ranger.IsDying) {
			if (!dying) {
				if (dyingRoutine != null) {
					StopCoroutine(dyingRoutine);
				}

				dying = true;
				dyingRoutine = CFadeHealthBar();
				if (panelObj.activeSelf)
					StartCoroutine(dyingRoutine);

				dyingSprite = avatarIcon.sprite;
				Sprite dying2Sprite;
				if (ranger.RangerMode) {
					string path = "Gameplay/Emoticon/Super/" + ranger.Type + "/Dying2";
					dying2Sprite = UIManager.LoadUISprite(path);
				}
				else {
					string path = "Gameplay/Emoticon/Normal/" + ranger.Type + "/Dying2";
					dying2Sprite = UIManager.LoadUISprite(path);
				}
				ShowDying2Icon(dying2Sprite);
			}
		}
		else if (dying) {
			// Clearing dying lets a running pulse end after its current cycle.
			dying = false;
			dyingSprite = null;
			dying2IconObject.SetActive(false);
		}
		
		//Save current fill before refresh
		float current = healthBarImage.fillAmount;
		UpdateFill(healthBarImage, ranger.Health, maxHealth);
		
		//Update back image (if it's reaching red zone)
		float newFill = healthBarImage.fillAmount;
		// A lower fill starts the drain, or restarts a running one from the back bar's current
		// fill with its timer reset; a rise or no change stops the drain and snaps the back bar to
		// the new fill.
		if (newFill < current) {
			if (routineStarted) {
				startFill = backImage.fillAmount;
				routineTime = 0f;
			}
			else {
				decreaseRoutine = CDecreaseBackFill();
				if (panelObj.activeSelf)
					StartCoroutine(decreaseRoutine);
			}
		}
		else {
			if (routineStarted) {
				routineStarted = false;
				StopCoroutine(decreaseRoutine);
				decreaseRoutine = null;
			}
			backImage.fillAmount = healthBarImage.fillAmount;
		}
	}

	public void UpdateSpecial() {
		int sp = ranger.SpecialPoint;

		//Check special bar if melee mode
		if (!ranger.RangerMode) {
			// The pulse starts only outside RangerMode and only when sp equals maxSpecial exactly;
			// in RangerMode specialMax is cleared so a running pulse stops after its cycle.
			if (sp == maxSpecial && !specialMax) {
				if (specialRoutine != null) {
					StopCoroutine(specialRoutine);
				}

				specialMax = true;
				specialRoutine = CFadeSpecialBar();

				if(panelObj.activeSelf)
					StartCoroutine(specialRoutine);
			}
		}
		else if (specialMax)
			specialMax  = false;

		UpdateFill(specialBarImage, sp, maxSpecial);
	}

	public void UpdateExp() {
		UpdateFill(expBarImage, ranger.Experience, maxExp);
	}

	void UpdateLevel() {
		levelText.text = "Lv. " + ranger.Level;
	}

	/// <summary>
	/// Max values are stored before the updates because UpdateFill divides by them. Any drain that
	/// UpdateHealth started from the previous ranger's fill is then cancelled and the back bar
	/// snapped to the new health.
	/// </summary>
	public void OnRangerChanged(OwnRanger newRanger) {
		ranger = newRanger;

		//Update fill checker
		maxHealth = ranger.Stat.maxHP;
		maxSpecial = ranger.Stat.maxSP;
		maxExp = ranger.MaxExperience;

		//Inital update fill		
		UpdateAvatarIcon();
		UpdateHealth();
		UpdateSpecial();
		UpdateLevel();
		UpdateExp();

		//Initial back image fill
		if (decreaseRoutine != null) {
			StopCoroutine(decreaseRoutine);
			decreaseRoutine = null;

			if (routineStarted)
				routineStarted = false;
		}
		backImage.fillAmount = healthBarImage.fillAmount;
	}

	public void OnLevelUp() {
		maxExp = ranger.MaxExperience;
		UpdateLevel();
		UpdateExp();
	}

	void ShowDying2Icon(Sprite dying2Sprite) {
		dying2Icon.sprite = dying2Sprite;
		
		Rect spriteRect = dying2Sprite.rect;
		dying2IconTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, spriteRect.width);
		dying2IconTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, spriteRect.height);
		dying2IconObject.SetActive(true);
	}

	//When transforming new state by using more special
	public void OnHenshin() {
		// maxHealth is re-read first so UpdateHealth divides by the current maximum.
		maxHealth = ranger.Stat.maxHP;

		//While dying
		if (dying) {
			// dyingSprite is captured before UpdateAvatarIcon swaps the avatar, so the Dying2 icon
			// stays only if ranger.AvatarIcon returns that same sprite.
			dyingSprite = avatarIcon.sprite;
			Sprite dying2Sprite;
			if (ranger.RangerMode) {
				string path = "Gameplay/Emoticon/Super/" + ranger.Type + "/Dying2";
				dying2Sprite = UIManager.LoadUISprite(path);
			}
			else {
				string path = "Gameplay/Emoticon/Normal/" + ranger.Type + "/Dying2";
				dying2Sprite = UIManager.LoadUISprite(path);
			}
			ShowDying2Icon(dying2Sprite);
		}

		UpdateAvatarIcon();
		UpdateHealth();
	}
}
