/*
 * Stops and disables an enemy's navigation agent and plays idle. Nothing happens per frame; exit
 * stops the animation and re-enables the agent.
 */
using UnityEngine;

/// <summary>
/// Stop immediately
/// </summary>
public class EnemyIdleState : State<Enemy>
{
	private EnemyIdleState(){}
	public static readonly EnemyIdleState Instance = new EnemyIdleState();
	
	public void Enter( Enemy enemy )
	{
		NavMeshAgent agent = enemy.Agent;
		if( agent.enabled ) {
			agent.Stop(true);
		}
		agent.enabled = false;
		enemy.PlayIdle();
	}
	
	public void Execute( Enemy enemy )
	{
		//do nothing
	}
	
	public void Exit( Enemy enemy )
	{
		enemy.EnemyAnimation.Stop();
		enemy.Agent.enabled = true;
	}
}
