/*
 * Raises the enemy from 3 units below its spawn point in step with the Spawn animation, then snaps
 * it to spawn height and switches to wander.
 */
using UnityEngine;

public class StaticEnemySpawnState : State<Enemy>
{
	private float yStart;
	
	public StaticEnemySpawnState()
    {
	}

	public void Enter(Enemy enemy)
	{
		enemy.EnemyAnimation.Play("Spawn");

		enemy.Agent.enabled = false;
		
		Vector3 spawnPos = enemy.SpawnPosition;
		spawnPos.y -= 3f;
		enemy.Position = spawnPos;
		
		yStart = spawnPos.y;
	}
	
	public void Execute(Enemy enemy)
	{
		AnimationState spawn = enemy.EnemyAnimation["Spawn"];
		float spawnTime = spawn.time;
		float spawnLength = spawn.length;
		if (spawnTime < spawnLength)
		{
			Vector3 pos = enemy.Position;
			// Height follows animation progress: halfway through, y is 1.5 units below spawn
			// height.
			pos.y = Mathf.Lerp(yStart, enemy.SpawnPosition.y, spawnTime / spawnLength);
			enemy.Position = pos;
		}
		else
		{
			Vector3 pos = enemy.Position;
			// The snap covers the last frame falling short of full progress.
			pos.y = enemy.SpawnPosition.y;
			enemy.Position = pos;
			enemy.GetFSM().ChangeState(enemy.WanderState);
		}
	}
	
	public void Exit(Enemy enemy)
	{
		enemy.Agent.enabled = true;
		enemy.Agent.Warp(enemy.Position);
		enemy.EnemyAnimation.Stop();
	}
}
