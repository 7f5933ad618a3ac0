/*
 * Falling phase of an agent-driven jump. The ranger moves by both MoveLookAt and RigidMovePosition
 * until grounded, then goes straight to idle. Exit clears the movement input, completes the
 * agent's off-mesh link and resumes the agent.
 */
using UnityEngine;

public class RangerJumpDownStateAI : State<OwnRanger>
{
    private RangerJumpDownStateAI() { }
    public static readonly RangerJumpDownStateAI Instance = new RangerJumpDownStateAI();

    public void Enter(OwnRanger ranger)
    {
        ranger.PlayJumpDown();
    }

    public void Execute(OwnRanger ranger)
    {
        if (ranger.IsGrounded)
        {
            ranger.GetFSM().ChangeState( ranger.IdleState);
        }
        else
        {
            ranger.MoveLookAt();
            ranger.RigidMovePosition();
        }
    }

    public void Exit(OwnRanger ranger)
    {
        ranger.Controller.Movement = Vector3.zero;
        ranger.RangerAnimation.Stop();
        ranger.Agent.CompleteOffMeshLink();
        ranger.Agent.Resume();
    }
}
