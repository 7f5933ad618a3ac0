/*
 * A singleton state whose enter, execute and exit methods all do nothing.
 */
using UnityEngine;

public class RangerGlobalState : State<OwnRanger>
{
    private RangerGlobalState() { }
    public static readonly RangerGlobalState Instance = new RangerGlobalState();

    public void Enter(OwnRanger ranger) { }

    public void Execute(OwnRanger ranger) { }

    public void Exit(OwnRanger ranger) { }
}
