/*
 * Makes a stationary cactus that has two variants chosen by the bored flag. The flag sets stats,
 * experience, enemy type, cooldown, needle power and drops. Speed is 3 only while spawning and is
 * then set to 0. RangeAttack emits a burst of needles halfway into the animation and waits for the
 * clip to finish.
 */
using UnityEngine;
using System.Collections;

public class BoredCactus : EnemyRange {
    private const int RANGE_COOLDOWN = 7;
    private const int BORED_RANGE_COOLDOWN = 6;
    private const float RANGE_DISTANCE = 400f;
    private const int NEEDLE_NUMBER = 20;

    private ParticleController cactusNeedle;
    private Combo[] chainCombos;
    
    /// <summary>
    /// Read only in Awake, so it must be set before Awake runs to have any effect.
    /// </summary>
    public bool bored = false;

    protected override void Awake() {
        status = bored ? Enemy.GetStatus(3f, 1f, 2.5f, 0f)
                       : Enemy.GetStatus(2f, 0.5f, 2f, 0f);
        // A bored cactus gives 20 experience (the NEEDLE_NUMBER value), a normal one gives 10.
        Experience = bored ? NEEDLE_NUMBER : 10;
        Type = bored ? EnemyType.BoredCactus : EnemyType.Cactus;
        KnockDashType = Enemy.KnockDash.Immovable;
        sqSightRadius = RANGE_DISTANCE;
        meleeSqDistance = 12f;
        attackDelay = 1f;
        rangeSqDistance = RANGE_DISTANCE;
        rangeDelay = 1f;
        rangeCooldown = bored ? BORED_RANGE_COOLDOWN : RANGE_COOLDOWN;
        
        base.Awake();

        Collider attackCol = entityTransform.Find("ArmaDeKaktus").Find("Body2").Find("Body1").
            Find("Head").Find("Head2").Find("EAttackTrigger").collider;
        chainCombos = new Combo[] {
            new Combo("Attack", status.attack * 3, AttackType.Knockback, attackCol, 0.45f, 0.625f)
        };

        cactusNeedle = entityTransform.Find("CactusNeedle").GetComponent<ParticleController>();
        // Needle power is attack times 3 when bored and times 2 otherwise: attack 10 gives 30 or
        // 20.
        cactusNeedle.Power = status.attack * (bored ? 3 : 2);

        AddDropItem(CrystalColor.Red, 15, bored ? 10 : NEEDLE_NUMBER);
        AddDropItem(CrystalColor.Orange, 4, bored ? 40 : 30);
        AddDropItem(CrystalColor.Yellow, 2, 30);
        AddDropItem(ItemType.Coin, 1, 1);

        if (bored) {
            SetDropBall(30, 15, 5);
        } else {
            SetDropBall(0, 10, 0);
        }
    }

    internal override Combo[] GetCombos() {
        return chainCombos;
    }

    protected override void OnPreSpawn() {
        status.speed = 3;
    }

    protected override void OnPostSpawn() {
        // Zeroing speed after spawn keeps the cactus in place.
        status.speed = 0;
        base.OnPostSpawn();
    }

    protected override IEnumerator RangeAttack() {
        AnimationState rangeState = enemyAnimation["RangeAttack"];

        enemyAnimation.Play("RangeAttack");
        // Needles are emitted once the clip has played half a second.
        while (rangeState.time < 0.5f) {
            yield return null;
        }

        cactusNeedle.Emit(NEEDLE_NUMBER);

        // Holding the coroutine until the clip ends makes EnemyRange start its cooldown only after
        // the animation.
        while (enemyAnimation.isPlaying) {
            yield return null;
        }
    }
}
