/*
 * Nudges a hit enemy 0.05 units away from its hitter and plays the hit reaction. It returns to
 * chasing once more than 0.6 seconds have passed.
 */
using UnityEngine;

public class EnemyHitState : State<Enemy>
{
	private const float HIT_TIME = 0.6f;
	
	private float elapsedTime;
	private Vector3 dir;
	
	public void Enter( Enemy enemy )
	{
		dir = -enemy.GetHitterDirection();	
		if( dir != Vector3.zero ) 
		{
			// Knockback is on only around the single MovePosition call.
			enemy.Knockback = true;
			Vector3 pos = enemy.Position;
			pos += dir * 0.05f;
			enemy.Rigid.MovePosition( pos );
			enemy.Knockback = false;
		}
		enemy.PlayHit();
		elapsedTime = 0;
	}
	
	public void Execute( Enemy enemy )
	{
		elapsedTime += Time.deltaTime;

		if( elapsedTime > HIT_TIME )
		{
			enemy.GetFSM().ChangeState( enemy.ChaseState );
		}
	}
	
	public void Exit( Enemy enemy )
	{
		enemy.EnemyAnimation.Stop();
	}
}
