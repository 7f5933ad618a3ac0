/// <summary>
/// BossJungle2's chase while it can still split: it has no combos then, so it never goes to melee; it runs at
/// the closest ranger and charges (its range attack) once within range.
/// </summary>
internal class BossJungle2ChaseState : EnemyChaseState
{
	private BossJungle2 boss;

	public BossJungle2ChaseState( BossJungle2 boss )
	{
		this.boss = boss;
	}

	public override void Execute( Enemy enemy )
	{
		boss.UpdateTarget();
		GameEntity target = boss.Target;
		if( target == null || target.Health == 0 )
		{
			return;
		}

		if( boss.TargetSqDistance < boss.RangeSqDistance )
		{
			Goto( boss, boss.RangeState );
		}
		else
		{
			boss.Agent.destination = target.Position;
		}
	}
}
