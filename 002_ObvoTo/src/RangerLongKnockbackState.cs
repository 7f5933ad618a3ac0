/*
 * Marks the ranger Busy with a pain face and shakes the camera when it is the main Character.
 * Execute never changes state, so the ranger stays here until a caller moves it on. Exit restores
 * both the face and the flag.
 */
using UnityEngine;

public class RangerLongKnockbackState : State<OwnRanger>
{
    private RangerLongKnockbackState() { }
    public static readonly RangerLongKnockbackState Instance = new RangerLongKnockbackState();

    public void Enter(OwnRanger ranger)
    {
        var gm = GameManager.Instance;
        if (gm.Character == ranger)
        {
            gm.MainCamera.Shake();
        }
             
        ranger.Busy = true;
        ranger.ChangeExpression(Random.Range(0, 2) == 0 ? OwnRanger.Expression.Pain1 : OwnRanger.Expression.Pain2, false);
    }

    public void Execute(OwnRanger ranger)
    {        
    }

    public void Exit(OwnRanger ranger)
    {
        ranger.RevertExpression();
        ranger.Busy = false;
    }
}
