/*
 * Two-phase spawn jump for the tutorial enemy: it starts 3 units below its spawn point facing the
 * exit, rises toward world height 2 for 0.4 seconds while moving forward, then descends to spawn
 * height and switches to a new run state.
 */
using UnityEngine;

public class TutorialEnemySpawnState : State<TutorialEnemy>
{
	private const float yEndJumpUp = 2f;
	
	private bool jumpUp;
	private Vector3 forward;
	private float time;
	private float speed;
	
	public TutorialEnemySpawnState()
	{
	}

	// Methods
	public void Enter(TutorialEnemy enemy)
	{
		enemy.EnemyAnimation.Play("Spawn");
		
		enemy.Agent.enabled = false;
		enemy.collider.enabled = false;
		
		Vector3 spawnPos = enemy.SpawnPosition;
		spawnPos.y -= 3f;
		enemy.Position = spawnPos;

		forward = enemy.ExitPosition - spawnPos;
		forward.Normalize();
		enemy.Forward = forward;

		speed = enemy.Stat.speed;

		jumpUp = true;
		time = 0f;
	}

	public void Execute(TutorialEnemy enemy)
	{
		if (jumpUp)
		{
			Vector3 pos = enemy.Position;
			if (time < 0.4f)
			{
				float deltaTime = Time.deltaTime;
				time += deltaTime;

				pos = pos + forward * speed * deltaTime;
				// Lerping from the current y with t = time × 2.5 reaches 1 at 0.4 seconds, so the
				// rise eases out and ends at height 2.
				pos.y = Mathf.Lerp(pos.y, yEndJumpUp, time * 2.5f);
				enemy.Position = pos;
				
				// Over the 0.4-second rise forward speed drops by 0.4.
				speed -= deltaTime;
			}
			else
			{
				jumpUp = false;
				time = 0f;
			}
		}
		else
		{
			Vector3 pos = enemy.Position;
			float end = enemy.SpawnPosition.y;
			// Falling stops within 0.1 of spawn height; the lerp fraction time × 2 reaches 1 after
			// half a second.
			if (pos.y > end + 0.1f)
			{
				float deltaTime = Time.deltaTime;
				time += deltaTime;

				pos = pos + forward * speed * deltaTime;
				pos.y = Mathf.Lerp(pos.y, end, time * 2f);
				enemy.Position = pos;
			}
			else
			{
				enemy.GetFSM().ChangeState(new TutorialEnemyRunState());
			}
		}
	}

	public void Exit(TutorialEnemy enemy)
	{
		enemy.collider.enabled = true;
		jumpUp = false;
		enemy.Agent.enabled = true;
		enemy.Agent.Warp(enemy.Position);
		enemy.EnemyAnimation.Stop();
	}
}
