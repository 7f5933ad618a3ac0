/*
 * Idle-and-roam cycle around the spawn point that yields to chase as soon as a living target is
 * found at nonzero distance. UpdateWander counts down a pause, then StartWander picks a
 * destination; once the agent arrives, StartIdle stops it and sets a new random pause, and
 * subclasses override these two hooks to add steps.
 */
using UnityEngine;

public class EnemyWanderState : State<Enemy>
{
	private const float MAX_WANDER_DELAY = 1f;
	private const float MIN_WANDER_DELAY = 4f;
	private const int MAX_WANDER_DISTANCE = 3;
	private const int MIN_WANDER_DISTANCE = -3;

	protected bool startWander = false;
	protected float wanderTime = 0f;
	
	public EnemyWanderState()
	{
	}
	
	public virtual void Enter(Enemy enemy)
	{
		enemy.Agent.speed = enemy.Stat.speed;
		startWander = false;
		wanderTime = 0f;
	}
	
	public virtual void Execute(Enemy enemy)
	{
		enemy.UpdateTargetOnSpawn();

		GameEntity target = enemy.Target;
		if (target != null && target.Health > 0)
		{
			if (enemy.TargetSqDistance > 0f)
			{
				enemy.GetFSM().ChangeState(enemy.ChaseState);
			}
		}
		else
		{
			UpdateWander(enemy);
		}
	}
	
	protected void UpdateWander(Enemy enemy)
	{
		if (wanderTime > 0f)
		{
			wanderTime -= Time.deltaTime;
		}
		else
		{
			if (startWander)
			{
				NavMeshAgent agent = enemy.Agent;
				// pathPending is checked first because remainingDistance is not meaningful while a
				// path is still being computed.
				if (!agent.pathPending && agent.remainingDistance < 0.5f)
				{
					StartIdle(enemy);
				}
			}
			else
			{
				StartWander(enemy);
			}
		}
	}
	
	protected virtual void StartIdle(Enemy enemy)
	{
		enemy.PlayIdle();
		enemy.StopAgent(true);
		startWander = false;
		wanderTime = Random.Range(MIN_WANDER_DELAY, MAX_WANDER_DELAY);
	}
	
	protected virtual void StartWander(Enemy enemy)
	{
		Vector3 dest = enemy.SpawnPosition;
		// Integer Random.Range excludes its upper bound, so each offset is a whole number from -3
		// to 2.
		dest.x += Random.Range(MIN_WANDER_DISTANCE, MAX_WANDER_DISTANCE);
		dest.z += Random.Range(MIN_WANDER_DISTANCE, MAX_WANDER_DISTANCE);
		
		enemy.EnemyAnimation.CrossFade("Run", 0.2f);
		enemy.Agent.destination = dest;
		startWander = true;
	}
	
	public virtual void Exit(Enemy enemy)
	{
		enemy.Speed = 0f;
		enemy.StopAgent(true);
		enemy.EnemyAnimation.Stop();
	}
}
