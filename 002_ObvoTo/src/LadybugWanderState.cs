/*
 * Wraps the base wander hooks so the ladybug takes off before each roam and lands before each
 * pause. Because the base calls StartWander and StartIdle every frame until they progress, each
 * hook advances one step per call: PreFly, wait for its end, then roam; Land, wait for it to stop,
 * then idle.
 */
using UnityEngine;

public class LadybugWanderState : EnemyWanderState
{
	private BoredLadybug ladybug;
	private bool preFlying = false;
	private bool flying = false;
	private bool landing = false;
	private bool enter;
	
	public LadybugWanderState(BoredLadybug e)
	{
		ladybug = e;
	}
	
	// Methods
	public override void Enter(Enemy enemy)
	{
		base.Enter(enemy);
		enter = true;
	}
	
	protected override void StartIdle(Enemy enemy)
	{
		if (!landing)
		{
			enemy.StopAgent(true);
			preFlying = false;
			flying = false;
			ladybug.Flying = false;
			ladybug.EnemyAnimation.Play("Land");
			landing = true;
		}
		else
		{
			if (!ladybug.EnemyAnimation.isPlaying)
			{
				base.StartIdle(enemy);
			}
		}
	}
	
	protected override void StartWander(Enemy enemy)
	{
		// The first call after Enter syncs with the shared Flying flag, so an airborne ladybug
		// skips takeoff.
		if (enter)
		{
			enter = false;
			flying = ladybug.Flying;
			preFlying = flying;
			landing = false;
		}
		
		if (!preFlying)
		{
			ladybug.EnemyAnimation.Play("PreFly");
			preFlying = true;
			flying = false;
			landing = false;
			ladybug.Flying = false;
		}
		else if (!flying)
		{
			AnimationState preFly = ladybug.EnemyAnimation["PreFly"];
			if (preFly.time >= preFly.length)
			{
				flying = true;
			}
		}
		else
		{
			ladybug.Flying = true;
			base.StartWander(enemy);
		}
	}
}
