/*
 * Sets up a two-hit melee enemy. Awake sets the stats, type and distances before the base Awake.
 * It then takes the left and right colliders from fixed child chains under ArmaEnemy02 and builds
 * two combos that share the attack stat and the default knockback force. It also registers red and
 * orange crystal, coin and drop ball rewards. GetCombos returns the pair to the combo state.
 */
using UnityEngine;

public class EnemyEgg2 : Enemy
{
	//==============================================
	// CONSTANT FIELDS
	//==============================================
	private const int EXP = 4;
	private const float HP_MOD = 0.3f;
	private const float ATK_MOD = 0.8f;
	private const float DEF_MOD = 0.8f;
	private const float SPD_MOD = 1f;

	
	//==============================================
	// PRIVATE FIELDS
	//==============================================	
	private Combo[] chainCombos;
	
	//==============================================
	// METHODS
	//==============================================
	protected override void Awake()
	{
		// The literals 0.8f match ATK_MOD and DEF_MOD, so editing those constants alone changes
		// nothing here.
		status = GetStatus(HP_MOD, 0.8f, 0.8f, SPD_MOD);
		Experience = EXP;
		Type = EnemyType.Boredom2;
		KnockDashType = KnockDash.Moderate;
		sqSightRadius = 250;
		meleeSqDistance = 5;
		base.Awake();
		
		Transform arma = entityTransform.Find("ArmaEnemy02")
										.Find("Base")
											.Find("Body0");
		// The GetChild(0) chains depend on child order in the model, not on names, so reordering
		// children changes which collider each combo hits with.
		Collider atkCap1 = arma.Find("L1")
									.GetChild(0)
										.GetChild(0)
											.GetChild(0).collider;
		Collider atkCap2 = arma.Find("R1")
									.GetChild(0)
										.GetChild(0)
											.GetChild(0).collider;
		chainCombos = new Combo[]
		{
			new Combo("Combo1", status.attack, AttackType.Normal, atkCap1, DefaultKnockbackForce, 0.45f, string.Empty ),
			new Combo("Combo2", status.attack, AttackType.Normal, atkCap2, DefaultKnockbackForce, 0.45f, string.Empty )	
		};
		
		AddDropItem( CrystalColor.Red, 3, 80 );
		AddDropItem( CrystalColor.Orange, 1, 10 );
		AddDropItem( ItemType.Coin, 1, 1 );

		SetDropBall( 10, 3, 0 );
	}
	
	internal override Combo[] GetCombos()
	{
		return chainCombos; 
	}
}
