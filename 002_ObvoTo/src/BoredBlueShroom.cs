/*
 * Makes an enemy that hides and flees, then leaves after fifteen seconds through EnemyHider's exit
 * state; it has no attack combos.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class BoredBlueShroom : EnemyHider {
    // Definitions
    private const int EXP = 1000;
    private const float HP_MOD = 15;
    private const float ATK_MOD = 0;
    private const float DEF_MOD = 1.5f;
    private const float SPD_MOD = 2f;

    protected override void Awake() {
        status = GetStatus(HP_MOD, ATK_MOD, DEF_MOD, 2f);
        Experience = EXP;
        // EnemyHider waits this many seconds after spawning before it switches to the exit state.
        timeWait = 15f;
        Type = EnemyType.BoredBlueShroom;
        KnockDashType = KnockDash.Moderate;
        sqSightRadius = 200f;

        base.Awake();

        SetDropBall(10, 5, 3);
    }

    internal override Combo[] GetCombos() {
        return null;
    }
}
