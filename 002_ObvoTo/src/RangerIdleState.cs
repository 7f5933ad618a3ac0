/*
 * Each frame checks input in priority order: attack, jump, dash, defend, then movement. It leaves
 * for the first that applies. Enter plays the idle clip and Exit stops the animation.
 */
using UnityEngine;

/// <summary>
/// Idle State for Ranger
/// </summary>
public class RangerIdleState : State<OwnRanger>
{
    private RangerIdleState() { }
    public static readonly RangerIdleState Instance = new RangerIdleState();

    public void Enter(OwnRanger ranger)
    {
        ranger.PlayIdle();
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
        else if (controller.Defend)
        {
            // Avoids re-entering defend when it is already the current state.
            if (ranger.GetFSM().CurrentState != ranger.DefendState)
            {
                ranger.GetFSM().ChangeState( ranger.DefendState);
            }
        }
        else if (ranger.MoveLookAt())
        {
            ranger.GetFSM().ChangeState( RangerRunState.Instance);
        }
    }

    public void Exit(OwnRanger ranger)
    {
        ranger.RangerAnimation.Stop();
    }
}
