/*
 * Deals 50 normal damage, through the Damageable component, to any Player- or Bot-tagged object
 * that a gas particle hits.
 */
using UnityEngine;

public class PoisonGas : MonoBehaviour 
{
	private const int POWER = 50;
	
	private void OnParticleCollision( GameObject other ) 
	{		
		if( other.CompareTag( "Player" ) || other.CompareTag( "Bot" ) )
		{
			Damageable d = other.GetComponent<Damageable>();
			d.ApplyDamage( null, POWER, AttackType.Normal, 0, false, 0f );
		}
	}	
}
