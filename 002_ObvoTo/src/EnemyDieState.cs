/*
 * Plays an enemy's death with navigation off and zeroes any upward velocity. When there is a
 * hitter direction, it slides the enemy away from the hitter with easing speed while lowering it.
 */
using UnityEngine;

public class EnemyDieState : State<Enemy> 
{
	//======================================
	// PRIVATE FIELDS
	//====================================== 
	private Vector3 v0;
	private float  elapsedTime;
	
	
	//======================================
	// METHODS
	//======================================
	public void Enter( Enemy enemy )
	{
		Vector3 velScale = enemy.Rigid.velocity;
		if( velScale.y > 0 ) {
			velScale.y = 0;
			enemy.Rigid.velocity = velScale;
		}
		enemy.DoDie();
		v0 = -enemy.GetHitterDirection() * 0.1f;
		if( v0 != Vector3.zero ) {
			enemy.Knockback = true;
		} 
		enemy.Agent.enabled = false;
		elapsedTime = 0.0f;
	}
	
	public void Execute( Enemy enemy )
	{
		elapsedTime += Time.deltaTime;
		if( v0 != Vector3.zero ) 
		{
			Vector3 pos = enemy.Position;
			// The per-frame offset lerps from v0 to zero over one second, since Lerp clamps its
			// input. A v0 component of 0.1 gives 0.05 at 0.5 seconds and 0 after that.
			pos.x += Mathf.Lerp( v0.x, 0.0f, elapsedTime );
			pos.z += Mathf.Lerp( v0.z, 0.0f, elapsedTime );
			if( pos.y >= 0.1f )
			{
				pos.y -= 0.01f;			
			}
			enemy.Rigid.MovePosition( pos );
		}
	}
	
	public void Exit( Enemy enemy ) 
	{
		enemy.Agent.enabled = true;
		enemy.Knockback = false;
	}
}
