/*
 * Counts down a random timer, from 3 seconds up to SummonDelay, for a summoner. It summons when
 * the timer runs out and restarts the timer once summoning ends. A summoner with positive speed
 * flees as soon as it finds a target while waiting.
 */
using UnityEngine;

[System.Serializable]
public class EnemySummonState : State<Enemy>
{
	private EnemySummoner summoner;
	private float delayLeft;
	private bool notStaticSummoner;
	public EnemySummonState( EnemySummoner e )
	{
		summoner = e;
		notStaticSummoner = summoner.Stat.speed > 0;
	}
	
	public void Enter( Enemy enemy )
	{
		summoner.PlayIdle();
		// A remaining delay of 2 seconds or more is kept across re-entry; anything shorter is
		// rerolled.
		if( delayLeft < 2.0f )
		{
			delayLeft = UnityEngine.Random.Range( 3.0f, summoner.SummonDelay );
		}
	}
	
	public void Execute( Enemy enemy )
	{
		if( delayLeft > 0 )
		{
			delayLeft -= Time.deltaTime;
			if( delayLeft <= 0 )
			{
				summoner.Summon();
			}
			else if( notStaticSummoner ) 
			{
				summoner.UpdateTarget();
				if( summoner.Target )
				{
					summoner.GetFSM().ChangeState( summoner.FleeState );
				}
			}
		}
		else if( !summoner.IsSummoning ) 
		{
			delayLeft =  UnityEngine.Random.Range( 3.0f, summoner.SummonDelay );
		}
	}
	
	public void Exit( Enemy enemy )
	{
		summoner.EnemyAnimation.Stop();
	}
}
