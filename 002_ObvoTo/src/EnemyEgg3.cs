/*
 * Sets up a purely ranged enemy: it has no melee combos and a magic particle launcher whose power
 * equals its attack stat. RangeAttack plays the Cast clip and then the RangeAttack clip to their
 * ends, emits one particle and goes back to Run. The cooldown override ends immediately.
 */
using UnityEngine;
using System.Collections;

public class EnemyEgg3 : EnemyRange
{
	//==============================================
	// CONSTANT FIELDS
	//==============================================
	private const int EXP = 5;
	private const float HP_MOD = 0.25f;
	private const float ATK_MOD = 1.5f;
	private const float DEF_MOD = 0.5f;
	private const float SPD_MOD = 1f;


	//==============================================
	// PRIVATE FIELDS
	//==============================================	
	private ParticleController magic;
	
	//==============================================
	// METHODS
	//==============================================
	protected override void Awake()
	{
		status = GetStatus(HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD);
		Experience = EXP;
		Type = EnemyType.Boredom3;
		KnockDashType = KnockDash.Strong;
		sqSightRadius = 400;
		rangeSqDistance = 100;
		rangeDelay = 1.0f;
		base.Awake();		
		
		magic = entityTransform.Find("MagicParticle").GetComponent<ParticleController>();	
		magic.Power = status.attack;
			
		AddDropItem( CrystalColor.Red, 3, 70 );
		AddDropItem( CrystalColor.Orange, 2, 20 );
		AddDropItem( ItemType.Coin, 1, 1 );

		SetDropBall( 10, 0, 0 );
	}
	
	internal override Combo[] GetCombos()
	{
		// Returns null because this enemy has no melee combo, so any caller that indexes the
		// result would fail.
		return null; 
	}
	
	
	
	protected override IEnumerator RangeAttack()
	{
		enemyAnimation.Play("Cast");
		while( enemyAnimation.isPlaying ) yield return null;
		enemyAnimation.Play("RangeAttack");
		while( enemyAnimation.isPlaying ) yield return null;
		// The particle is emitted only after both clips finish, so the shot trails the start of
		// the attack by both clip lengths.
		magic.Emit(1);
		enemyAnimation.Play( "Run" );
	}
	
	
	protected override IEnumerator CStartRangeCooldown()
	{	
		//do nothing here because no range state
		//this enemy only has range attack	
		yield break;
	}
}
