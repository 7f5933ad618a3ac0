/*
 * Plays an enemy's spawn clip at its spawn point with navigation off, switches to chase once the
 * clip's time reaches its length, then re-enables and warps the agent.
 */
using UnityEngine;

public class AnimSpawnState : State<Enemy>
{
	private AnimSpawnState() { }
	public static readonly AnimSpawnState Instance = new AnimSpawnState();
	
	public void Enter( Enemy enemy )
	{
		enemy.EnemyAnimation.Play("Spawn");
		enemy.Agent.enabled = false;
		enemy.Position = enemy.SpawnPosition;
	}
	
	public void Execute( Enemy enemy )
	{
		AnimationState anim = enemy.EnemyAnimation["Spawn"];
		if( anim.time >= anim.length )
		{
			enemy.GetFSM().ChangeState( enemy.ChaseState );
		}
	}
	
	public void Exit( Enemy enemy )
	{
		enemy.Agent.enabled = true;
		enemy.Agent.Warp( enemy.Position );
		enemy.EnemyAnimation.Stop();
	}
	
}
