/// <summary>
/// Runs after the enemy's own target (UpdateTarget, which a subclass may point at anything, such as BossJungle2
/// at its split boredoms) and never attacks: what happens on reaching it is the enemy's business.
/// </summary>
internal class EnemyChaseTargetState : EnemyChaseState
{
	public override void Execute( Enemy enemy )
	{
		enemy.UpdateTarget();
		GameEntity target = enemy.Target;
		// Without a target the enemy keeps its last destination.
		if( target != null )
		{
			enemy.Agent.destination = target.Position;
		}
	}
}
