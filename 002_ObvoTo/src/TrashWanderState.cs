/*
 * Wander variant whose update passes to the base cycle only while notBusy is set. Enter sets both
 * flags and Exit clears them before base cleanup, so no further base updates run after leaving;
 * the StartIdle and StartWander overrides just defer to the base.
 */
using System.Collections;
using UnityEngine;

class TrashWanderState : EnemyWanderState
{
	private bool notBusy;
	private bool wander;
	
	public TrashWanderState()
	{
	}

	// Methods
	public override void Enter(Enemy enemy)
	{
		base.Enter(enemy);
		wander = true;
		notBusy = true;
	}

	public override void Execute(Enemy enemy)
	{
		// While notBusy is false the state makes no progress and does no target check.
		if (notBusy)
		{
			base.Execute(enemy);
		}
	}

	protected override void StartIdle(Enemy enemy)
	{
		base.StartIdle(enemy);
	}

	protected override void StartWander(Enemy enemy)
	{
		base.StartWander(enemy);
	}
	
	private IEnumerator CStartIdle(Enemy enemy)
	{
		notBusy = false;
		
		Animation anim = enemy.EnemyAnimation;
		anim.Play("Hide");
		while (wander && anim.isPlaying)
		{
			yield return null;
		}

		base.StartIdle(enemy);
		notBusy = true;
	}
	
	private IEnumerator CStartWander(Enemy enemy)
	{
		notBusy = false;
		
		Animation anim = enemy.EnemyAnimation;
		anim.Play("Pop Out");
		while (wander && anim.isPlaying)
		{
			yield return null;
		}

		base.StartWander(enemy);
		notBusy = true;
	}

	public override void Exit(Enemy enemy)
	{
		notBusy = false;
		wander = false;
		base.Exit(enemy);
	}
}
