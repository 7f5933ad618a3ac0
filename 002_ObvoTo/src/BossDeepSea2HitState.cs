/*
 * Brief hit reaction for the deep-sea boss: it marks the target as sighted, plays a hit animation
 * (a separate one when ranged), returns to chase after 0.3 seconds, and on exit turns toward the
 * hitter.
 */
using UnityEngine;

public class BossDeepSea2HitState : State<Enemy>
{
	private const float HIT_TIME = 0.3f;
	
	private float elapsedTime;
	private Vector3 dir;
	private BossDeepSea2 boss;
	
	public BossDeepSea2HitState(BossDeepSea2 e)
	{
		boss = e;
	}
	
	// Methods
	public void Enter(Enemy enemy)
	{
		boss.IsTargetSighted = true;
		dir = enemy.GetHitterDirection();
		if (enemy.IsRange)
		{
			enemy.EnemyAnimation.Play("PusingHit");
		}
		else
		{
			enemy.EnemyAnimation.Play("Hit");
		}
		elapsedTime = 0f;
	}

	public void Execute(Enemy enemy)
	{
		elapsedTime += Time.deltaTime;
		if (elapsedTime > HIT_TIME)
		{
			enemy.GetFSM().ChangeState(enemy.ChaseState);
		}
	}

	public void Exit(Enemy enemy)
	{
		if (dir != Vector3.zero)
		{
			// For unit vectors this amount is 0 when already facing the hitter and 4 × 0.25 = 1
			// when facing directly away.
			enemy.LookTo(dir, (enemy.Forward - dir).sqrMagnitude * 0.25f);
		}
		enemy.EnemyAnimation.Stop();
	}
}
