/*
 * Moves an enemy toward its target on the navigation mesh. It hands off to the combo state inside
 * melee range, or to the range state inside range distance for ranged enemies. With no live target
 * it walks back to its spawn point and then wanders.
 */
using UnityEngine;

internal class EnemyChaseState : State<Enemy> 
{	
	protected EnemyChaseState(){}
	public static readonly EnemyChaseState Instance = new EnemyChaseState();
	
	public virtual void Enter( Enemy enemy ) 
	{	
		enemy.PlayRun();
		enemy.EnlargeSight = true;
		enemy.Speed = enemy.Stat.speed;
		enemy.Agent.Resume();
	}
	
	public virtual void Execute( Enemy enemy) 
	{		
		enemy.UpdateTargetOnSpawn();
		GameEntity target = enemy.Target;
		if( target == null || target.Health == 0 ) 
		{
			NavMeshAgent agent = enemy.Agent;
			// The destination is set only when it differs from the spawn point, so the enemy is
			// not re-routed every frame. Once it matches, the enemy wanders when the path is ready
			// and less than 1 unit remains.
			if( agent.destination != enemy.SpawnPosition )
			{
				enemy.EnlargeSight = false;
				agent.destination = enemy.SpawnPosition;
			}
			else if(!agent.pathPending 
				&& agent.remainingDistance < 1.0f ) 
			{
				Goto( enemy, enemy.WanderState );
			}
		}
		else
		{
			float squareDist = enemy.TargetSqDistance;
			if( squareDist < enemy.MeleeSqDistance )
			{
				Goto( enemy, enemy.ComboState );
				return;
			}
			else if(enemy.IsRange) 
			{
				EnemyRange e = (EnemyRange)enemy;
				if(squareDist < e.RangeSqDistance) 
				{
					Goto(enemy, e.RangeState );
					return;
				}
			}
			
			enemy.Agent.destination = target.Position;
		}		
	}
	
	protected virtual void Goto( Enemy enemy, State<Enemy> nextState )
	{
		enemy.GetFSM().ChangeState( nextState );		
	}
	
	public virtual void Exit( Enemy enemy ) 
	{
		enemy.Speed = 0;
		enemy.Agent.Stop(true);
		enemy.EnlargeSight = false;
        enemy.EnemyAnimation.Stop();
	}
}
