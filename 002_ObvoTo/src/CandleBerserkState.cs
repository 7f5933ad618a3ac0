/*
 * Drives an enemy in a straight charge at 2.5 times its base speed, kinematic and with the
 * navigation agent stopped. One lazily created instance is shared by every enemy, so no per-enemy
 * data is kept here.
 */
using UnityEngine;

/// <summary>
/// max 1
/// </summary>
internal class CandleBerserkState : State<Enemy>
{
	//======================================
	// PRIVATE FIELDS
	//======================================
	private static CandleBerserkState instance;
	
	//======================================
    // PROPERTIES
    //======================================
	public static CandleBerserkState Instance		
	{
		get
		{
			if( instance == null )
				instance = new CandleBerserkState();
			return instance;
		}
	}
	
	private CandleBerserkState(){}
	
	
	//======================================
	// METHODS
	//======================================
	public void Enter( Enemy enemy )
	{
		Debug.Log( "Enemy#" + enemy.SpawnId + " Enter candle berserk state" );
		enemy.EnemyAnimation.Play("Berserk");
		enemy.Agent.Stop(true);
		enemy.IsKinematic = true;
		enemy.Speed = enemy.Stat.speed * 2.5f;
		Vector3 dir = enemy.Forward;
		dir.y = 0;
		// When the facing is nearly along x or z, that component is replaced by a random magnitude
		// of 0.4 to 0.8 before normalizing. The sign is also random, because Random.Range(-1, 1)
		// returns -1 or 0.
		if( Mathf.Abs( dir.x ) > 0.9f ) {
			dir.x = Random.Range(0.4f, 0.8f) * (Random.Range(-1, 1) < 0 ? -1 : 1);
		} else if( Mathf.Abs( dir.z ) > 0.9f ) {
			dir.z = Random.Range(0.4f, 0.8f) * (Random.Range(-1, 1) < 0 ? -1 : 1);
		}
		dir.Normalize();
		enemy.Forward = dir ;
	}
	
		
	public void Execute( Enemy enemy )
	{
		Vector3 pos = enemy.Position;
		// Moves the position directly by Forward times Speed each frame. This state never leaves
		// by itself, so another state change must end the charge.
		pos += enemy.Forward * enemy.Speed * Time.deltaTime;
		enemy.Position = pos;
	}
	
	public void Exit( Enemy enemy )
	{
		Debug.Log( "Enemy#" + enemy.SpawnId + " Exit candle berserk state" );
		// Exit restores the base speed and turns non-kinematic physics back on.
		enemy.Speed = enemy.Stat.speed;
		enemy.IsKinematic = false;
		enemy.EnemyAnimation.Stop();
	}
}
