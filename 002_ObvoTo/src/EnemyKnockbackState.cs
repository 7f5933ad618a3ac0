/*
 * Pushes an enemy away from its hitter for one second with navigation off, then moves it to the
 * stun state or the chase state. Callers set Force and Stun before the state is entered. Enter
 * consumes Force by resetting it to 0, and Exit clears Stun.
 */
using UnityEngine;

public class EnemyKnockbackState : State<Enemy>
{
	//==========================================
	// PROPERTIES
	//==========================================
	public bool Stun { private get; set; }
	public float Force { private get; set; }

	
	//==========================================
	// PRIVATE FIELDS
	//==========================================
	private Animation enemyAnimation;
	private float elapsedTime;
	private Vector3 v0;
	
	//==========================================
	// CONSTRUCTORS
	//==========================================
    public EnemyKnockbackState( Enemy enemy )
	{
		enemyAnimation = enemy.GetComponent<Animation>();
	}
	
	public void Enter( Enemy enemy )
	{
		enemyAnimation.Play("Die");
		Vector3 dir = -enemy.GetHitterDirection();
		// With no hitter direction, the enemy is pushed backward from its own facing.
		if( dir == Vector3.zero ) {
			dir = -enemy.Forward;
		}
		// With Force 0.4 and a unit direction, v0 has length 0.5. Each frame adds the lerp from v0
		// toward zero, so the push fades out over the second.
		v0 = dir * ( 0.1f + Force );
		enemy.Knockback = true;
		enemy.Agent.enabled = false;
		Force = 0;
		elapsedTime = 0;
	}
	
	public void Execute( Enemy enemy )
	{
		if( elapsedTime < 1.0f )
		{
			elapsedTime += Time.deltaTime;
			Vector3 pos = enemy.Position;
			pos.x += Mathf.Lerp(v0.x, 0, elapsedTime);
			pos.z += Mathf.Lerp(v0.z, 0, elapsedTime);
			// The enemy sinks 0.01 per frame only while at or above height 0.1.
			if( pos.y >= 0.1f )
			{
				pos.y -= 0.01f;			
			}
			enemy.Rigid.MovePosition( pos );
		}
		else
		{
			if( Stun ) {
				enemy.GetFSM().ChangeState( enemy.StunState );
			} else {
				enemy.GetFSM().ChangeState( enemy.ChaseState );
			}
		}
	}
	
	public void Exit( Enemy enemy )
	{
		if( Stun ) Stun = false;
		enemy.Agent.enabled = true;
		enemy.Knockback = false;
		enemyAnimation.Stop();
	}
}
