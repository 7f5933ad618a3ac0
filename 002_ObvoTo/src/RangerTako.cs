/*
 * Sets up the Tako ranger: it builds the normal, super and special combos from colliders found in
 * the model, and runs a special move that throws both super-form weapons forward. DoSpecial
 * enables the special colliders, waits out the start animation, sets Busy and starts CThrow.
 * CThrow moves the detached weapons every frame while Busy stays true, then reattaches them and
 * restores the local transform values saved in Awake. Revive does the same restore if a weapon is
 * still detached, so Awake must have run before either path.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Ranger Tako.
/// </summary>
public class RangerTako : OwnRanger {
    /// <summary>
    /// Throwing speed
    /// </summary>
    private const float speed = 3f;

    /// <summary>
    /// Special combo
    /// </summary>
    protected Combo specialCombo;

    /// <summary>
    /// Weapon spinners
    /// </summary>
    private ObjectSpinner lSpinner, rSpinner;

    /// <summary>
    /// Weapon transform.
    /// </summary>
    private Transform wleftTransform, wrightTransform;

    /// <summary>
    /// In battle position.
    /// </summary>
    private Vector3 lPos, rPos;

    /// <summary>
    /// Original parent.
    /// </summary>
    private Transform lParent, rParent;

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake() {
        Type = RangerType.Tako;
        Bot = BotType.Dolphin;

        // Squared distances: 8 is about 2.83 units in normal form and 16 is 4 units in ranger
        // form.
        meleeSqDistance = 8;
        rangerMeleeSqDistance = 16;

        base.Awake();

        startWeaponDamage = 0.233f;
        endWeaponDamage = 0.366f;

        // Each named child along this path must exist, or the lookups that follow fail.
        Transform robotTransform = normalObj.transform.Find("ArmaTako").Find("Base").Find("Body2");
        Transform top = robotTransform.Find("Body1");
        Transform bottom = robotTransform.Find("Body3");
        // Right hand, left hand, right leg, left leg; normal combos 0 to 3 each use the collider
        // at their own index.
        Collider[] colliders = new Collider[4] {
            top.Find("SholdR").Find("ArmR").Find("HandR").collider,
            top.Find("SholdL").Find("ArmL").Find("HandL").collider,
            bottom.Find("LegR1").Find("LegR2").collider,
            bottom.Find("LegL1").Find("LegL2").collider
        };

        // Both arrays are indexed by combo number; the fifth entry belongs to the knockback
        // finisher.
        float[] delays = new float[5] { 0.1f, 0.066f, 0.066f, 0.066f, 0.1f };
        float[] times = new float[5] { 0.3f, 0.166f, 0.166f, 0.2f, 0.2f };

        normalCombos = new Combo[5];
        // Builds four combos: 0 and 1 use "combo sound1", and 2 and 3 use "combo sound2".
        for (int i = 0; i < 4; i++) {
            string cname = "Combo" + i;
            string sfx = string.Empty;
            if (i < 2) {
                sfx = "combo sound1";
            }
            else {
                sfx = "combo sound2";
            }
            normalCombos[i] = new Combo(cname, normalStatus.attack, AttackType.Normal, 5, colliders[i], delays[i], times[i], sfx);
        }

        // Knockback
        Collider collider = top.Find("Neck").Find("Head").collider;
        // The fifth hit deals double the normal attack and strikes with the head collider.
        normalCombos[4] = new KnockbackCombo("Combo4", normalStatus.attack * 2, 5, 50, collider, delays[4], times[4], "combo sound3");

        // Super attacks
        wleftTransform = superObj.transform.Find("ArmaOwnBlue/Base/WeaponL/WeaponBlue");
        wrightTransform = superObj.transform.Find("ArmaOwnBlue/Base/WeaponR/WeaponBlue");

        Collider hBall = wleftTransform.collider;
        Collider rBall = wrightTransform.collider;
        // The super combos use the right, left and right weapon colliders in turn.
        colliders = new Collider[5] { rBall, hBall, rBall, hBall, rBall };

        superCombos = new Combo[3];
        for (int i = 0; i < 3; i++) {
            string cname = "Combo" + i;
            superCombos[i] = new Combo(cname, rangerStatus.attack, AttackType.Normal, 5, colliders[i], 0f, 100f, string.Empty);
        }

        // Special
        specialCombo = new KnockbackCombo("Special", rangerStatus.attack * 5, 50, new Collider[2] { hBall, rBall }, 0f, 100f, "specialmove");

        // Weapon trail
        WeaponTrail lTrail = wleftTransform.GetChild(0).GetComponent<WeaponTrail>();
        // Both weapon trails are added to the shared trails list of the base ranger.
        WeaponTrail rTrail = wrightTransform.GetChild(0).GetComponent<WeaponTrail>();
        trails.Add(lTrail);
        trails.Add(rTrail);

        // Weapon spinners
        lSpinner = wleftTransform.GetComponent<ObjectSpinner>();
        rSpinner = wrightTransform.GetComponent<ObjectSpinner>();
        lSpinner.enabled = false;
        // The spinners stay off until CThrow enables them for a throw.
        rSpinner.enabled = false;

        // Original position
        lPos = wleftTransform.localPosition;
        // The saved local positions and original parents let CThrow and Revive put the weapons
        // back.
        rPos = wrightTransform.localPosition;

        lParent = wleftTransform.parent;
        rParent = wrightTransform.parent;
    }

    /// <summary>
    /// Play special
    /// </summary>
    protected override IEnumerator DoSpecial() {
        string name = specialCombo.name;
        AnimationState startAnim = rangerAnimation[name];
        rangerAnimation.Play(name);
        SoundManager.PlayVA("chargeSpecial");
        Attacking = true;
        // The colliders are enabled before the wait, so they can already hit during the charge
        // animation.
        CurrentCombo = specialCombo;

        Collider[] colliders = specialCombo.colliders;
        foreach (Collider item in colliders) {
            item.enabled = true;
        }

        yield return new WaitForSeconds(startAnim.length);

        // Busy keeps CThrow's loop running; it is cleared at the end of this coroutine, about one
        // second after the throw.
        Busy = true;
        SoundManager.PlayVA("specialmove");
        // CThrow runs alongside this coroutine, which carries on without waiting for it.
        StartCoroutine(CThrow());

        rangerAnimation.Play("Idle");
        yield return new WaitForSeconds(1f);

        foreach (Collider item in colliders) {
            item.enabled = false;
        }

        Attacking = false;
        CurrentCombo = Combo.None;
        Busy = false;
    }

    /// <summary>
    /// Throw weapons.
    /// </summary>
    private IEnumerator CThrow() {
        lSpinner.enabled = true;
        rSpinner.enabled = true;

        // Detached weapons move in world space, independent of the ranger's own motion.
        wleftTransform.parent = null;
        wrightTransform.parent = null;

        gCamera.ShakeVertically();
        // The direction is taken once, so the weapons fly in a straight line even if the ranger
        // turns.
        Vector3 dir = Forward;

        while (Busy) {
            yield return null;

            // The step is 3 units per frame, not scaled by Time.deltaTime; one second at 60 fps
            // moves the weapons about 180 units.
            Vector3 dPos = dir * speed;

            wleftTransform.position += dPos;
            wrightTransform.position += dPos;
        }
        
        // Reattaches the weapons and resets their local position, rotation and scale to how they
        // were at Awake.
        wleftTransform.parent = lParent;
        wleftTransform.localPosition = lPos;
        wleftTransform.localRotation = Quaternion.identity;
        wleftTransform.localScale = Vector3.one;

        wrightTransform.parent = rParent;
        wrightTransform.localPosition = rPos;
        wrightTransform.localRotation = Quaternion.identity;
        wrightTransform.localScale = Vector3.one;

        lSpinner.enabled = false;
        rSpinner.enabled = false;
    }

    /// <summary>
    /// Revive
    /// </summary>
    internal override void Revive() {
        base.Revive();

        // A null parent means the ranger was revived while a throw was still under way, so the
        // weapons are put back here.
        if (wleftTransform.parent == null) {
            wleftTransform.parent = lParent;
            wleftTransform.localPosition = lPos;
            wleftTransform.localRotation = Quaternion.identity;
            wleftTransform.localScale = Vector3.one;

            wrightTransform.parent = rParent;
            wrightTransform.localPosition = rPos;
            wrightTransform.localRotation = Quaternion.identity;
            wrightTransform.localScale = Vector3.one;

            lSpinner.enabled = false;
            rSpinner.enabled = false;
        }
    }
}
