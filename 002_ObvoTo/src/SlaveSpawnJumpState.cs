/*
 * Shared single-instance spawn that places the enemy at its spawn point with the agent off and
 * slides it along negative z at stat speed while the Spawn animation still plays, then switches to
 * wander and warps the agent to the landing point.
 */
using UnityEngine;

public class SlaveSpawnJumpState : State<Enemy>
{
	private SlaveSpawnJumpState()
	{
	}

	public static readonly SlaveSpawnJumpState Instance = new SlaveSpawnJumpState();
	
	public void Enter(Enemy enemy)
	{
		enemy.EnemyAnimation.Play("Spawn");
		enemy.Agent.enabled = false;

		Vector3 spawnPos = enemy.SpawnPosition;
		enemy.Position = spawnPos;
	}
	
	public void Execute(Enemy enemy)
	{
		AnimationState spawn = enemy.EnemyAnimation["Spawn"];
		if (enemy.EnemyAnimation.IsPlaying("Spawn") && spawn.time < spawn.length)
		{
			Vector3 pos = enemy.Position;
			pos.z -= enemy.Stat.speed * Time.deltaTime;
			enemy.Position = pos;
		}
		else
		{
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
