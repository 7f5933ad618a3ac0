/*
 * Sends the tutorial enemy running to its exit position; updates do nothing, so it runs until
 * another state takes over, and exit stops the agent.
 */
using UnityEngine;

public class TutorialEnemyRunState : State<TutorialEnemy>
{
	public TutorialEnemyRunState()
	{
	}
	
	public void Enter(TutorialEnemy enemy)
	{
		enemy.EnemyAnimation.Play("Run");
		
		NavMeshAgent agent = enemy.Agent;
		agent.destination = enemy.ExitPosition;
	}
	
	public void Execute(TutorialEnemy enemy)
	{
		
	}
	
	public void Exit(TutorialEnemy enemy)
	{
		enemy.Agent.Stop(true);
		enemy.EnemyAnimation.Stop();
	}
}
