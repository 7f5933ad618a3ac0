/*
 * Agent-driven rise: jumps on entry with no ground check and moves with both MoveLookAt and
 * RigidMovePosition. It switches to the agent falling state once vertical velocity turns negative.
 */
using UnityEngine;

public class RangerJumpUpStateAI : State<OwnRanger>
{
    private RangerJumpUpStateAI() { }
    public static readonly RangerJumpUpStateAI Instance = new RangerJumpUpStateAI();

    public void Enter(OwnRanger ranger)
    {
        ranger.Jump();
        SoundManager.PlaySFX("RJump", 1f);
    }

    public void Execute(OwnRanger ranger)
    {
        ranger.MoveLookAt();
        ranger.RigidMovePosition();
        if (ranger.Velocity.y < 0f)
        {
            ranger.GetFSM().ChangeState( RangerJumpDownStateAI.Instance);
        }
    }

    public void Exit(OwnRanger ranger)
    {
        ranger.RangerAnimation.Stop();
    }
}
