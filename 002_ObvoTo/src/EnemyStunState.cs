/*
 * Holds the enemy in idle for 2 seconds with a looping stun effect near its health-bar height,
 * then returns to chase; exit stops and clears the effect.
 */
using UnityEngine;

public class EnemyStunState : State<Enemy>
{
    private const float STUN_TIME = 2f;

	private float elapsedTime;
	private ParticleSystem stunFX;

    public EnemyStunState()
    {
    }

    public void Enter(Enemy enemy)
	{
		enemy.EnemyAnimation.Play("Idle");
		
		elapsedTime = 0f;

		Vector3 pos = enemy.Position;
		pos.x += 0.26f;
		pos.y = enemy.HealthPosition.y;
		pos.z -= 0.87f;
		// The effect is kept so Exit can stop this exact instance.
		stunFX = ParticleManager.Instance.PlayLoopFX(ParticleManager.FXType.StunFX, pos);
    }

    public void Execute(Enemy enemy)
    {
        elapsedTime += Time.deltaTime;
		if (elapsedTime > STUN_TIME)
        {
            enemy.GetFSM().ChangeState(enemy.ChaseState);
        }
    }

    public void Exit(Enemy enemy)
    {
		stunFX.Stop();
		stunFX.Clear();
		
		enemy.EnemyAnimation.Stop();
    }
}
