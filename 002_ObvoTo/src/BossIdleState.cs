/*
 * Keeps the boss idle with its nav agent disabled until a living target comes within the boss's
 * range distance, then hands over to the boss's range state; exit re-enables the agent.
 */
using UnityEngine;

class BossIdleState : State<Enemy>
{
	private EnemyBoss boss;
	
	public BossIdleState(EnemyBoss e)
	{
		boss = e;
	}

	// Methods
	public void Enter(Enemy enemy)
	{
		NavMeshAgent agent = enemy.Agent;

		// Stop is only called while the agent is still enabled.
		if (agent.enabled)
		{
			agent.Stop(true);
		}
		agent.enabled = false;

		enemy.PlayIdle();
	}

	public void Execute(Enemy enemy)
	{
		enemy.UpdateTargetOnSpawn();
		
		GameEntity target = enemy.Target;
		if (target != null && target.Health > 0)
		{
			// Switch state when target close to boss
			float sqDist = enemy.TargetSqDistance;
			if (sqDist < boss.RangeSqDistance)
			{
				boss.GetFSM().ChangeState(boss.RangeState);
				return;
			}
		}
	}

	public void Exit(Enemy enemy)
	{
		enemy.EnemyAnimation.Stop();
		enemy.Agent.enabled = true;
	}
}
