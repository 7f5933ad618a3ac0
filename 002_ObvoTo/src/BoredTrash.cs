/*
 * Sets up a ranged enemy that pops out, throws two can particles and hides again, with its own
 * random idle loop. Awake sets stats and distances before the base Awake, then finds the lid
 * collider and the can launcher. PlayIdle restarts the CPlayIdle coroutine, which alternates peeks
 * and timed idle clips until another animation takes over. RangeAttack pops out, aims and fires
 * half a second into the Run clip, then hides. The cooldown override returns to wandering once
 * attacks and knockback end.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// BoredTrash Stage #7 
/// </summary>
public class BoredTrash :  EnemyRange
{
	//==============================================
	// CONSTANT FIELDS
	//==============================================
	private const int RANGE_COOLDOWN = 12;
	private const float RANGE_DISTANCE = 200.0f;
	private const int EXP = 150;
	private const float HP_MOD = 2f;
	private const float ATK_MOD = 2f;
	private const float DEF_MOD = 3f;
	private const float SPD_MOD = 0.8f;
	private const float SIN_EULER_X = 0.643f;
	private const float HALF_GRAVITY = 20f;
	
	//==============================================
	// PRIVATE FIELDS
	//==============================================	
	private Combo[] chainCombos;
	private ParticleController canLauncher;
	private bool isIdle;
	
	//==============================================
	// METHODS
	//==============================================
	protected override void Awake()
	{
		status = GetStatus( HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD );
		Experience = EXP;
		Type = EnemyType.BoredTrash;
		KnockDashType = KnockDash.Slight;
		sqSightRadius = 250;
		meleeSqDistance = 7;
		rangeSqDistance = RANGE_DISTANCE;
		rangeDelay = 2.0f;
		rangeCooldown = RANGE_COOLDOWN;
		base.Awake();
		
		Collider atkCap = entityTransform.Find("ArmaDeTong/Base/Tong/Tutup").collider;
		chainCombos = new Combo[]
		{
			new Combo("Attack", status.attack, AttackType.Normal, atkCap, 0, 100.0f, string.Empty)
		};
		
		canLauncher = entityTransform.Find("CanLauncher").GetComponent<ParticleController>();
		canLauncher.Power = status.attack * 2;
				
		AddDropItem( CrystalColor.Blue, 5, 70 );
		AddDropItem( CrystalColor.Purple, 5, 20 );
		AddDropItem( ItemType.Coin, 1, 1 );

		SetDropBall( 5, 3, 1 );
	}

	
	internal override Combo[] GetCombos()
	{
		return chainCombos; 
	}

	/// <summary>
	/// Any running CPlayIdle is stopped by name before a new one starts, so at most one idle loop
	/// runs. Stopping by name works because the loop is also started by name.
	/// </summary>
	internal override void PlayIdle()
	{
		if( isIdle )
		{
			StopCoroutine( "CPlayIdle" );
			isIdle = false;
		}
		StartCoroutine("CPlayIdle");
	}
	
	private IEnumerator CPlayIdle() 
	{
		isIdle = true; 
		do 
		{
			// Random.Range(0, 3) yields 0, 1 or 2, so one time in three the enemy peeks. The loop
			// goes on after the peek only if no other clip has started.
			if( Random.Range(0, 3) == 0 )
			{
				enemyAnimation.CrossFade("Peek", 0.2f);
				do
				{
					yield return null;
				} while( enemyAnimation.IsPlaying("Peek") );

				isIdle = !enemyAnimation.isPlaying;
			}
			else
			{
				// Otherwise Idle is held for 1 to 2.5 seconds. The loop ends early if Idle stops
				// playing, for example when another state plays a different clip.
				float dur = Random.Range(1.0f, 2.5f);
				float t = 0.0f;
				enemyAnimation.CrossFade("Idle");
				do 
				{
					yield return null;
					t += Time.deltaTime;
					isIdle = enemyAnimation.IsPlaying("Idle"); 
				} 
				while( isIdle && t < dur );
			}
		} 
		while( isIdle );
		// The flag is cleared on the way out so PlayIdle does not try to stop a loop that has
		// already finished.
		isIdle = false;
	}	

		
	/// <summary>
	/// Uses the same formula as the toast speed: the x offset plus the z offset padded by
	/// HALF_GRAVITY and scaled by SIN_EULER_X, then 1 and any upward height added.
	/// </summary>
	private float GetCanSpeed( Vector3 targetPos )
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
			if( ranger.Target.entity != this || !(ranger.GetFSM().CurrentState is RangerComboDashState ) )			
			{
				targetPos += ranger.Controller.Movement * ranger.Stat.speed;
			}
		}
		// The enemy pops out first; the aim still uses the target position captured before the
		// pop-out clip.
		enemyAnimation.Play("PopOut");
		yield return new WaitForSeconds( enemyAnimation["PopOut"].length );
		
		Vector3 launchDir = targetPos - Position;
		launchDir.y = 0;
		Forward = launchDir;
		AnimationState launchState = enemyAnimation["Run"];
		enemyAnimation.Play("Run");
		// The cans fire 0.5 seconds into Run. Against the player, the aim is reset to the player's
		// position plus one second of velocity, raised by 1 beyond a squared distance of 350.
		yield return new WaitForSeconds( 0.5f );
		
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
		float speed = GetCanSpeed( targetPos );
		speed = Mathf.Ceil( speed * 10.0f )/10.0f;
		canLauncher.Speed = speed;
		canLauncher.Emit(2);
		// The rest of the Run clip is waited out before hiding; a 1.2-second clip leaves 0.7
		// seconds.
		if( launchState.length > 0.5f ) {
			yield return new WaitForSeconds( launchState.length - 0.5f );
		}
		enemyAnimation.CrossFade("Hide", 0.2f);
		yield return new WaitForSeconds( enemyAnimation["Hide"].length );
	}

	/// <summary>
	/// There is no reload step: after the base cooldown and any attack or knockback, the enemy goes
	/// straight to WanderState.
	/// </summary>
	protected override IEnumerator CStartRangeCooldown() 
	{
		yield return StartCoroutine( base.CStartRangeCooldown() );
		while( Attacking || stateMachine.CurrentState == KnockbackState ) 
			yield return null;
		stateMachine.ChangeState( WanderState );
	}	

}
