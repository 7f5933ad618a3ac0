/*
 * Makes a stationary summoner that spawns BoredFish slaves into numbered slots, up to MAX_SLAVES
 * at a time. SummonAllowed gates each summon on slaveCount. SummonSlave times the spawn to the
 * Summon animation, puts the new slave in the first free slot and then starts CheckSlave for it.
 * CheckSlave frees that slot and decrements slaveCount once the slave's object is deactivated,
 * which lets summoning resume.
 */
using UnityEngine;
using System.Collections;

public class BoredAnemon : EnemySummoner {
    private const int EXP = 15;
    private const float HP_MOD = 5;
    private const float ATK_MOD = 0;
    private const float DEF_MOD = 3;
    private const float SPD_MOD = 0;

    private ParticleSystem particle;
    private int slaveCount;

    protected override void Awake() {
        status = GetStatus(HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD);
        Experience = EXP;
        Type = EnemyType.BoredAnemon;
        KnockDashType = KnockDash.Immovable;
        sqSightRadius = 0f;
        SummonDelay = 4;
        spawnState = new StaticEnemySpawnState();

        base.Awake();
        AddDropItem(CrystalColor.Red, EXP, 5);
        AddDropItem(CrystalColor.Orange, 5, 50);
        AddDropItem(CrystalColor.Orange, 3, 25);
        AddDropItem(ItemType.Coin, 1, 1);
        SetDropBall(0, 5, 0);
    }

    internal override Combo[] GetCombos() {
        return null;
    }

    protected override bool SummonAllowed {
        // The limit comes only from slaveCount, which falls again only when CheckSlave sees a
        // slave's object deactivated.
        get { return slaveCount < MAX_SLAVES; }
    }

    protected override IEnumerator SummonSlave() {
        enemyAnimation.Play("Summon");
        AnimationState summonAnim = enemyAnimation["Summon"];
        // Waits until the Summon clip has played one second, restarting it if it stopped early, so
        // the fish appears at that point in the animation.
        while (summonAnim.time < 1f) {
            yield return null;

            if (!enemyAnimation.IsPlaying("Summon")) {
                enemyAnimation.Play("Summon");
            }
        }

        int spawnID = FindEmptySpace();

        // Checks the count again after the wait and bounds-checks the slot, because FindEmptySpace
        // returns -1 when all five slots still hold a slave.
        if (slaveCount < MAX_SLAVES && spawnID >= 0 && spawnID < MAX_SLAVES) {
            ++slaveCount;
            enemySlaves[spawnID] = gameManager.SpawnSlaves(
                EnemyType.BoredFish, summonPos, false, false);
            while (enemyAnimation.isPlaying) {
                yield return null;
            }

            // Starts watching the slot only after the summon animation has finished.
            StartCoroutine(CheckSlave(spawnID));
        }

        PlayIdle();
    }

    private IEnumerator CheckSlave(int spawnID) {
        // After one frame, this polls until the slave's object is deactivated, then frees its slot
        // and count. The slave's death itself is reported by its own StartDie.
        yield return null;
        while (enemySlaves[spawnID].gameObject.activeSelf) {
            yield return null;
        }
        enemySlaves[spawnID] = null;
        --slaveCount;
    }
}
