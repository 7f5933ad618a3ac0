/*
 * Rising phase of a jump. The impulse and sound fire only if the ranger is grounded on entry, the
 * ranger keeps air control, and the state gives way to falling once vertical velocity turns
 * negative.
 */
using UnityEngine;

public class RangerJumpUpState : State<OwnRanger>
{
    private RangerJumpUpState() { }
    public static readonly RangerJumpUpState Instance = new RangerJumpUpState();

    public void Enter(OwnRanger ranger)
    {
        if( ranger.IsGrounded)
        {
            ranger.Jump();
            SoundManager.PlaySFX("RJump", 1f);
        }
    }

    public void Execute(OwnRanger ranger)
    {
        ranger.MoveLookAt();
        if (ranger.Velocity.y < 0f)
        {
            ranger.GetFSM().ChangeState(RangerJumpDownState.Instance);
        }
    }

    public void Exit(OwnRanger ranger)
    {
        ranger.RangerAnimation.Stop();
    }
}
