/*
 * Two state-machine states handle a player ranger's melee attacks: a dash that closes the gap to
 * the current target, and a combo state that plays the ranger's chain of combos. The combo state
 * switches to the dash state when its target is outside melee range. The dash switches back to the
 * combo state once the ranger is within melee range or has hit the target, and drops to idle after
 * 0.4 seconds if neither happens. Both states keep their progress in fields between Execute calls,
 * so Enter has to run at the start of every visit to reset them.
 */
using UnityEngine;

public class RangerComboDashState : State<OwnRanger> {
    /// <summary>
    /// Speed modifier
    /// </summary>
    public const float SPEEDMOD = 1.5f;

    /// <summary>
    /// Target
    /// </summary>
    private GameEntity target;

    /// <summary>
    /// Elapsed time
    /// </summary>
    public float elapsedTime;

    /// <summary>
    /// v0 x component
    /// </summary>
    public float v0x;

    /// <summary>
    /// v0 z component
    /// </summary>
    public float v0z;

    /// <summary>
    /// Turns the ranger toward the target, then sets a horizontal velocity along its forward vector
    /// at 1.5 times its speed stat; for example, speed 6 gives 9 units per second.
    /// ranger.Target.entity must be non-null because its Position is read straight away.
    /// </summary>
    public void Enter(OwnRanger ranger) {
        ranger.RangerAnimation.Play("Dash");
        TargetInfo ti = ranger.Target;
        target = ti.entity;

        ranger.LookAt(target.Position - ranger.Position);

        float v0y = 0;

        // The dash follows the transform's forward vector after LookAt, not the raw offset to the
        // target.
        Vector3 lookDir = (ranger as MonoBehaviour).GetComponent<Transform>().forward;

        Vector3 v0 = lookDir * (ranger.Stat.speed * SPEEDMOD);
        // The vertical part is zeroed so the dash stays flat even if the forward vector is tilted.
        v0.y = v0y;

        v0x = v0.x;
        v0z = v0.z;

        ranger.Velocity = v0;

        elapsedTime = 0;
        SoundManager.PlaySFX("Dash", 1f);
        // The dash effect is emitted opposite the look direction, so it appears behind the ranger.
        Singleton<ParticleManager>.Instance.PlayDashFX(-lookDir);
    }

    public void Execute(OwnRanger ranger) {
        elapsedTime += Time.deltaTime;

        // For the first 0.4 seconds the squared distance is checked against the squared melee
        // distance every frame, so no square root is needed.
        if (elapsedTime < 0.4f) {
            float sqDist = GameUtil.GetSqDistance(target.Position, ranger.Position);

            // close to target or hit target
            if (sqDist <= ranger.MeleeSqDistance || ranger.TargetHit) {
                ranger.GetFSM().ChangeState(ranger.ComboState);
            }
        }
        else {
            ranger.GetFSM().ChangeState(RangerIdleState.Instance);
        }
    }

    public void Exit(OwnRanger ranger) {
        // Velocity is cleared so the dash speed does not carry into the next state.
        ranger.Velocity = Vector3.zero;
        ranger.RangerAnimation.Stop();
    }
}

public class RangerComboState : State<OwnRanger> {
    #region Property
    /// <summary>
    /// Seconds after a combo ends during which an attack press still continues the chain; after
    /// that the ranger goes idle.
    /// </summary>
    private const float MAX_COMBO_DELAY = 0.2f;
    private Combo[] chainCombos;
    private Combo currCombo;
    /// <summary>
    /// Index into chainCombos of the combo to play next; it is incremented on each play and set
    /// back to 0 by SetChained and Enter.
    /// </summary>
    private int nextComboIdx;
    private float elapsedTime;
    /// <summary>
    /// inCombo means a combo has started but has not yet been seen to finish; chained means a combo
    /// is due to start on the next Execute that finds elapsedTime at 0.
    /// </summary>
    private bool inCombo, chained;
    private OwnRanger ranger;
    private Vector3 lastMovement;
    #endregion

    public RangerComboState(OwnRanger r) {
        ranger = r;
    }

    #region Implement State<Ranger>
    /// <summary>
    /// Stores the movement at entry for the direction check in Execute, zeroes only the horizontal
    /// velocity, and sets chained so the first Execute plays the first combo at once.
    /// </summary>
    public void Enter(OwnRanger r) {
        chainCombos = ranger.GetCombos();
        lastMovement = ranger.Controller.Movement;

        // stop running
        Vector3 vel = ranger.Velocity;
        vel.x = 0; vel.z = 0;
        ranger.Velocity = vel;
        ranger.UpdateTarget();
        nextComboIdx = 0;
        elapsedTime = 0;
        chained = true;     // statemachine is set to combo state after running it is sure that ranger.Controller.Attack is true
    }

    public void Execute(OwnRanger r) {
        // The check for running away is skipped only for a Pinat or Towa ranger in RangerMode.
        if (ranger.Type != RangerType.Pinat || !ranger.RangerMode) {
            if (ranger.Type != RangerType.Towa || !ranger.RangerMode) {
                Vector3 movement = ranger.Controller.Movement;
                if (movement != Vector3.zero) {
                    // if is no combo or direction changes abruptly => back to run
                    // two running phases are separated with an angle of 30 degrees
                    if (lastMovement == Vector3.zero || Vector3.Dot(lastMovement, movement) < 0.866f) {
                        // For unit movement vectors, a dot product below 0.866 (cos 30°) means a
                        // turn of more than 30 degrees; a combo started from standstill is left as
                        // soon as any movement arrives.
                        ranger.GetFSM().ChangeState(RangerRunState.Instance);
                        return;
                    }
                }
            }
        }

        // elapsedTime is exactly 0 only after Enter or SetChained; the buffering branch sets it to
        // 1 so this branch stays off until the current attack ends.
        if (chained && elapsedTime == 0f) {
            TargetInfo ti = ranger.Target;
            GameEntity target = ti.entity;

            if (target != null && !ranger.TargetHit) {
                Vector3 rel = target.Position - ranger.Position;
                ranger.LookAt(rel);

                float sqDist = ti.sqDistance;
                // target is far away
                if (sqDist > ranger.MeleeSqDistance) {
                    // change to dash state instead of performing combo
                    ranger.GetFSM().ChangeState(ranger.ComboDashState);
                    // The dash state returns here once the ranger is within melee range.
                    return;
                }
            }

            // SetChained puts the index back to 0 once it reaches the chain length, so this read
            // stays within the array.
            ranger.DoCombo(chainCombos[nextComboIdx++]);
            inCombo = true;
            chained = false;
        }
        else if (ranger.Attacking) {
            if (ranger.Controller.Attack) {
                chained = true;
                // A press during an attack is stored: chained is set now, and the inCombo branch
                // calls SetChained once the attack ends.
                elapsedTime = 1f;
            }
        }
        else if (inCombo) {
            // First frame after the attack ended: a press now, or one stored earlier, continues
            // the chain; otherwise the idle animation plays and the waiting branch takes over.
            inCombo = false;

            if (ranger.Controller.Attack) {
                chained = true;
            }

            if (chained) {
                SetChained();
            }
            else {
                ranger.PlayIdle();
            }
        }
        else {
            // The waiting branch lasts 0.2 seconds, about 12 frames at 60 fps.
            elapsedTime += Time.deltaTime;

            if (elapsedTime < MAX_COMBO_DELAY) {
                if (ranger.Controller.Attack) {
                    SetChained();
                }
            }
            else {
                ranger.CurrentCombo = Combo.None;
                ranger.GetFSM().ChangeState(RangerIdleState.Instance);
            }
        }
    }

    /// <summary>
    /// If the last combo connected, the chain continues, wrapping to the start and choosing a new
    /// target after its last entry. If it missed, TargetHit is cleared, the chain restarts and a
    /// new target is chosen.
    /// </summary>
    void SetChained() {
        chained = true;
        elapsedTime = 0;

        if (ranger.ComboHit) {
            if (nextComboIdx == chainCombos.Length) {
                nextComboIdx = 0;
                ranger.UpdateTarget();
            }
        }
        else {
            ranger.TargetHit = false;
            nextComboIdx = 0;
            ranger.UpdateTarget();
        }
    }

    public void Exit(OwnRanger r) {
        if (ranger.TargetHit) {
            ranger.TargetHit = false;
        }

        // Leaving the state always stops the combo, whichever branch caused the change.
        ranger.StopCombo();
    }
    #endregion
}
