/*
 * Pushes the ranger in a straight line for 0.4 seconds at 1.5 times its stat speed, then returns
 * to idle or falling. The direction comes from the movement input, or from the facing when there
 * is no input.
 */
using UnityEngine;

public class RangerDashState : State<OwnRanger>
{
    public const float SPEEDMOD = 1.5f;

    public float elapsedTime;
    public float v0x, v0z;

    public void Enter(OwnRanger ranger)
    {
        ranger.EnterDash();
        float v0y = 0;
        Vector3 dir = ranger.Controller.Movement;
        if (dir == Vector3.zero)
        {
            dir = ranger.Forward;
        }
        else
        {
            dir.Normalize();
        }
        // With speed 6 this is 9 units a second, or about 3.6 units over the dash; vertical speed
        // starts at zero.
        Vector3 v0 = dir * (ranger.Stat.speed * SPEEDMOD);
        v0.y = v0y;
        v0x = v0.x;
        v0z = v0.z;

        ranger.Velocity = v0;
        elapsedTime = 0f;

        SoundManager.PlaySFX("Dash", 1f);

        Singleton<ParticleManager>.Instance.PlayDashFX(-dir);
    }

    public void Execute(OwnRanger ranger)
    {
        elapsedTime += Time.deltaTime;
        if (elapsedTime >= 0.4f)
        {
            if (ranger.IsGrounded)
                ranger.GetFSM().ChangeState( ranger.IdleState);
            else
                ranger.GetFSM().ChangeState(RangerJumpDownState.Instance);
        }
    }

    public void Exit(OwnRanger ranger)
    {
        // Clears all velocity so the dash speed does not carry into the next state.
        ranger.Velocity = Vector3.zero;
        ranger.ExitDash();
    }
}
