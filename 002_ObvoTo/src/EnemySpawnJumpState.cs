/*
 * Drops a new enemy from 3 units above its spawn point with nav agent and collider off, then hands
 * it to wander.
 */
using UnityEngine;

public class EnemySpawnJumpState : State<Enemy>
{
	public EnemySpawnJumpState()
	{
	}

	public void Enter(Enemy enemy)
	{
		enemy.EnemyAnimation.Play("Spawn");
		
		enemy.Agent.enabled = false;
		enemy.collider.enabled = false;
		
		Vector3 spawnPos = enemy.SpawnPosition;
		spawnPos.y += 3f;
		enemy.Position = spawnPos;
	}
	
	public void Execute(Enemy enemy)
	{
		if (enemy.Position.y > enemy.SpawnPosition.y)
		{
			// Move down
			Vector3 pos = enemy.Position;
			// At 7 units per second the 3-unit drop takes about 0.43 seconds, while z drifts back
			// at stat speed.
			pos.y -= 7 * Time.deltaTime;
			pos.z -= enemy.Stat.speed * Time.deltaTime;
			enemy.Rigid.MovePosition(pos);
		}
		else
		{
			enemy.GetFSM().ChangeState(enemy.WanderState);
		}
	}
	
	public void Exit(Enemy enemy)
	{
		enemy.collider.enabled = true;
		enemy.Agent.enabled = true;
		// Warp syncs the re-enabled agent to where the rigidbody moved the enemy.
		enemy.Agent.Warp(enemy.Position);
		enemy.EnemyAnimation.Stop();
	}
}
