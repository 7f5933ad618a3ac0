/*
 * Runs an enemy's melee combo chain. Each step faces the target, starts the current combo and
 * picks the next index. The next step waits until the attack ends and half the attack delay has
 * passed. At a step, a missing or dead target, or one out of melee range, sends the enemy to
 * wandering. Between steps, an out-of-range target sends it to chasing. After the last combo it
 * idles for an extra attack delay.
 */
using UnityEngine;

public class EnemyComboState : State<Enemy>
{
	//========================================
	// CONSTANT FIELDS
	//========================================
	private const float NEXT_COMBO_DELAY = 0.1f;
	
	//========================================
	// PRIVATE FIELDS
	//========================================
	private Combo[] chainCombos;
	private int nextComboIdx;
	private float elapsedTime;
	private bool chained;
	private float nextComboTime;
	
	
	//========================================
	// CONSTRUCTORS
	//========================================
	public EnemyComboState( Enemy enemy )
	{
	}
	
	public void Enter( Enemy enemy )
	{
		chainCombos = enemy.GetCombos();
		nextComboIdx = 0;
		elapsedTime = 0;
		chained = true;
		enemy.EnlargeSight = true;
	}
	
	public void Execute( Enemy enemy )
	{
		if( chained && elapsedTime == 0 )
		{
			enemy.UpdateTargetOnSpawn();
			GameEntity target = enemy.Target;
			if( !target || target.Health == 0 || enemy.TargetSqDistance > enemy.MeleeSqDistance )
			{
				enemy.CurrentCombo = Combo.None;
				enemy.GetFSM().ChangeState( enemy.WanderState );
				return;
			}
			
			
			Vector3 direction = enemy.Target.Position - enemy.Position;
			enemy.LookAt( direction );

			int curIdx = nextComboIdx;
			enemy.DoCombo( chainCombos[nextComboIdx++] );
			
			// Outside the BigJaw to EnemyEgg5 type range, the next index is rerolled near the end
			// of the chain. With 4 combos, after index 1 the next is random in 0-2, and after
			// index 2 it is random in 0-3. Inside that range, with more than 3 combos, each of the
			// first three has a 1 in 10 chance to jump to index 3 or later.
			if( enemy.Type < EnemyType.BigJaw || enemy.Type > EnemyType.EnemyEgg5 )
			{
				int comboCount = chainCombos.Length-1;
				if( nextComboIdx == comboCount-1 )
				{
					nextComboIdx = Random.Range( 0, comboCount );
				}
				else if( nextComboIdx == comboCount )
				{	
					nextComboIdx = Random.Range ( 0, chainCombos.Length );
				}
			}
			else
			{
				int comboCount = chainCombos.Length;
				if( comboCount > 3 && curIdx < 3 )
				{
					int dice = Random.Range( 0, 10 );
					if( dice == 0 )
					{
						nextComboIdx = Random.Range( 3, comboCount );
					}
				}
			}
			
			// Chained combos are separated by half the attack delay.
			nextComboTime = enemy.AttackDelay  * 0.5f;
			chained = false;
		}
		else if( !enemy.Attacking )
		{
			// elapsedTime advances only while no attack is playing.
			elapsedTime += Time.deltaTime;
			if( elapsedTime >= nextComboTime )
			{
				float squareDist = enemy.TargetSqDistance;
				if( squareDist > enemy.MeleeSqDistance ) 
				{
					enemy.GetFSM().ChangeState( enemy.ChaseState );
					return;
				}
			
				chained = true;
				// After the last combo, the index wraps to 0 and a full attack delay is added on
				// top of the half delay before idling.
				if( nextComboIdx == chainCombos.Length ) 
				{
					nextComboIdx = 0;
					nextComboTime += enemy.AttackDelay; 
					enemy.PlayIdle();
				}
				else
				{
					elapsedTime = 0;
				}
			}
		}       
	}
	
	public void Exit( Enemy enemy )
	{
		enemy.EnlargeSight = false;
		enemy.StopCombo();
	}
}
