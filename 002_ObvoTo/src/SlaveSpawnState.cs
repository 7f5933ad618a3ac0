/*
 * Launches a spawned enemy from its spawn point to a random nearby landing spot over the length of
 * the Spawn animation, faces it that way, and makes the landing spot its new spawn point for
 * wandering.
 */
using UnityEngine;

public class SlaveSpawnState : State<Enemy>
{
	private float spawnAnimLength;
	private float mod;
	
	private float elapsedTime;
	private Vector3 startPos;
	private Vector3 endPos;
	
	public SlaveSpawnState()
	{
	}
	
	public void Enter(Enemy enemy)
	{
		Animation anim = enemy.EnemyAnimation;
		
		spawnAnimLength = anim["Spawn"].length;
		mod = 1f / spawnAnimLength;
		
		elapsedTime = 0f;
		
		anim.Play("Spawn");
		
		enemy.Agent.enabled = false;

		startPos = enemy.SpawnPosition;
		enemy.Position = startPos;
		
		endPos = startPos;
		
		// Spout to random direction from -3 to 3 
		int randX = Random.Range(-1, 2);
		// Random.Range(-1, 2) yields -1, 0 or 1; on 0 a further draw of -1 or 0 picks -3 or +3, so
		// each axis offset is one of -3, -2, 2 or 3.
		if (randX == 0)
		{
			endPos.x += Random.Range(-1, 1) < 0 ? -3 : +3;
		}
		else
		{
			endPos.x += randX < 0 ? -2 : +2;
		}
		
		// Repeat
		int randZ = Random.Range(-1, 2);
		if (randZ == 0)
		{
			endPos.z += Random.Range(-1, 1) < 0 ? -3 : +3;
		}
		else
		{
			endPos.z += randZ < 0 ? -2 : +2;
		}
		
		enemy.SpawnPosition = endPos;
		enemy.Forward = endPos - startPos;
	}
	
	public void Execute(Enemy enemy)
	{
		if (elapsedTime < spawnAnimLength)
		{
			elapsedTime += Time.deltaTime;
			
			float t = elapsedTime * mod;
			enemy.Position = Vector3.Lerp(startPos, endPos, t);
		}
		else
		{
			enemy.GetFSM().ChangeState(enemy.WanderState);
		}
	}
	
	public void Exit(Enemy enemy)
	{
		enemy.Agent.enabled = true;
		enemy.Agent.Warp(enemy.Position);
		enemy.EnemyAnimation.Stop();
	}
}
