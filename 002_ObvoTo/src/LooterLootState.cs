/*
 * Runs after the looter's target item, updating the destination to its position every frame. When
 * no item remains, the flee target is refreshed and the looter flees if a ranger is sighted,
 * otherwise goes back to wandering; exit stops movement.
 */
using UnityEngine;

public class LooterLootState : State<Enemy>
{
    // Private fields
    private EnemyLooter looter;

    // Constructor
    public LooterLootState(EnemyLooter e)
    {
        looter = e; // Set looter field with provided EnemyLooter object
    }

    // Methods
    public virtual void Enter(Enemy enemy)
    {
		enemy.EnemyAnimation.CrossFade("RunLoot");
		enemy.Speed = enemy.Stat.speed;
		enemy.Agent.Resume();
    }

    public virtual void Execute(Enemy enemy)
    {
		Collectible item = looter.TargetItem;
		if (item == null)
		{
			looter.UpdateFleeTarget();
			
			bool fleeState = looter.IsRangerSighted;
			if (fleeState)
			{
				enemy.GetFSM().ChangeState(looter.FleeState);
			}
			else
			{
				enemy.GetFSM().ChangeState(looter.WanderState);
			}
		}
		else
		{
			enemy.Agent.destination = item.Position;
		}
    }

    public virtual void Exit(Enemy enemy)
    {
		enemy.Speed = 0;
		enemy.StopAgent(true);
		enemy.EnemyAnimation.Stop();
    }
}
