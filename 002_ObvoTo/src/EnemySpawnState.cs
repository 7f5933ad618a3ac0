/*
 * Spawn rise shared through one static instance, which holds no per-enemy fields: the enemy starts
 * 3 units below its spawn point with agent and collider off, climbs at its stat speed, then
 * wanders.
 */
using UnityEngine;

public class EnemySpawnState : State<Enemy>
{
	public static readonly EnemySpawnState Instance = new EnemySpawnState();
	
	private EnemySpawnState()
	{
	}
	
	public void Enter(Enemy enemy)
	{
		enemy.EnemyAnimation.Play("Spawn");
		
		enemy.Agent.enabled = false;
		enemy.collider.enabled = false;
		
		Vector3 spawnPos = enemy.SpawnPosition;
		spawnPos.y -= 3f;
		enemy.Position = spawnPos;
	}
	
	public void Execute(Enemy enemy)
	{
		Debug.Log(enemy.Position + " " + enemy.SpawnPosition.y + " " + enemy.Stat.speed);
		if (enemy.Position.y < enemy.SpawnPosition.y)
		{
			// Move up
			Vector3 pos = enemy.Position;
			// With speed 2 the 3-unit climb takes 1.5 seconds; the last step can pass spawn height
			// slightly.
			pos.y += enemy.Stat.speed * Time.deltaTime;
			enemy.Position = pos;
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
		enemy.Agent.Warp(enemy.Position);
		enemy.EnemyAnimation.Stop();
	}
}
