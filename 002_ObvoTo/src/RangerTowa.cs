/*
 * Sets up the Towa ranger, a melee fighter. Its normal form uses a three-hit chain ending in a
 * knockback, its super form a single crusher hit that also damages an area, and its special a
 * two-phase attack with a wider area. DoAreaDamage applies a combo to every meleeable enemy and
 * active prop whose squared distance from a point is below a limit. The super combo and the
 * special each call it at a point 4 units ahead of the ranger. Hit-ground effects come from a list
 * of at most five particle objects, which are reused once their particles stop.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Ranger Towa
/// </summary>
public class RangerTowa : OwnRanger {
    /// <summary>
    /// Super combo square distance
    /// </summary>
    private const int superComboSqDistance = 8 * 8;

    /// <summary>
    /// Special square distance
    /// </summary>
    private const int specialSqDistance = 40 * 40;

    /// <summary>
    /// Special combos
    /// </summary>
    private Combo[] specialCombos;

    /// <summary>
    /// Special object
    /// </summary>
    private GameObject specialObj;

    /// <summary>
    /// SFX of super combo attack
    /// </summary>
    private AudioClip superComboSFX;

    /// <summary>
    /// SFX of special attack
    /// </summary>
    private AudioClip specialSFX;

    /// <summary>
    /// Ranger hit ground FX
    /// </summary>
    private List<GameObject> rangerHitGroundFXList = new List<GameObject>();

    /// <summary>
    /// Backup ranger FX idx
    /// </summary>
    private int backupFXIdx;

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake() {
        Type = RangerType.Towa;
        Bot = BotType.Frog;

        base.Awake();

        // Squared distances: about 3.16 units in normal form and about 4.47 units in ranger form.
        meleeSqDistance = 10;
        rangerMeleeSqDistance = 20;
        startWeaponDamage = 0.3f;
        endWeaponDamage = 0.4f;

        // 3 attacks
        const float f1 = 0.167f, f2 = 0.267f;
        // Pairs for each hit: f1/f2, f3/f4 and f5/f6 are the delay and time of hits 0, 1 and 2.
        const float f3 = 0.133f, f4 = 0.2f;
        const float f5 = 0.133f, f6 = 0.30f;
        Transform body = normalObj.transform.Find("ArmaTowa/Base/Body2/Body1");
        Collider colliderR = body.Find("SholdR").Find("ArmR").Find("HandR").Find("RAttackTrigger").collider;
        Collider colliderL = body.Find("SholdL").Find("ArmL").Find("HandL").Find("RAttackTrigger").collider;
        // The hits alternate right, left, right hand.
        Collider[] colliders = new Collider[3] { colliderR, colliderL, colliderR };
        float[] delays = new float[3] { f1, f3, f5 };
        float[] times = new float[3] { f2, f4, f6 };

        normalCombos = new Combo[3];
        int i = 0;
        // i is left at 2 after the loop, so the third hit, index 2, becomes a knockback using the
        // right-hand collider.
        for (; i < 2; i++) {
            string cname = "Combo" + i;

            normalCombos[i] = new Combo(cname, normalStatus.attack, AttackType.Normal, colliders[i], delays[i], times[i], "combo sound1");
        }

        normalCombos[i] = new KnockbackCombo("Combo" + i, normalStatus.attack * 2, 30, colliderR, delays[i], times[i], "combo sound2");

        // super combo
        Transform handR = superObj.transform.Find("ArmaOwnBlack/Base/Body3/Body2/Body1/SholdR/ArmR/HandR/WeaponR/WeaponBlack");
        Collider crusherCollider = handR.Find("RAttackTrigger").collider;
        // The single super combo is a knockback of 50 that strikes with the crusher's trigger
        // collider.
        superCombos = new Combo[] { new KnockbackCombo("Combo", rangerStatus.attack, 50, crusherCollider, 0.1f, 0.266f, "combo sound3") };

        // special
        specialCombos = new Combo[] { 
            new Combo("SpecialStart", rangerStatus.attack * 2, AttackType.Normal, crusherCollider, 0.133f, 0.5f, "chargeSpecial"),
            new KnockbackCombo("SpecialEnd", rangerStatus.attack * 4, 70, crusherCollider, 0.133f, 0.5f, string.Empty) 
        };

        // weapon trail
        WeaponTrail crusherTrail = handR.Find("Trail").GetComponent<WeaponTrail>();
        trails.Add(crusherTrail);

        // special obj
        specialObj = ParticleManager.CreateParticle("RangerTowaSpecialFX");
        // The special effect stays hidden until DoSpecial moves and shows it.
        specialObj.SetActive(false);

        // SFX
        superComboSFX = SoundManager.LoadSFX("Gameplay/LedakanPendek");
        specialSFX = SoundManager.LoadSFX("Gameplay/ledakan 2");
    }

    /// <summary>
    /// Performs combo
    /// </summary>
    protected override void OnCombo(Combo c) {
        // In ranger mode the given combo is not used; the super combo always runs.
        if (rangerMode) {
            StartCoroutine(DoSuperCombo());
        }
        else {
            base.OnCombo(c);
        }
    }

    /// <summary>
    /// Do area damage
    /// </summary>
    /// <param name="pos">Position</param>
    /// <param name="combo">Combo</param>
    /// <param name="sqDistance">Square distance</param>
    private void DoAreaDamage(Vector3 pos, Combo combo, float sqDistance) {
        GameEntity[] enemies = gameManager.GetMeleeableEnemies(this);
        Destructible[] props = gameManager.GetActiveProps();

        foreach (GameEntity e in enemies) {
            float actualDistance = GameUtil.GetSqDistance(pos, e.Position);
            // The test is strictly less than: with the super limit of 64, an enemy 7.9 units away
            // (62.41) is hit, but one 8.1 units away (65.61) is not.
            if (actualDistance < sqDistance) {
                combo.ApplyTo(this, e.GetComponent<Damageable>());
            }
        }

        foreach (Destructible d in props) {
            float actualDistance = GameUtil.GetSqDistance(pos, d.Position);
            if (actualDistance < sqDistance) {
                combo.ApplyTo(this, d.GetComponent<Damageable>());
            }
        }
    }

    /// <summary>
    /// Do super combo
    /// </summary>
    /// <returns>The super combo.</returns>
    private IEnumerator DoSuperCombo() {
        Attacking = true;
        Busy = true;

        rangerAnimation.Play("PreCombo");

        // After the wind-up, the hit goes ahead only if the ranger is still in ranger mode and
        // PreCombo is still playing; otherwise the flags are cleared.
        yield return new WaitForSeconds(rangerAnimation["PreCombo"].length);

        if (rangerMode && rangerAnimation.IsPlaying("PreCombo")) {
            // The ranger is invincible for the 0.25 seconds between the start of the combo and the
            // impact.
            Invincible = true;
            Combo combo = superCombos[0];
            StartCoroutine("StartCombo", combo);

            yield return new WaitForSeconds(0.25f);

            Vector3 pos = Position + Forward * 4;
            PlayRangerHitGroundFX(pos);
            gCamera.ShakeVertically();
            SoundManager.PlaySFX(superComboSFX, 1f);

            // Area radius 8 (squared limit 64) around a point 4 units in front of the ranger.
            DoAreaDamage(pos, combo, superComboSqDistance);
            Invincible = false;
        }
        else {
            Busy = false;
            Attacking = false;
        }
    }

    /// <summary>
    /// On doing special
    /// </summary>
    protected override IEnumerator DoSpecial() {
        Combo specialCombo = specialCombos[0];
        // Waits for the first phase's StartCombo to finish; the second phase is started without
        // waiting, and its impact lands 0.4 seconds later.
        yield return StartCoroutine("StartCombo", specialCombo);    // pre animation

        specialCombo = specialCombos[1];
        StartCoroutine("StartCombo", specialCombo);
        yield return new WaitForSeconds(0.4f);

        SoundManager.PlayVA("specialmove");

        // An effect still active from an earlier special is switched off first, so the
        // SetActive(true) below is a fresh activation.
        if (specialObj.activeSelf) {
            specialObj.SetActive(false);
        }

        Vector3 pos = Position + Forward * 4;
        specialObj.transform.position = pos;

        specialObj.SetActive(true);
        gCamera.Shake();
        SoundManager.PlaySFX(specialSFX, 1f);

        // The special's area has radius 40 (squared limit 1600), much wider than the super
        // combo's.
        DoAreaDamage(pos, specialCombo, specialSqDistance);

        // The coroutine does not finish until Attacking clears.
        while (Attacking) {
            yield return null;
        }
    }

    /// <summary>
    /// Get ranger hit ground FX.
    /// </summary>
    private GameObject GetRangerHitGroundFX() {
        // Takes the first inactive effect and resets the recycling index to 0.
        foreach (GameObject item in rangerHitGroundFXList) {
            if (!item.activeSelf) {
                backupFXIdx = 0;
                return item;
            }
        }

        // Creates a new effect only while fewer than five exist.
        if (rangerHitGroundFXList.Count < 5) {
            GameObject obj = ParticleManager.CreateParticle("RangerHitGroundFX");
            rangerHitGroundFXList.Add(obj);
            obj.SetActive(false);
            return obj;
        }

        // With all five busy, effects are taken round-robin: with the index at 4, effect 4 is
        // returned and the index wraps to 0.
        GameObject fx = rangerHitGroundFXList[backupFXIdx];
        fx.SetActive(false);
        backupFXIdx++;

        if (backupFXIdx >= rangerHitGroundFXList.Count) {
            backupFXIdx = 0;
        }
        
        return fx;
    }

    /// <summary>
    /// Plays the ranger hit ground FX.
    /// </summary>
    private void PlayRangerHitGroundFX(Vector3 pos) {
        GameObject obj = GetRangerHitGroundFX();
        StartCoroutine(CPlayRangerHitGroundFX(obj, pos));
    }

    /// <summary>
    /// Plays the ranger hit ground FX.
    /// </summary>
    private IEnumerator CPlayRangerHitGroundFX(GameObject fxObject, Vector3 pos) {
        Transform fxTransform = fxObject.transform;
        fxTransform.position = pos;
        // Each effect object must have a CrackFX child with a particle system.
        ParticleSystem fx = fxTransform.Find("CrackFX").particleSystem;

        fxObject.SetActive(true);

        // Waits until the particles stop, then deactivates the object, which marks it as free for
        // GetRangerHitGroundFX.
        while (fx.isPlaying) {
            yield return null;
        }

        fxObject.SetActive(false);
    }
}
