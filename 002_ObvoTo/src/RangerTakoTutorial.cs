using UnityEngine;
using System.Collections;

/// <summary>
/// Ranger Tako tutorial
/// </summary>
public class RangerTakoTutorial : RangerTako {

    /// <summary>
    /// Minimum HP
    /// </summary>
    private int minHP;

    /// <summary>
    /// Minimum SP
    /// </summary>
    private int minSP;

    internal override int SpecialPoint {
        get { return base.SpecialPoint; }
        set {
            // Zero still passes, so all SP can be spent; only a positive remainder below the floor
            // is raised.
            if (value > 0 && value < minSP) {
                value = minSP;
            }
            base.SpecialPoint = value;
        }
    }

    public override int Health {
        get { return base.Health; }
        protected set {
            // Health is floored at minHP whatever damage is dealt.
            if (value < minHP) {
                value = minHP;
            }
            base.Health = value;
        }
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake() {
        base.Awake();

        // Same special, with power multiplied by 100 and no sound.
        specialCombo = new KnockbackCombo(specialCombo.name, specialCombo.power * 100, 50, specialCombo.colliders, 0f, 100f, string.Empty);
        UpdateMinHPSP();
    }

    /// <summary>
    /// Update minimum HP & SP
    /// </summary>
    private void UpdateMinHPSP() {
        // Truncated ten percent: maxHP 255 gives minHP 25.
        minHP = (int)(0.1f * status.maxHP);
        minSP = (int)(0.1f * status.maxSP);
    }

    /// <summary>
    /// On henshin
    /// </summary>
    protected override void OnHenshin() {
        base.OnHenshin();
        // Recomputed so the floors follow status after transforming.
        UpdateMinHPSP();
    }

    /// <summary>
    /// Do charge
    /// </summary>
    protected override IEnumerator DoCharge() {
        Enemy[] enemies = gameManager.GetActiveEnemies();
        // With no active enemy the charge does not happen.
        if (enemies.Length > 0) {
            LookTo(enemies[0].Position - Position, 0.1f);
            yield return new WaitForSeconds(0.1f);
            yield return StartCoroutine(base.DoCharge());
        }
    }

    /// <summary>
    /// Return to normal
    /// </summary>
    protected override void ChangeRanger(bool flag) {
        // Only the change into ranger form is passed on; returning to normal is ignored.
        if (flag) {
        base.ChangeRanger(flag);
        }
    }
}
