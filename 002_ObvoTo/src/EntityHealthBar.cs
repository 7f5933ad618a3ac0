/*
 * Keeps a health bar in step with a GameEntity. The front Fill image jumps straight to the current
 * health, and the BackFill image slides down to it over half a second after damage. Update
 * compares the entity's health each frame with lastHealth. Damage starts the CDecreaseBackFill
 * coroutine, or restarts the one already running, and healing cancels it. The bar deactivates
 * itself once health reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class EntityHealthBar : MonoBehaviour {
    private GameEntity target;

    private Image healthImage;
    private Image backImage;
    private RectTransform barTransform;
    private int lastHealth;
    private int maxHealth;
    private bool routineStarted;
    private IEnumerator decreaseRoutine;
    private float routineTime;
    private float startFill;

    /// <summary>
    /// Resetting lastHealth to -1 makes the next Update treat any positive health as new. The
    /// component is disabled without a target, so Update never runs without one.
    /// </summary>
    public GameEntity Target {
        set {
            target = value;
            lastHealth = -1;
            if (target == null) {
                maxHealth = 0;
                enabled = false;
            }
            else {
                maxHealth = target.Stat.maxHP;
                enabled = true;
            }
        }
    }

    public Vector2 Position {
        set {
            barTransform.anchoredPosition = value;
        }
    }

    private void Awake () {
        barTransform = GetComponent<RectTransform> ();
        // Expects child objects named "Fill" and "BackFill".
        healthImage = barTransform.Find ("Fill").GetComponent<Image> ();
        backImage = barTransform.Find ("BackFill").GetComponent<Image> ();
    }

    private void Start () {
        Target = target;
        lastHealth = -1;
    }

    /// <summary>
    /// Coroutines stop when the object is deactivated, so the flags are cleared here. The single
    /// Update call, with lastHealth at -1, takes the non-damage branch, which sets both bars to the
    /// current health.
    /// </summary>
    private void OnEnable () {
        routineStarted = false;
        decreaseRoutine = null;
        if (target != null) {
            Update ();
            backImage.fillAmount = healthImage.fillAmount;
        }
    }

    private void Update () {
        int health = target.Health;

        if (health > 0) {
            if (health != lastHealth) {
                healthImage.fillAmount = health / (float)maxHealth;
                if (health < lastHealth) {
                    // Extra damage during the slide restarts it from the current back fill instead
                    // of starting a second coroutine.
                    if (routineStarted) {
                        startFill = backImage.fillAmount;
                        routineTime = 0;
                    }
                    else {
                        decreaseRoutine = CDecreaseBackFill ();
                        StartCoroutine (decreaseRoutine);
                    }
                }
                else {
                    if (routineStarted) {
                        routineStarted = false;
                        StopCoroutine (decreaseRoutine);
                        decreaseRoutine = null;
                    }
                    backImage.fillAmount = healthImage.fillAmount;
                }

                lastHealth = health;
            }
        }
        else {
            gameObject.SetActive (false);
        }
    }

    private IEnumerator CDecreaseBackFill () {
        routineStarted = true;
        startFill = backImage.fillAmount;
        routineTime = 0;

        while (routineTime < 0.5f) {
            yield return null;
            routineTime += Time.deltaTime;
            // The factor routineTime * 2 reaches 1 at 0.5 s. The end value is read every frame, so
            // further hits during the slide are followed.
            backImage.fillAmount = Mathf.Lerp (startFill, healthImage.fillAmount, routineTime * 2f);
        }

        decreaseRoutine = null;
        routineStarted = false;
    }

    public void SetParent (Transform parent) {
        barTransform.SetParent (parent, false);
    }

    public void SetVisible (bool visible) {
        gameObject.SetActive (visible);
    }
}
