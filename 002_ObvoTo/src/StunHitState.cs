/*
 * Short hit reaction: plays Hit and, once more than 0.3 seconds have passed, returns the enemy to
 * chase, stopping the animation on exit.
 */
using UnityEngine;

public class StunHitState : State<Enemy>
{
	private const float HIT_TIME = 0.3f;
	
	private float elapsedTime;
	
    public StunHitState()
    {
    }

    public void Enter(Enemy enemy)
    {
    	enemy.EnemyAnimation.Play("Hit");
		elapsedTime = 0f;
    }

    public void Execute(Enemy enemy)
    {
    	elapsedTime += Time.deltaTime;
		if (elapsedTime > HIT_TIME)
    	{
			enemy.GetFSM().ChangeState(enemy.ChaseState);
		}
    }

    public void Exit(Enemy enemy)
    {
		enemy.EnemyAnimation.Stop();
    }
}
