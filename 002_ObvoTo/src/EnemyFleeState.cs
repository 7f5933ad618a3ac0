using System;

using UnityEngine;

/// <summary>
/// Flees while the runner sees a ranger, re-aiming every 0.2 seconds, and goes back to wandering
/// when the ranger is lost or the target changes.
/// </summary>
public class EnemyFleeState : State<Enemy>
{
	private const int FLEE_TIME = 7; // In seconds
	private const float DELAY_TIME = 0.2f;
	private float fleeTime;
	private float delayLeft;
	
	private EnemyRunner runner;
	
	public EnemyFleeState(EnemyRunner e)
	{
		runner = e;
	}
	
	public void Enter(Enemy enemy)
	{
		enemy.EnemyAnimation.Play("Run");
		
		// The first goal is three units straight behind the enemy's facing.
		Vector3 fleeTo = enemy.Position + -enemy.Forward * 3f;
		enemy.Agent.destination = fleeTo;
		enemy.Speed = enemy.Stat.speed;
		
		fleeTime = FLEE_TIME;
		delayLeft = DELAY_TIME;
	}
	
	public void Execute(Enemy enemy)
	{
		float deltaTime = Time.deltaTime;
		
		fleeTime -= deltaTime;
		// When the timer runs out, the target is refreshed; an unchanged target extends fleeing by
		// 2 to 7 seconds, and a new one ends it.
		if (fleeTime <= 0f)
		{
			GameEntity oldTarget = enemy.Target;
			enemy.UpdateTarget();

			if (oldTarget == enemy.Target)
			{
				fleeTime = UnityEngine.Random.Range(2f, FLEE_TIME);
			}
			else
			{
				enemy.GetFSM().ChangeState(enemy.WanderState);
			}
		}
		else if (runner.IsRangerSighted)
		{
			delayLeft -= deltaTime;
			if (delayLeft <= 0f)
			{
				delayLeft = DELAY_TIME;

				GameEntity target = enemy.Target;

				// Get direction from target to enemy, normalize it
				Vector3 enemyPos = enemy.Position;
				Vector3 targetPos = target.Position;
				Vector3 dir = enemyPos - targetPos;
				float mag = dir.magnitude;
				dir /= mag;
				
				// Get goal position, same direction, but farther from target
				Vector3 goal = enemyPos + dir * 3f;
				// Keep the goal at the enemy's own height.
				goal.y = enemyPos.y;
				
				// Set to sampled goal position if the goal is not sample-able
				NavMeshAgent agent = enemy.Agent;
				NavMeshPath path = new NavMeshPath();
				if (!agent.CalculatePath(goal, path))
				{
					// Get the normalized perpendicular vector of dir, the construct 2 points
					// from its value.
					// Choose the goal farthest from target
					// Set as goal if one of the constructed goal is sample-able
					dir = target.Right;
					
					// Fallback points lie one unit to each side along the target's right axis.
					Vector3 fleeTo1 = enemyPos + dir;
					Vector3 fleeTo2 = enemyPos - dir;
					
					if ((fleeTo1 - targetPos).sqrMagnitude > (fleeTo2 - targetPos).sqrMagnitude)
					{
						goal = fleeTo1;
					}
					else
					{
						goal = fleeTo2;
						// fleeTo2 now holds the unchosen side, tried when the chosen one has no
						// path.
						fleeTo2 = fleeTo1;
					}
					
					if (!agent.CalculatePath(goal, path))
					{
						goal = fleeTo2;
					}
				}
				
				// Within three units of the target, the enemy runs at 1.5 times its stat speed.
				if (mag < 3f)
				{
					enemy.Speed = enemy.Stat.speed * 1.5f;
				}
					
				agent.destination = goal;
			}
		}
		else
		{
			enemy.GetFSM().ChangeState(enemy.WanderState);
		}
	}
	
	public void Exit(Enemy enemy)
	{
		// Where fleeing stopped becomes the new spawn point, so later wandering centres there.
		enemy.SpawnPosition = enemy.Position;
		enemy.Speed = 0;
		enemy.StopAgent(true);
		enemy.EnemyAnimation.Stop();
	}
}
