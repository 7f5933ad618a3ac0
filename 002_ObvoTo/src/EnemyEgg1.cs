/*
 * Sets up a melee enemy with a single attack combo. Awake sets its stat modifiers, experience,
 * type and distances before the base Awake. It then finds the attack collider at a fixed path
 * under ArmaEnemy01, builds the combo from the attack stat, and registers red crystal and coin
 * drops and a drop ball. GetCombos hands the one-entry array to the combo state.
 */
using UnityEngine;

public class EnemyEgg1 : Enemy
{
	//==============================================
	// CONSTANT FIELDS
	//==============================================
	private const int EXP = 3;
	private const float HP_MOD = 0.25f;
	private const float ATK_MOD = 0.5f;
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
		status = GetStatus(HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD);
		Experience = EXP;
		Type = EnemyType.Boredom1;
		KnockDashType = KnockDash.Strong;
		sqSightRadius = 400;
		meleeSqDistance = 6;
		base.Awake();
		
		// Transform.Find returns null for a missing child, so renaming any node on this path makes
		// Awake throw.
		Collider atkCap = entityTransform.Find("ArmaEnemy01")
										.Find("Base")
											.Find("Body0")
												.Find("Body2")
													.Find("Front").collider;
		chainCombos = new Combo[]
		{
			new Combo("Attack", status.attack, AttackType.Normal, atkCap, 0.167f, 0.333f, string.Empty)
		};
		
		AddDropItem( CrystalColor.Red, 2, 80 );
		AddDropItem( ItemType.Coin, 1, 1 );

		SetDropBall( 7, 0, 0 );
	}
	
	internal override Combo[] GetCombos()
	{
		return chainCombos; 
	}
}
