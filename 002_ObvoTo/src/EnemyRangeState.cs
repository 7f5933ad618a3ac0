/*
 * Keeps a ranged enemy shooting. During the range delay it only refreshes the target. Otherwise it
 * starts the shot while the target is within RangeSqDistance, and returns to chasing when the
 * target is out of range or gone.
 */
using UnityEngine;

public class EnemyRangeState : State<Enemy>
{
	protected EnemyRange range;
	protected Animation enemyAnimation;
	
	public EnemyRangeState( EnemyRange enemy )
	{
		this.range = enemy;
	}
	

	public virtual void Enter( Enemy enemy )
	{
		// The Animation component is fetched here so that Exit can stop it.
		enemyAnimation = enemy.GetComponent<Animation>();
	}
	
	public void Execute( Enemy enemy )
	{
		if( range.IsDelayRange ) 
		{
			enemy.UpdateTargetOnSpawn();
		}
		else if ( enemy.Target ) 
		{
			float squareTargetDist = enemy.TargetSqDistance;
			if( squareTargetDist <= range.RangeSqDistance )
			{
				range.StartRange();
			} 
			else 
			{
				enemy.GetFSM().ChangeState( enemy.ChaseState );
			}		
		}
		else
		{
			enemy.GetFSM().ChangeState( enemy.ChaseState );
		}
	}
	
	public void Exit( Enemy enemy )
	{
		range.StopRange();
		enemyAnimation.Stop();
	}
}
