/*
 * Plays the death animation while the ranger slides away, then disables the ranger and reports the
 * death to the game manager. The game runs at 0.7 time scale until Exit restores it.
 */
using UnityEngine;

class RangerDieState : State<OwnRanger>
{
    private Vector3 velocity;
    private float elapsedTime;
    private float mod;

    public void Enter(OwnRanger ranger)
    {
        ranger.StopAllCoroutines();

        ranger.RangerAnimation.Play("Die");
        ranger.ChangeExpression(OwnRanger.Expression.Dead, true);

        // The slide goes opposite GetHitterDirection at 6 units a second, or backward when that
        // direction is zero.
        var v = -ranger.GetHitterDirection();
        if (v == Vector3.zero)
        {
            v = -ranger.Forward;
        }
        velocity = v * 6f;
        elapsedTime = 0;
        mod = 1 / ranger.RangerAnimation["Die"].length;

        Time.timeScale = 0.7f;
    }

    public void Execute(OwnRanger ranger)
    {
        var dt = Time.deltaTime;
        elapsedTime += dt;
        var anim = ranger.RangerAnimation ["Die"];
        if (elapsedTime >= anim.length)
        {
            ranger.Controller.Stop();
            ranger.enabled = false;
            GameManager.Instance.NotifyRangerDead(ranger);
        }
        else
        {
            ranger.Move(Vector3.zero);
            // fraction grows from 0 to 1 over the clip, and each frame lerps the remaining speed
            // toward zero by that amount. With a 2 second clip, at the 1 second mark each frame
            // halves the speed.
            var fraction = elapsedTime * mod;
            velocity.x = Mathf.Lerp(velocity.x, 0, fraction);
            velocity.z = Mathf.Lerp(velocity.z, 0, fraction);
            // Vertical speed comes from ranger.Velocity; this code drives only the horizontal
            // slide.
            velocity.y = ranger.Velocity.y;
            ranger.CharController.Move(velocity * dt);
        }
    }

    public void Exit(OwnRanger ranger)
    {
        Time.timeScale = 1f;
        ranger.Controller.Resume();
        ranger.RangerAnimation.Stop();
    }
}
