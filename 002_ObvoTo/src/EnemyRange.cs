using UnityEngine;
using System.Collections;

public abstract class EnemyRange : Enemy {
    private State<Enemy> rangeState;
    protected float rangeSqDistance, rangeCooldown, rangeDelay;
    protected bool rangeAutoTarget = true;

    /// <summary>
    /// The state is created lazily on first use and then reused.
    /// </summary>
    internal State<Enemy> RangeState {
        get {
            if (rangeState == null)
                rangeState = new EnemyRangeState(this);

            return rangeState;
        }
    }

    public float RangeSqDistance {
        get { return rangeSqDistance; }
        internal set { rangeSqDistance = value; } // used for adjustment using debug manager
    }

    public float RangeCooldown {
        get { return rangeCooldown; }
        internal set { rangeCooldown = value; } // used for adjustment using debug manager
    }

    public float RangeDelay {
        get { return rangeDelay; }
        internal set { rangeDelay = value; } // used for adjustment using debug manager
    }

    public bool IsDelayRange { get; protected set; }

    private IEnumerator DoRangeAttack() {
        // IsDelayRange stays true through the turn, the attack and the delay that follows.
        IsDelayRange = true;

        if (rangeAutoTarget) {
            Vector3 targetDir = Target.Position - entityTransform.position;
            targetDir.y = 0;
            targetDir.Normalize();
            const float TURN_DURATION = 0.2f;
            float elapsedTime = 0;
            while (elapsedTime < TURN_DURATION) {
                yield return null;
                elapsedTime += Time.deltaTime;
                // r reaches 1 at 0.2 s. It lerps from the already-turned Forward, so it closes
                // faster than linear: at 0.1 s it covers half of the remaining angle.
                float r = elapsedTime * 5;
                Forward = Vector3.Lerp(Forward, targetDir, r);
            }
        }

        if (Target != null) {
            // This is started by name so StopRange can stop it with StopCoroutine(string).
            yield return StartCoroutine("RangeAttack");

            // The cooldown runs alongside the delay below instead of after it.
            StartCoroutine(CStartRangeCooldown());

            yield return new WaitForSeconds(rangeDelay);
        }

        IsDelayRange = false;
    }
    
    protected abstract IEnumerator RangeAttack();

    protected virtual IEnumerator CStartRangeCooldown() {
        PlayIdle();

        // we stop the enemy from using it's range attack
        // by setting the sqDistance to 0
        float sqDist = rangeSqDistance;
        rangeSqDistance = 0f;

        // after a while, we reactivate the range attack
        yield return new WaitForSeconds(rangeDelay + rangeCooldown);

        rangeSqDistance = sqDist;
    }

    /// <summary>
    /// This method should only be called from EnemyRangeState.
    /// </summary>
    public void StartRange() {
        // This is started by name so StopRange can stop it.
        StartCoroutine("DoRangeAttack");
    }

    public virtual void StopRange() {
        // The cooldown coroutine is not stopped, so rangeSqDistance is still restored when it
        // finishes.
        StopCoroutine("RangeAttack");
        StopCoroutine("DoRangeAttack");

        IsDelayRange = false;
    }
}
