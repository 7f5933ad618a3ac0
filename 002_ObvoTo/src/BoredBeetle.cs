/*
 * Makes a ranged enemy whose ranged attack is a straight charge. EnemyRange drives RangeAttack,
 * which runs StartChargeAttack. The charge makes the beetle invincible, faces it toward the target
 * on the ground plane and waits out the PreCharge animation. It then enables the horn collider,
 * marks the beetle as attacking and moves it at triple speed for up to CHARGE_TIME seconds.
 * OnCollisionEnter shares the charge flag with that loop, so hitting a player, bot or
 * Finish-tagged object ends the dash early.
 */
using UnityEngine;
using System.Collections;

public class BoredBeetle : EnemyRange {
    private const int RANGE_COOLDOWN = 10;
    private const float RANGE_DISTANCE = 100;
    private const int CHARGE_TIME = 1;

    private const int EXP = 30;
    private const float HP_MOD = 2f;
    private const float ATK_MOD = 1.5f;
    private const float DEF_MOD = 3.8f;
    private const float SPD_MOD = 1.25f;

    private Combo[] chainCombos;
    private Combo liftCombo;
    private Combo chargeCombo;
    private ParticleSystem chargeFX;

    private bool charge;

    protected override void Awake() {
        status = Enemy.GetStatus(HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD);
        Experience = EXP;
        Type = EnemyType.BoredBeetle;
        KnockDashType = Enemy.KnockDash.Moderate;
        sqSightRadius = 400f;
        meleeSqDistance = 8f;
        attackDelay = 2f;
        // The value is compared as a squared distance, so 100 allows a charge within 10 units.
        rangeSqDistance = RANGE_DISTANCE;
        rangeDelay = 2f;
        rangeCooldown = RANGE_COOLDOWN;

        base.Awake();

        // All chain combos and the charge share this single horn collider.
        Collider attackCol = entityTransform.Find("ArmaDeKumbang").Find("Base").Find("Body0").Find("Body2").Find(
            "Head").Find("Horn1").Find("Horn2").Find("EAttackTrigger").collider;
        chainCombos = new Combo[] {
            new Combo("Attack", status.attack, AttackType.Normal, attackCol, 0.125f, 0.3f),
            new Combo("Attack", status.attack, AttackType.Normal, attackCol, 0.125f, 0.3f),
            new Combo("Lift", (int)(status.attack * ATK_MOD), AttackType.Knockback, attackCol)
        };
        // The charge hits for five times attack, e.g. 50 with attack 10.
        chargeCombo = new Combo("Charge", status.attack * 5, AttackType.Knockback, attackCol);

        chargeFX = entityTransform.Find("ChargeFX").particleSystem;

        AddDropItem(CrystalColor.Orange, 10, EXP);
        AddDropItem(CrystalColor.Yellow, 6, 50);
        AddDropItem(CrystalColor.Green, 3, 10);
        AddDropItem(ItemType.Coin, 1, 1);
        SetDropBall(5, 2, 0);
    }

    internal override Combo[] GetCombos() {
        return chainCombos;
    }

    protected override IEnumerator RangeAttack() {
        yield return StartCoroutine(StartChargeAttack());
    }

    private IEnumerator StartChargeAttack() {
        // OnCollisionEnter clears charge to stop the dash. Invincible stays on through both the
        // wind-up and the dash.
        charge = true;
        Invincible = true;
        Vector3 pos = Position;
        Vector3 chargeDir = Target.Position - pos;
        // Flattening keeps the dash horizontal. The direction is fixed here, so the beetle does
        // not steer after the target moves.
        chargeDir.y = 0f;
        chargeDir.Normalize();
        Forward = chargeDir;
        
        enemyAnimation.Play("PreCharge");
        AnimationState preCharge = enemyAnimation["PreCharge"];
        // The wait also ends if another animation replaces PreCharge before it finishes.
        while (enemyAnimation.IsPlaying("PreCharge") && preCharge.time < preCharge.length) {
            yield return null;
        }

        Collider[] cols = chargeCombo.colliders;
        // The collider is enabled only for the dash and disabled again afterwards.
        for (int i = 0; i < cols.Length; ++i) {
            cols[i].enabled = true;
        }

        CurrentCombo = chargeCombo;
        Attacking = true;
        enemyAnimation.Play(chargeCombo.name);
        chargeFX.Play();

        float speed = status.speed * 3;
        float elapsedTime = 0f;
        // With speed 6 the beetle moves 18 units per second, so a full one-second charge covers
        // about 18 units.
        while (charge && elapsedTime < CHARGE_TIME) {
            yield return null;
            float dt = Time.deltaTime;
            elapsedTime += dt;

            pos += chargeDir * speed * dt;
            Position = pos;
        }

        // Restores every flag the charge set, so a normal combo or hit can follow.
        chargeFX.Stop();
        Attacking = false;
        CurrentCombo = Combo.None;
        for (int i = 0; i < cols.Length; ++i) {
            cols[i].enabled = false;
        }
        Invincible = false;
        charge = false;
    }

    private void OnCollisionEnter(Collision c) {
        GameObject o = c.gameObject;

        // Collisions are ignored unless a dash is in progress.
        if (charge) {
            if (o.CompareTag("Player") || o.CompareTag("Bot") || o.CompareTag("Finish")) {
                charge = false;
            }
        }
    }
}
