/*
 * Falling phase of a player jump. The ranger keeps air control until grounded, then hands over to
 * the landing state rather than going straight to idle.
 */
using UnityEngine;

public class RangerJumpDownState : State<OwnRanger>
{
    private RangerJumpDownState() { }
    public static readonly RangerJumpDownState Instance = new RangerJumpDownState();

    public void Enter(OwnRanger ranger)
    {
        ranger.PlayJumpDown();
    }

    public void Execute(OwnRanger ranger)
    {
        if (ranger.IsGrounded)
        {
            ranger.GetFSM().ChangeState(RangerGroundedState.Instance);
        }
        else
        {
            ranger.MoveLookAt();
        }
    }

    public void Exit(OwnRanger ranger)
    {
        ranger.RangerAnimation.Stop();
    }
}
