/*
 * A brief hit reaction: plays the hit clip and a random pain face for twice the Hit clip length.
 * It then goes to idle on the ground or to falling in the air.
 */
using UnityEngine;

public class RangerHitState : State<OwnRanger>
{
    private float endTime;
    private float elapsedTime;
    private Vector3 velocity;

    public void Enter(OwnRanger ranger)
    {
        // The saved velocity loses any upward part and is restored in Exit. When defending, one
        // unit of backward push is added for the duration of the hit only.
        velocity = ranger.Velocity;
        if (velocity.y > 0f)
        {
            velocity.y = 0f;
        }
        var kickback = velocity;
        if (ranger.IsDefend)
        {
            kickback += -ranger.Forward;
        }
        ranger.Velocity = kickback;

        var anim = ranger.RangerAnimation;
        ranger.PlayHit();

        elapsedTime = 0;
        endTime = anim["Hit"].length * 2;

        // Random.Range with ints excludes 2, so each pain face has even odds.
        ranger.ChangeExpression(Random.Range(0, 2) == 0 ? OwnRanger.Expression.Pain1 : OwnRanger.Expression.Pain2, false);
    }

    public void Execute(OwnRanger ranger)
    {
        elapsedTime += Time.deltaTime;
        if (elapsedTime > endTime)
        {
            if (ranger.IsGrounded)
                ranger.GetFSM().ChangeState( ranger.IdleState);
            else
                ranger.GetFSM().ChangeState(RangerJumpDownState.Instance);
        }  
    }

    public void Exit(OwnRanger ranger)
    {
        ranger.Velocity = velocity;
        ranger.RevertExpression();
        ranger.RangerAnimation.Stop();
    }
}
