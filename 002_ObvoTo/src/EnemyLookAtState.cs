/*
 * Stationary state that disables the nav agent and turns the enemy toward its target each frame,
 * switching to the combo state once the target is within melee distance; exit restores the agent.
 */
using UnityEngine;

class EnemyLookAtState : State<Enemy>
{
	// Private fields
	private float lookStep;
	
	// Constructor
	public EnemyLookAtState(float lookSpeed)
	{
		lookStep = lookSpeed; // Set look interpolation step
	}

	// Methods
	public virtual void Enter(Enemy enemy)
	{
		NavMeshAgent agent = enemy.Agent;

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
		if (target != null)
		{
			// Switch state when target close to enemy
			if (enemy.TargetSqDistance < enemy.MeleeSqDistance)
			{
				enemy.GetFSM().ChangeState(enemy.ComboState);
			}
			else
			{
				Vector3 dir = target.Position - enemy.Position;
				// Zeroing y keeps the turn horizontal.
				dir.y = 0f;
				dir.Normalize();
				// lookStep is a per-frame Lerp fraction: with 0.1 the facing moves a tenth of the
				// remaining way each frame.
				enemy.Forward = Vector3.Lerp(enemy.Forward, dir, lookStep);
			}
		}
	}

	public virtual void Exit(Enemy enemy)
	{
		enemy.EnemyAnimation.Stop();
		enemy.Agent.enabled = true;
	}
}
