/*
 * Throws the ranger backward for one second while it is Busy and Invincible, with input stopped
 * and the character controller enabled. Exit undoes each of these and returns control. The camera
 * shakes only when this ranger is the game manager's Character.
 */
using UnityEngine;

public class RangerKnockbackState : State<OwnRanger>
{
    private const float SPEED = 9f;

    private Animation rangerAnimation;

    private float elapsedTime;
    private Vector3 v0;

    public void Enter(OwnRanger ranger)
    {
        var gm = GameManager.Instance;
        if (gm.Character == ranger)
        {
            gm.MainCamera.ShakeBit2();
        }
             
        ranger.Busy = true;
        ranger.Invincible = true;

        rangerAnimation = ranger.RangerAnimation;
        // The Die clip is reused for the knockback pose.
        rangerAnimation.Play("Die");
        ranger.Controller.Movement = Vector3.zero;
        ranger.Velocity = Vector3.zero;

        // instant v-impulse
        v0 = -(ranger.Forward * SPEED);
        elapsedTime = 0f;

        ranger.Controller.Stop();
        ranger.CharController.enabled = true;

        ranger.ChangeExpression(Random.Range(0, 2) == 0 ? OwnRanger.Expression.Pain1 : OwnRanger.Expression.Pain2, false);
    }

    public void Execute(OwnRanger ranger)
    {
        elapsedTime += Time.deltaTime;
        if (elapsedTime < 1f)
        {
            ranger.Move(Vector3.zero);
            var v = ranger.Velocity;
            // elapsedTime is used directly as the lerp factor, so speed falls linearly to zero
            // over one second; at 0.5 s it is 4.5.
            v.x = Mathf.Lerp(v0.x, 0, elapsedTime);
            v.z = Mathf.Lerp(v0.z, 0, elapsedTime);
            ranger.Velocity = v;
        }
        else
        {
            ranger.GetFSM().ChangeState( ranger.IdleState);
        }   
    }

    public void Exit(OwnRanger ranger)
    {
        ranger.RevertExpression();
        rangerAnimation.Stop();
        rangerAnimation = null;
        ranger.CharController.enabled = false;
        ranger.Controller.Resume();
        ranger.Invincible = false;
        ranger.Busy = false;
    }
}
