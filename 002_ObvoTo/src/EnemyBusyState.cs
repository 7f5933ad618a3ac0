using UnityEngine;

/// <summary>
/// Enemy is stopping no move at all
/// </summary>
public class EnemyBusyState : State<Enemy>
{
	private EnemyBusyState(){}
	public static readonly EnemyBusyState Instance = new EnemyBusyState();
	
	public void Enter( Enemy enemy )
	{
		NavMeshAgent agent = enemy.Agent;
		// Stop is called only on an enabled agent. Exit re-enables it.
		if( agent.enabled ) {
			agent.Stop(true);
		}
		agent.enabled = false;
	}
	
	public void Execute( Enemy enemy )
	{
		//do nothing
	}
	
	public void Exit( Enemy enemy )
	{
		enemy.Agent.enabled = true;
	}

}
