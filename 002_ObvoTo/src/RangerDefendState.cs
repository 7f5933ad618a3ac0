/*
 * Runs a ranger's defend stance as a state: Enter plays either the held Defend clip or the
 * StartDefend wind-up queued before it, and Execute counts the wind-up down before setting the
 * ranger's defend flag. Jump input leaves for the jump state; releasing defend clears both flags
 * and hands over to the stop-defend state, which this state creates and reuses; Exit stops all
 * animation.
 */
using UnityEngine;

public class RangerDefendState : State<OwnRanger>
{
    private float prepTime;
    private State<OwnRanger> stopState;
    private bool isStarted;

    public RangerDefendState()
    {
        stopState = new RangerStopDefendState();
        isStarted = false;
    }

    public void Enter(OwnRanger ranger)
    {
        Debug.Log("Enter Defend");
        ranger.EnterDefend();

        Animation anim = ranger.RangerAnimation;
        
        // Skip the wind-up when already defending or when an earlier wind-up has already run out.
        if (ranger.IsDefend || (isStarted && prepTime <= 0))
        {
            anim.Play("Defend");
            prepTime = 0;
        }
        else
        {
            anim.CrossFade("StartDefend");
            anim.CrossFadeQueued("Defend");
            prepTime = anim["StartDefend"].length;
            isStarted = true;
        }
    }

    public void Execute(OwnRanger ranger)
    {
        if (ranger.Controller.Jump)
        {
            ranger.IsDefend = false;
            ranger.GetFSM().ChangeState(RangerJumpUpState.Instance);
            return;
        }

        if (ranger.Controller.Defend)
        {
            if (!ranger.IsDefend)
            {
                prepTime -= Time.deltaTime;

                if (prepTime <= 0)
                {
                    ranger.IsDefend = true;
                }
            }

            Vector3 movement = ranger.Controller.Movement;
            if (movement != Vector3.zero)
            {
                ranger.Forward = movement;
            }
        }
        else
        {
            Debug.Log("Defend FALSE");
            ranger.IsDefend = false;
            // Clearing isStarted makes the next entry play the wind-up again.
            isStarted = false;
            ranger.GetFSM().ChangeState(stopState);
        }
    }

    public void Exit(OwnRanger ranger)
    {
        ranger.ExitDefend();
        ranger.RangerAnimation.Stop();
        Debug.Log("Exit Defend");
    }

}
