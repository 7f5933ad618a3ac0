/*
 * Chase for the ladybug with takeoff and landing: if not already flying it plays PreFly and waits
 * for it to end before running, then uses the base chase logic. Going to wander happens at once;
 * any other transition stops the agent, plays Land and switches only after the animation ends.
 */
using UnityEngine;

class LadybugChaseState : EnemyChaseState
{
	private BoredLadybug ladybug;
	private bool flying;
	private bool landing;
	private State<Enemy> nextState;
	
	public LadybugChaseState(BoredLadybug e) : base()
	{
		ladybug = e;
	}
	
	// Methods
	public override void Enter(Enemy enemy)
	{
		flying = ladybug.Flying;
		if (flying)
		{
			enemy.PlayRun();
		}
		else
		{
			enemy.EnemyAnimation.Play("PreFly");
		}

		landing = false;

		enemy.EnlargeSight = true;
		enemy.Speed = enemy.Stat.speed;
		enemy.Agent.Resume();
	}

	public override void Execute(Enemy enemy)
	{
		if (!flying)
		{
			AnimationState preFly = enemy.EnemyAnimation["PreFly"];
			if (preFly.time >= preFly.length)
			{
				flying = true;
				enemy.EnemyAnimation.Play("Run");
			}
		}
		else if (!landing)
		{
			base.Execute(enemy);
		}
		else if (!ladybug.EnemyAnimation.isPlaying)
		{
			ladybug.GetFSM().ChangeState(nextState);
		}
	}
	
	protected override void Goto(Enemy enemy, State<Enemy> state)
	{
		if (state == enemy.WanderState)
		{
			ladybug.GetFSM().ChangeState(state);
			// Marks the ladybug airborne for the wander state it flies into.
			ladybug.Flying = true;
		}
		else
		{
			enemy.Speed = 0;
			enemy.StopAgent(true);
			nextState = state;
			ladybug.EnemyAnimation.Play("Land");
			landing = true;
		}
	}

	public override void Exit(Enemy enemy)
	{
		base.Exit(enemy);
		ladybug.Flying = false;
	}
}
