/*
 * Runs the match kinematically toward its target candle, refreshing the destination each frame,
 * and calls OnCandleLit once that candle reports lit.
 */
using UnityEngine;

class LitCandleState : State<Enemy>
{
	private BoredMatch match;
	
	public LitCandleState(BoredMatch e)
	{
		match = e;
	}
	
	public void Enter(Enemy enemy)
	{
		enemy.EnemyAnimation.Play("Run");
		enemy.Speed = enemy.Stat.speed;
		enemy.IsKinematic = true;
	}
	
	public void Execute(Enemy enemy)
	{
		BoredCandle cand = match.TargetCandle;
		
		if (cand.IsLit)
		{
			match.OnCandleLit();
		}
		else
		{
			match.Agent.destination = match.TargetCandle.Position;
		}
	}
	
	public void Exit(Enemy enemy)
	{
		enemy.IsKinematic = false;
		enemy.EnemyAnimation.Stop();
	}
}
