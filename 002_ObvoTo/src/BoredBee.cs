/*
 * Makes a flying slave enemy with one sting combo and a looping sound. The sound is registered
 * with SoundManager in Awake and unregistered in both Die and OnDestroy. After each spawn,
 * OnPostSpawn clamps the bee into the square from -20 to 20 on x and z. It then picks a random
 * nearby SpawnPosition, clamps it to the same square, and starts the loop sound.
 */
using UnityEngine;
using System.Collections;

public class BoredBee : Enemy {
    private const int EXP = 15;
    private const float HP_MOD = 1f;
    private const float ATK_MOD = 1f;
    private const float DEF_MOD = 0.5f;
    private const float SPD_MOD = 1.5f;

    private Combo[] chainCombos;

    protected override void Awake() {
        status = Enemy.GetStatus(HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD);
        Experience = EXP;
        Type = EnemyType.BoredBee;
        KnockDashType = Enemy.KnockDash.Strong;
        sqSightRadius = 200f;
        meleeSqDistance = 5f;
        attackDelay = 1f;
        spawnState = SlaveSpawnJumpState.Instance;
        groundSpawn = false;
        base.Awake();

        // Each Find in this chain must match a child name; if one returns null, the next call
        // throws and Awake fails.
        chainCombos = new Combo[] {
            new Combo("Attack", status.attack, AttackType.Normal,
                entityTransform.Find("ArmaDeLebah").Find("Base").Find("Body").Find("Sting").Find("EAttackTrigger").collider,
                0.8f, 1.25f)
        };

        AddDropItem(CrystalColor.Red, 5, 50);
        AddDropItem(CrystalColor.Orange, 2, 20);
        AddDropItem(CrystalColor.Yellow, 1, 20);
        AddDropItem(ItemType.Coin, 1, 1);
        SetDropBall(2, 0, 0);

        // Unregistering happens in both Die and OnDestroy, so a bee destroyed without dying is
        // also removed from the loop list.
        SoundManager.RegisterSFXLoop(this.audio);
    }

    internal override Combo[] GetCombos() {
        return chainCombos;
    }

    protected override void OnPostSpawn() {
        Vector3 pos = Position;
        if (pos.x > 20)
            pos.x = 20f;
        else if (pos.x < -20)
            pos.x = -20f;

        if (pos.z > 20)
            pos.z = 20f;
        else if (pos.z < -20)
            pos.z = -20f;

        Position = pos;

        // Moves the target 2 along z, then by ±3 or ±4 on each axis. For example, spawn (18,0,17)
        // gives z 19, x shifts -3 to 15, and z shifts +4 to 23, which clamping then cuts to 20.
        Vector3 targetPos = SpawnPosition;
        targetPos.z += 2f;
        // The integer Range excludes its maximum, so rand is -1, 0 or 1: -1 and 1 give a shift of
        // 3, and 0 gives a shift of 4.
        int rand = Random.Range(-1, 2);
        if (rand == 0) {
            // Range(-1, 1) returns -1 or 0, so the shift of 4 goes either way with equal chance.
            if (Random.Range(-1, 1) < 0) {
                targetPos.x += -4;
            }
            else {
                targetPos.x += 4;
            }
        }
        else {
            if (rand < 0) {
                targetPos.x += -3;
            }
            else {
                targetPos.x += 3;
            }
        }

        rand = Random.Range(-1, 2);
        if (rand == 0) {
            if (Random.Range(-1, 1) < 0) {
                targetPos.z += -4;
            }
            else {
                targetPos.z += 4;
            }
        }
        else {
            if (rand < 0) {
                targetPos.z += -3;
            }
            else {
                targetPos.z += 3;
            }
        }

        if (targetPos.x > 20)
            targetPos.x = 20f;
        else if (targetPos.x < -20)
            targetPos.x = -20f;

        if (targetPos.z > 20)
            targetPos.z = 20f;
        else if (targetPos.z < -20)
            targetPos.z = -20f;

        SpawnPosition = targetPos;

        audio.Play();
    }

    protected override IEnumerator Die() {
        SoundManager.UnregisterSFXLoop(this.audio);
        yield return StartCoroutine(base.Die());
    }

    private void OnDestroy() {
        SoundManager.UnregisterSFXLoop(this.audio);
    }
}
