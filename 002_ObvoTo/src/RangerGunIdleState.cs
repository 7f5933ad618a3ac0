/*
 * Aiming idle for a ranger holding a gun. Enter sets the aim animation and bullet spawn offset,
 * and starts a coroutine that keeps targetDir pointed at the auto-aim target or the manual aim.
 * Execute turns toward targetDir, fires on attack after a half-second cooldown, and leaves for
 * jump, dash or gun run. Exit stops the coroutine by clearing the autoTarget flag.
 */
using UnityEngine;
using System.Collections;

public class RangerGunIdleState : State<OwnRanger>
{
    const float FIRE_DELAY = .5F;

    private Animation rangerAnimation;
    private bool autoTarget;
    private Vector3 targetDir;
    readonly Vector3 bulletLocalPos = new Vector3(0, 1.56f, 1.5f);
    private float elapsedTime;

    public RangerGunIdleState(OwnRanger ranger)
    {
    }

    public void Enter(OwnRanger ranger)
    {
        rangerAnimation = ranger.RangerAnimation;
        // Coming from gun run, the animation blends straight into AimIdle; otherwise Aim plays
        // first with AimIdle queued behind it.
        if (ranger.GetFSM().PreviousState == ranger.GunRunState)
        {
            rangerAnimation.CrossFade("AimIdle", .2f);
        }
        else
        {
            rangerAnimation.Play("Aim");
            rangerAnimation.CrossFadeQueued("AimIdle", .2f);
        }
        ranger.BulletLocalPos = bulletLocalPos;
        autoTarget = true;
        targetDir = ranger.Forward;

        ranger.StartCoroutine(AutoTarget(ranger));

        // Sync
        elapsedTime = FIRE_DELAY;
    }

    public void Execute(OwnRanger ranger)
    {
        if (ranger.Controller.Jump)
        {
            ranger.GetFSM().ChangeState( RangerJumpUpState.Instance);
        }
        else if (ranger.Controller.Dash)
        {
            ranger.GetFSM().ChangeState( ranger.DashState);
        }        
        else if (ranger.MoveLookAt(targetDir))
        {
            ranger.GetFSM().ChangeState( ranger.GunRunState);
        }
        else if (ranger.IsMyRanger && elapsedTime < FIRE_DELAY)
        {
            elapsedTime += Time.deltaTime;
        }
        else if (ranger.Controller.Attack)
        {
            // Play animation
            if (ranger.AnyAmmo)
            {
                rangerAnimation.Play("FireGun");
            }

            ranger.Fire();
            elapsedTime = 0f;
        }
    }

    IEnumerator AutoTarget(OwnRanger ranger)
    {
        // Delay to fire
        yield return null;

        var rangerTransform = ranger.GetComponent<Transform>();
        // The loop ends at its next resume after Exit clears autoTarget. With AutoAim, the target
        // is refreshed every 0.1 s and targetDir is kept when no target is found; otherwise the
        // manual aim is read every frame.
        while (autoTarget)
        {
            if (ranger.AutoAim)
            {
                ranger.UpdateTarget();
                var te = ranger.Target;
                var target = te.entity;
                if (target != null)
                {
                    var dir = target.Position - rangerTransform.position;
                    dir.y = 0;
                    targetDir = dir;
                }
                yield return new WaitForSeconds(.1f);
            }
            else
            {
                ranger.UpdateAim();
                targetDir = ranger.AimDirection;
                yield return null;
            }
        }
    }

    public void Exit(OwnRanger ranger)
    {
        autoTarget = false;
        rangerAnimation.Stop();
    }
}
