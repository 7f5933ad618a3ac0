/*
 * Plays the landing clip chosen by PlayGrounded and lets the ranger keep moving and turning for
 * that clip's length, then returns to idle.
 */
using UnityEngine;


public class RangerGroundedState : State<OwnRanger>
{
    private RangerGroundedState() { }
    public static readonly RangerGroundedState Instance = new RangerGroundedState();

    /// <summary>
    /// These timers are shared across rangers because this state is a single instance.
    /// </summary>
    float endTime, time;

    public void Enter(OwnRanger ranger)
    {
        var grounded = ranger.PlayGrounded();
        endTime = ranger.RangerAnimation[grounded].length;
        time = 0f;
    }

    public void Execute(OwnRanger ranger)
    {
        time += Time.deltaTime;
        if (time < endTime)
        {
            ranger.MoveLookAt();
        }
        else
        {
            ranger.GetFSM().ChangeState( ranger.IdleState);
        }
    }
    public void Exit(OwnRanger ranger)
    {
        ranger.RangerAnimation.Stop();
    }
	
}
