/*
 * Kills the hider on its first update; the once flag, never reset here, keeps DoDie from running
 * again.
 */
using UnityEngine;

public class HiderExitState : State<Enemy>
{
	public bool once;
	
	private EnemyHider hider;
	
	public HiderExitState(EnemyHider e)
	{
		once = false;
		hider = e;
	}
	
	public virtual void Enter(Enemy enemy)
	{
	}
	
	public virtual void Execute(Enemy enemy)
	{
		if (!once)
		{
			once = true;
			enemy.DoDie();
		}
	}
	
	public virtual void Exit(Enemy enemy)
	{
	}
}
