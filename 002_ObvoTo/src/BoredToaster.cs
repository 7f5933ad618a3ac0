/*
 * Sets up a ranged boss whose range attack fires two toast particles at its target and then has to
 * reload. Awake sets the stat modifiers and distances before calling the base Awake. It then looks
 * up the attack collider, the two toast models and the launcher in the hierarchy. RangeAttack aims
 * and plays the launch clip. It then works out a launch speed from the target offset and emits.
 * The overridden cooldown waits for any attack and knockback to finish, reloads in the busy state
 * and returns to wandering.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Boss Stage#3
/// </summary>
public class BoredToaster :  EnemyRange
{
	//==============================================
	// CONSTANT FIELDS
	//==============================================
	private const int RANGE_COOLDOWN = 12;
	private const float RANGE_DISTANCE = 200.0f;
	private const int EXP = 50;
	private const float HP_MOD = 2f;
	private const float ATK_MOD = 1f;
	private const float DEF_MOD = 2f;
	private const float SPD_MOD = 1f;
	private const float SIN_EULER_X = 0.643f;
	private const float HALF_GRAVITY = 20f;
	
	//==============================================
	// PRIVATE FIELDS
	//==============================================	
	private Combo[] chainCombos;
	private GameObject leftToast, rightToast;
	private ParticleController toastLauncher;
	
	//==============================================
	// METHODS
	//==============================================
	protected override void Awake()
	{
		// GetStatus must run first because the combo and launcher below read status.attack.
		status = GetStatus( HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD );
		Experience = EXP;
		Type = EnemyType.BoredToaster;
		KnockDashType = KnockDash.Strong;
		sqSightRadius = 250;
		meleeSqDistance = 7;
		rangeSqDistance = RANGE_DISTANCE;
		rangeDelay = 2.0f;
		rangeCooldown = RANGE_COOLDOWN;
		base.Awake();
		
		Collider atkCap = entityTransform.Find("ArmaDeToaster")
										 .Find("Base")
											.Find("Body0")
												.Find("Body2")
													.Find("Head")
														.GetChild(0).collider;
		chainCombos = new Combo[]
		{
			new Combo("Attack", status.attack, AttackType.Normal, atkCap, 0, 100.0f, string.Empty)
		};
		
		leftToast = entityTransform.Find("DeBreadL").gameObject;
		rightToast = entityTransform.Find("DeBreadR").gameObject;
		toastLauncher = entityTransform.Find("ToastLauncher").GetComponent<ParticleController>();
		// Each launched toast carries twice the attack stat as its power.
		toastLauncher.Power = status.attack * 2;
				
		AddDropItem( CrystalColor.Green, 5, EXP );
		AddDropItem( CrystalColor.Blue, 2, 40 );
		AddDropItem( ItemType.Coin, 1, 1 );

		SetDropBall( 0, 0, 1 );
	}

	
	internal override Combo[] GetCombos()
	{
		return chainCombos; 
	}

	/// <summary>
	/// The speed combines the x offset with the z offset, which is padded by HALF_GRAVITY and
	/// scaled by SIN_EULER_X. It then adds 1 and any height the target sits above this enemy. For
	/// example, dx 3, dz 5 and dy 0 give sqrt(9 + (25*0.643)^2) = sqrt(267.4) ≈ 16.35, plus 1 =
	/// 17.35.
	/// </summary>
	private float GetToastSpeed( Vector3 targetPos )
	{
		Vector3 p = Position;
		float sqx = Mathf.Pow( targetPos.x - p.x, 2 );
		float sqz = Mathf.Pow( ( Mathf.Abs( targetPos.z-p.z ) + HALF_GRAVITY) * SIN_EULER_X, 2);
		float dy = targetPos.y > p.y ? targetPos.y-p.y : 0;
		float speed = 1 + Mathf.Sqrt( sqx + sqz ) + dy;
		return speed;
	}
	
	protected override IEnumerator RangeAttack()
	{
		Vector3 targetPos = Target.Position;
		OwnRanger ranger = GameManager.Instance.Character;
		if( Target == ranger )
		{
			// The player's predicted movement is added to the aim unless the player is targeting
			// this enemy while in RangerComboDashState.
			if( ranger.Target.entity != this || !(ranger.GetFSM().CurrentState is RangerComboDashState ) )			
			{
				targetPos += ranger.Controller.Movement * ranger.Stat.speed;
			}
		}
		Vector3 launchDir = targetPos - Position;
		launchDir.y = 0;
		Forward = launchDir;
		// The coroutine waits until the launch clip passes 0.7 seconds, then re-aims and fires.
		AnimationState launchState = enemyAnimation["LaunchToast"];
		enemyAnimation.Play("LaunchToast");
		while( launchState.time < 0.7f ) yield return null;
		
		// Against the player, it re-aims at the player's position plus one second of current
		// velocity. It raises the aim point by 1 when the squared distance exceeds 350.
		if( Target == ranger )
		{
			Vector3 ranVelocity = ranger.CharController.velocity;
			targetPos = ranger.Position + ranVelocity;
			if( TargetSqDistance > 350.0f ) {
				targetPos.y += 1;
			}
			launchDir = targetPos - Position;
			launchDir.y = 0;
			Forward = launchDir;
		}
		float speed = GetToastSpeed( targetPos );
		// The speed is rounded up to one decimal, so 17.35 becomes 17.4.
		speed = Mathf.Ceil( speed * 10.0f )/10.0f;
		toastLauncher.Speed = speed;
		toastLauncher.Emit(2);
		// The toast models stay hidden until the reload in CStartRangeCooldown shows them again.
		leftToast.SetActive(false);
		rightToast.SetActive(false);
		while( enemyAnimation.isPlaying ) yield return null;
	}

	/// <summary>
	/// Runs the base cooldown, then waits for any attack or knockback to end. It plays Reload in
	/// EnemyBusyState so the enemy cannot move, and switches to WanderState after the clip ends.
	/// </summary>
	protected override IEnumerator CStartRangeCooldown() 
	{
		yield return StartCoroutine( base.CStartRangeCooldown() );
		while( Attacking || stateMachine.CurrentState == KnockbackState ) 
			yield return null;
		stateMachine.ChangeState( EnemyBusyState.Instance );
		enemyAnimation.Play("Reload");
		leftToast.SetActive(true);
		rightToast.SetActive(true);
		while( enemyAnimation.isPlaying ) yield return null;
		stateMachine.ChangeState( WanderState );
	}	

}
