/*
 * Makes enemies that flee by default and have no combos. They play one of three idle clips at
 * random. UpdateFleeTarget sets Target to the nearest active ranger if it is within sight and in
 * front; otherwise it tries the nearest bot, and otherwise sets null. IsRangerSighted then reports
 * whether that target is still alive.
 */
using UnityEngine;

public class EnemyRunner : Enemy {
    private State<Enemy> fleeState;

    public State<Enemy> FleeState {
        get {
            if (fleeState == null)
                fleeState = new EnemyFleeState(this);

            return fleeState;
        }
    }

	protected override void Awake() {
        // A subclass that sets chaseState before calling base.Awake keeps its own state; otherwise
        // fleeing is used.
        if (chaseState == null)
            chaseState = FleeState; // we use flee state by default

        base.Awake();
	}

    internal override Combo[] GetCombos() {
        return null;
    }

    internal override void PlayIdle() {
        string animStr = "Idle";
        // Range excludes 4, so the clip is Idle, Idle2 or Idle3, each with equal chance.
        int idle = Random.Range(1, 4);
        if (idle > 1) {
            animStr += idle;
        }

        enemyAnimation.Play(animStr);
    }

    // ----------------------------------------------------
    // Steering behavior
    // ----------------------------------------------------

    public bool IsRangerSighted {
        get { return Target != null && Target.Health > 0; }
    }

    private bool IsInFront(Vector3 targetPos) {
        Vector3 toTarget = targetPos - Position;
        toTarget.Normalize();
        Vector3 myForward = Forward;
        // Only x and z of the normalized offset are used, so a target far above or below scores
        // lower. 0.7 allows roughly 45 degrees either side of forward.
        float dp = (myForward.x * toTarget.x) + (myForward.z * toTarget.z);
        return dp >= 0.7f;
    }

    public void UpdateFleeTarget() {
        TargetInfo info;
        Vector3 pos = Position;

        // The ranger is checked first; a bot becomes the target only if the ranger fails a check.
        info = gameManager.GetActiveRangerInfo(pos);
        if (info.entity != null && info.sqDistance <= sqSightRadius && IsInFront(info.entity.Position)) {
            Target = info.entity;
        }
        else {
            info = gameManager.GetActiveBotInfo(pos);
            if (info.entity != null && info.sqDistance <= sqSightRadius && IsInFront(info.entity.Position)) {
                Target = info.entity;
            }
            else {
                Target = null;
            }
        }
    }
}
