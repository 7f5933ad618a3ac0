/*
 * Plays the stop-defend clip once, counts its length down each frame, and returns the ranger to
 * its idle state when that time is used up.
 */
using UnityEngine;

public class RangerStopDefendState : State<OwnRanger>
{
    private float stopTime;

    public RangerStopDefendState()
    {

    }

    public void Enter(OwnRanger ranger)
    {
        Animation anim = ranger.RangerAnimation;
        anim.Play("StopDefend");
        // Timer starts at the clip's length in seconds.
        stopTime = anim["StopDefend"].length;
    }

    public void Execute(OwnRanger ranger)
    {
        stopTime -= Time.deltaTime;

        if (stopTime <= 0)
        {
            ranger.GetFSM().ChangeState(ranger.IdleState);
        }
    }

    public void Exit(OwnRanger ranger)
    {
        ranger.RangerAnimation.Stop();
    }
}
