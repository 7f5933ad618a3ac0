/*
 * Starts an enemy 3 units below its spawn point with navigation off and raises it 3 units per
 * second to spawn height. It then switches to wandering and re-enables the agent.
 */
using UnityEngine;

public class BoredomKingSpawnState : State<Enemy>
{
	public void Enter( Enemy enemy )
	{
		enemy.EnemyAnimation.Play("Spawn");
		enemy.Agent.enabled = false;
		Vector3 pos = enemy.SpawnPosition;
		pos.y -= 3;
		enemy.Position = pos;
	}
	
	public void Execute( Enemy enemy )
	{
		if( enemy.Position.y < enemy.SpawnPosition.y )
		{
			Vector3 pos = enemy.Position;
			pos.y += 3f * Time.deltaTime;
			enemy.Position = pos;
		}
		else
		{
			enemy.GetFSM().ChangeState( enemy.WanderState );
		}
	}
	
	public void Exit( Enemy enemy )
	{
		enemy.Agent.enabled = true;
		enemy.Agent.Warp( enemy.Position );
	}
	
}
