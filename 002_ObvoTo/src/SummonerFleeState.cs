/*
 * Flee behaviour for the summoner. Entry runs 3 units directly away from the current target; every
 * 1.5 seconds the goal is recomputed away from a living target, sidestepping when no path exists.
 * After a 7-second flee the target is refreshed: an unchanged target extends the flee by 2 to 7
 * seconds, while a new, dead or missing target sends the summoner back to summoning.
 */
using System;

using UnityEngine;

public class SummonerFleeState : State<Enemy>
{
    private const int FLEE_TIME = 7; // In seconds
    private const float DELAY_TIME = 1.5f;
    private float fleeTime;
    private float delayLeft;

    private EnemySummoner summoner;

    public SummonerFleeState(EnemySummoner e)
    {
        summoner = e; // Set summoner field with provided EnemySummoner object
    }

    public void Enter(Enemy enemy)
    {
        enemy.EnemyAnimation.Play("Run");

        GameEntity source = enemy.Target;
        // Needs a non-null target; the normalized direction away from it scaled by 3 gives the
        // first goal.
        Vector3 fleeTo = enemy.Position + (enemy.Position - source.Position).normalized * 3f;
        enemy.Agent.destination = fleeTo;
        enemy.Speed = enemy.Stat.speed;

        fleeTime = FLEE_TIME;
        delayLeft = DELAY_TIME;
    }

    public void Execute(Enemy enemy)
    {
        float deltaTime = Time.deltaTime;

        fleeTime -= deltaTime;
        if (fleeTime <= 0f)
        {
            GameEntity oldTarget = summoner.Target;

            summoner.UpdateTarget();

            if (oldTarget == enemy.Target)
            {
                // Float Random.Range gives a fresh flee time between 2 and 7 seconds.
                fleeTime = UnityEngine.Random.Range(2f, FLEE_TIME);
            }
            else
            {
                summoner.GetFSM().ChangeState(summoner.SummonState);
            }
        }
        else if (enemy.Target != null && enemy.Target.Health > 0)
        {
            delayLeft -= deltaTime;
            if (delayLeft <= 0f)
            {
                delayLeft = DELAY_TIME;

                GameEntity target = enemy.Target;

                // Get direction from target to enemy, normalize it
                Vector3 enemyPos = enemy.Position;
                Vector3 targetPos = target.Position;
                Vector3 dir = enemyPos - targetPos;
                float mag = dir.magnitude;
                // Example: enemy at (0,0,0) and target at (0,0,-2) give dir (0,0,1), mag 2, and
                // goal (0,0,3).
                dir /= mag;
                
                // Get goal position, same direction, but farther from target
                Vector3 goal = enemyPos + dir * 3f;
                // Goal height is held at the enemy's own height.
                goal.y = enemyPos.y;
                
                // Set to sampled goal position if the goal is not sample-able
                NavMeshAgent agent = enemy.Agent;
                NavMeshPath path = new NavMeshPath();
                if (!agent.CalculatePath(goal, path))
                {
                    // Get the normalized perpendicular vector of dir, the construct 2 points
                    // from its value.
                    // Choose the goal farthest from target
                    // Set as goal if one of the constructed goal is sample-able
                    dir = target.Right;
                    
                    // The fallback uses the target's right axis for two points one unit to either
                    // side of the enemy.
                    Vector3 fleeTo1 = enemyPos + dir;
                    Vector3 fleeTo2 = enemyPos - dir;
                    
                    if ((fleeTo1 - targetPos).sqrMagnitude > (fleeTo2 - targetPos).sqrMagnitude)
                    {
                        goal = fleeTo1;
                    }
                    else
                    {
                        goal = fleeTo2;
                        // fleeTo2 ends up holding whichever side point was not chosen, so it
                        // serves as the second try.
                        fleeTo2 = fleeTo1;
                    }
                    
                    if (!agent.CalculatePath(goal, path))
                    {
                        // The alternate side is taken without another path check.
                        goal = fleeTo2;
                    }
                }
                
                if (mag < 3f)
                {
                    // Within 3 units of the target, speed rises to 1.5 times stat speed.
                    enemy.Speed = enemy.Stat.speed * DELAY_TIME;
                }
                    
                agent.destination = goal;
            }
        }
        else
        {
            summoner.GetFSM().ChangeState(summoner.SummonState);
        }
    }

    public void Exit(Enemy enemy)
    {
        // Records where the flee ended as the summoner's summon position.
        summoner.SummonPos = summoner.Position;
        enemy.Speed = 0;
        enemy.StopAgent(true);
        enemy.EnemyAnimation.Stop();
    }
}
