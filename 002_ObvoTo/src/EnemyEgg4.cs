/*
 * Sets up a sturdy, slower melee enemy with two combos. One uses a head collider and the other a
 * tail tip collider, found at fixed paths under ArmaEnemy03. Awake sets stats and distances before
 * the base Awake, then builds the combos from the attack stat. It also registers crystal, coin and
 * drop ball rewards. GetCombos returns the pair to the combo state.
 */
using UnityEngine;

public class EnemyEgg4 : Enemy
{
	//==============================================
	// CONSTANT FIELDS
	//==============================================
	private const int EXP = 8;
	private const float HP_MOD = 2f;
	private const float ATK_MOD = 0.5f;
	private const float DEF_MOD = 1.5f;
	private const float SPD_MOD = 0.8f;

	
	//==============================================
	// PRIVATE FIELDS
	//==============================================	
	private Combo[] chainCombos;
	
	//==============================================
	// METHODS
	//==============================================
	protected override void Awake()
	{
		// The literal 2f equals HP_MOD, so editing the constant alone does not change this enemy's
		// health modifier.
		status = GetStatus(2f, ATK_MOD, DEF_MOD, SPD_MOD);
		Experience = EXP;
		Type = EnemyType.Boredom4;
		KnockDashType = KnockDash.Slight;
		sqSightRadius = 200;
		meleeSqDistance = 6;
		base.Awake();
		
		Transform arma = entityTransform.Find("ArmaEnemy03")
										.Find("Base")
											.Find("Body0");
		
		Collider atkCap1 = arma.Find("Head")
							   .Find("UpFront").collider;
		// The tail collider is found by child order through two GetChild(0) calls, so reordering
		// the model's children breaks it.
		Collider atkCap2 = arma.Find("Body1")
							   .Find("Tail1")
							   	.GetChild(0)
								  .GetChild(0).collider;
		chainCombos = new Combo[]
		{
			new Combo("Combo1", status.attack, AttackType.Normal, atkCap1, 0.25f, 0.45f, string.Empty),
			new Combo("Combo2", status.attack, AttackType.Normal, atkCap2, 0.25f, 0.417f, string.Empty)
		};
		
		AddDropItem( CrystalColor.Red, 5, 60 );
		AddDropItem( CrystalColor.Orange, 2, 20 );
		AddDropItem( CrystalColor.Yellow, 1, 10 );
		AddDropItem( ItemType.Coin, 1, 1 );

		SetDropBall( 20, 5, 0 );
	}
	
	internal override Combo[] GetCombos()
	{
		return chainCombos; 
	}
}
