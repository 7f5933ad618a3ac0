/*
 * Rise-from-ground spawn for looters, created lazily on first Instance access and shared by all:
 * starts 3 units under the spawn point with agent and collider off, climbs at stat speed, then
 * goes to loot.
 */
using UnityEngine;

public class LooterSpawnState : State<Enemy>
{
	private static LooterSpawnState instance = null;
	
	public static LooterSpawnState Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new LooterSpawnState();
			}
			
			return instance;
		}
	}
	
	private LooterSpawnState()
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
		if (enemy.Position.y < enemy.SpawnPosition.y)
		{
			// Move up
			Vector3 pos = enemy.Position;
			pos.y += enemy.Stat.speed * Time.deltaTime;
			enemy.Position = pos;
		}
		else
		{
			// The cast requires the enemy to be an EnemyLooter; any other type throws
			// InvalidCastException.
			enemy.GetFSM().ChangeState(((EnemyLooter) enemy).LootState);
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
