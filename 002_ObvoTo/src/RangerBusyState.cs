/*
 * Holds the ranger still. Entering stops its controller and raises the Busy flag, and leaving
 * clears the flag and resumes the controller. Execute does nothing, so this state never leaves on
 * its own.
 */
using UnityEngine;

/// <summary>
/// Busy => back to run or idle
/// </summary>
public class RangerBusyState : State<OwnRanger>
{
    private RangerBusyState() { }
    public static readonly RangerBusyState Instance = new RangerBusyState();

    public void Enter(OwnRanger ranger)
    {
        var rangerController = ranger.Controller;
        if (rangerController != null)
        {
            rangerController.Stop();
        }
        ranger.Busy = true;
    }

    public void Execute(OwnRanger ranger)
    {
    }

    public void Exit(OwnRanger ranger)
    {
        ranger.Busy = false;
        ranger.Controller.Resume();
    }
}
