/*
 * Look-at idle state that only plays idle on entry, leaving the agent untouched, and stops
 * animation on exit.
 */
using UnityEngine;

class BoredomKingIdleState : EnemyLookAtState
{
	public BoredomKingIdleState(float lookSpeed) : base(lookSpeed)
	{
	}

	// Methods
	public override void Enter(Enemy enemy)
	{
		enemy.PlayIdle();
	}

	public override void Exit(Enemy enemy)
	{
		enemy.EnemyAnimation.Stop();
	}
}
