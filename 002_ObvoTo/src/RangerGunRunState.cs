/*
 * Handles moving while aiming a gun. The constructor caches one ranger's transform and animation,
 * so each instance belongs to that ranger. Enter starts the aim clip, the footstep loop and a
 * coroutine that updates targetDir every frame. Execute moves and turns toward targetDir and fires
 * on attack after a half-second cooldown. It also picks a strafe clip from the movement direction
 * relative to facing, and returns to idle when input stops.
 */
using UnityEngine;
using System.Collections;

public class RangerGunRunState : State<OwnRanger>
{
    /// <summary>
    /// Index of the strafe clip now playing, one of the constants below, or -1 before any clip is
    /// chosen.
    /// </summary>
    private int lastDir;
    const float FIRE_DELAY = .5F;
    const int FORWARD = 0;
    const int RIGHT = 1;
    const int BACKWARD = 2;
    const int LEFT = 3;

    private Transform rangerTransform;
    private Animation rangerAnimation;
    private bool autoTarget;
    private Vector3 targetDir;
    readonly Vector3 bulletLocalPos = new Vector3(0, 1.3f, 1.5f);
    private float elapsedTime;

    public RangerGunRunState(OwnRanger ranger)
    {
        rangerTransform = ranger.GetComponent<Transform>();
        rangerAnimation = ranger.RangerAnimation;
    }

    public void Enter(OwnRanger ranger)
    {
        rangerAnimation.Play("Aim");
        ranger.BulletLocalPos = bulletLocalPos;
        autoTarget = true;

        ranger.StartCoroutine(AutoTarget(ranger));

        // -1 matches no direction, so the first moving frame always starts a clip.
        lastDir = -1;

        // Sync
        elapsedTime = FIRE_DELAY;

        SoundManager.PlaySFXLoop("Footstep", 1f);
    }

    public void Execute(OwnRanger ranger)
    {
        if (ranger.Controller.Jump)
        {
            ranger.GetFSM().ChangeState( RangerJumpUpState.Instance);
        }
        else if (ranger.Controller.Dash)
        {
            ranger.GetFSM().ChangeState(ranger.DashState);
        } 
        else 
        {
            ranger.MoveLookAt(targetDir);

            // Sync
            if (ranger.IsMyRanger && elapsedTime < FIRE_DELAY) 
            {
                elapsedTime += Time.deltaTime;
            }
            else if (ranger.Controller.Attack)
            {
                ranger.Fire();
                elapsedTime = 0f;
            }
            // This check runs after any shot, so a single frame can both fire and switch to idle.
            var v = ranger.Controller.Movement;
            if (v == Vector3.zero)
            {
                    ranger.GetFSM().ChangeState( ranger.IdleState);
            }   
            else
            {
                // Movement is taken in the ranger's local space, so the clips follow its facing.
                // Facing +z and moving (1,0,0.5) gives local x 1 over z 0.5, which picks AimRight.
                // Equal magnitudes go to the forward or backward branch.
                var local = rangerTransform.InverseTransformDirection(v);
                if (Mathf.Abs(local.x) > Mathf.Abs(local.z))
                {
                    if (local.x > 0f)
                    {
                        // The clip plays only on a change of direction, so it is not restarted
                        // every frame.
                        if (lastDir != RIGHT)
                        {
                            rangerAnimation.Play("AimRight");
                            lastDir = RIGHT;
                        }
                    }
                    else
                    {
                        if (lastDir != LEFT)
                        {
                            rangerAnimation.Play("AimLeft");
                            lastDir = LEFT;
                        }
                    }
                }
                else
                {
                    if (local.z > 0f)
                    {
                        if (lastDir != FORWARD)
                        {
                            rangerAnimation.Play("AimForward");
                            lastDir = FORWARD;
                        }
                    }
                    else
                    {
                        if (lastDir != BACKWARD)
                        {
                            rangerAnimation.Play("AimBackward");
                            lastDir = BACKWARD;
                        }
                    }
                }
            }
        }
    }

    IEnumerator AutoTarget(OwnRanger ranger)
    {
        // Unlike the idle version, this coroutine runs its first pass inside StartCoroutine
        // without waiting a frame. It stops after Exit clears autoTarget.
        var rangerTransform = ranger.GetComponent<Transform>();
        while (autoTarget)
        {
            if (ranger.AutoAim)
            {
                ranger.UpdateTarget();
                var te = ranger.Target;
                var target = te.entity;
                if (target == null)
                {
                    // With no target, the aim follows the movement input.
                    targetDir = ranger.Controller.Movement;
                }
                else
                {
                    var dir = target.Position - rangerTransform.position;
                    dir.y = 0;
                    targetDir = dir;
                }
            }
            else
            {
                ranger.UpdateAim();
                targetDir = ranger.AimDirection;

            }
            yield return null;
        }
    }

    public void Exit(OwnRanger ranger)
    {
        SoundManager.StopSFXLoop("Footstep");
        autoTarget = false;
        rangerAnimation.Stop();
    }
}
