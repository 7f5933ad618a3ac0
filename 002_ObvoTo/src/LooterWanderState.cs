/*
 * Wander for looters, checked each frame in priority order: flee when a ranger is sighted, loot
 * when an item is targeted, otherwise the base roam cycle.
 */
using UnityEngine;

class LooterWanderState : EnemyWanderState
{
	private EnemyLooter looter;
	
	public LooterWanderState(EnemyLooter e)
	{
		looter = e;
	}

	public override void Execute(Enemy enemy)
	{
		looter.UpdateFleeTarget();
		
		bool fleeState = looter.IsRangerSighted;
		if (fleeState)
		{
			enemy.GetFSM().ChangeState(looter.FleeState);
		}
		else
		{
			Collectible item = looter.TargetItem;
			if (item == null)
			{
				UpdateWander(enemy);
			}
			else
			{
				enemy.GetFSM().ChangeState(looter.LootState);
			}
		}
	}
}
