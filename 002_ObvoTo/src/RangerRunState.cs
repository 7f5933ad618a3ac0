/*
 * Each frame checks attack, jump and dash in that order; otherwise the ranger moves and turns. It
 * drops to idle once MoveLookAt reports no movement.
 */
using UnityEngine;

/// <summary>
/// Running state for Ranger
/// </summary>
public class RangerRunState : State<OwnRanger>
{
    private RangerRunState() { }
    public static readonly RangerRunState Instance = new RangerRunState();

    public void Enter(OwnRanger ranger)
    {
        ranger.PlayRun();

        // The loop plays for as long as the ranger stays in this state; Exit stops it.
        SoundManager.PlaySFXLoop("Footstep", 1.6f);
    }

    public void Execute(OwnRanger ranger)
    {
        RangerController controller = ranger.Controller;
        if (controller.Attack)
        {
            ranger.GetFSM().ChangeState( ranger.ComboState);
        }
        else if (controller.Jump)
        {
            ranger.GetFSM().ChangeState( RangerJumpUpState.Instance);
        } 
        else if (controller.Dash)
        {
            ranger.GetFSM().ChangeState( ranger.DashState);
        }          
        else if (!ranger.MoveLookAt())
        {
            ranger.GetFSM().ChangeState( RangerIdleState.Instance);
        }
    }

    public void Exit(OwnRanger ranger)
    {
        SoundManager.StopSFXLoop("Footstep");

        ranger.RangerAnimation.Stop();
        // Only horizontal speed is cleared; vertical velocity is left as it is.
        var v = ranger.Velocity;
        v.x = 0;
        v.z = 0;
        ranger.Velocity = v;
    }
}
