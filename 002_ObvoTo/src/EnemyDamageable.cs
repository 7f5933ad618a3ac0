using UnityEngine;

internal class EnemyDamageable : Damageable {
    protected Enemy enemy;
	
	/// <summary>
	/// The cast assumes this component sits on an Enemy; any other entity type throws here.
	/// </summary>
	protected override void Start() {
        base.Start();
        enemy = (Enemy) entity;
	}

    protected override void DoKnockback(GameEntity hitter, bool stun, float force) {
        EnemyKnockbackState state = enemy.KnockbackState;
        state.Stun = stun;
        state.Force = force;
        // Hitter is set only around the state change and cleared straight after, so no reference
        // to the attacker outlives the call.
        enemy.Hitter = hitter;
        enemy.GetFSM().ChangeState(state);
        enemy.Hitter = null;
    }

    protected override void DoHit(GameEntity hitter) {
        // sometimes it doesn't have a hitter, such as damage taken by attacking the enemy's eye
        if (hitter == null) {
            hitter = GameManager.Instance.Character;
        }

        enemy.Hitter = hitter;
        enemy.GetFSM().ChangeState(enemy.HitState);
        enemy.Hitter = null;
    }

    protected override void DoDie(GameEntity killer) {
        // This is decided before a null killer is replaced below, so deaths with no killer, such
        // as from a burn effect, still count as the ranger's.
        enemy.KilledByRanger = killer == null || killer.CompareTag("Player");
        // sometimes it doesn't have a hitter, such as damage taken while having burn DOT effect
        if (killer == null) {
            killer = GameManager.Instance.Character;
        }

        enemy.Hitter = killer;
        enemy.GetFSM().ChangeState(new EnemyDieState());
        enemy.Hitter = null;
    }

    protected override int CalculateFinalDamage(GameEntity hitter, int damage, int critRate) {
        // Only player or unknown hitters get noise, crits and a damage number; damage from anyone
        // else is returned unchanged.
        if (hitter == null || hitter.CompareTag("Player")) {
            // in addition, we add an extra noise
            int noise = Mathf.RoundToInt(Random.Range(-5, 6) * 0.01f * damage);
            damage += noise;

            bool crit;
            if (damage > 0) {
                // we calculate the crit
                int crit_rate = Random.Range(0, 100);
                crit = crit_rate < critRate;
                if (crit) {
                    damage *= 2;
                }
            }
            else { // non-positive value is clamped to zero
                damage = 0;
                crit = false;
            }

            GameManager.Instance.PlayGUI.ShowDamage(enemy.ChatTransform, damage, crit);
        }

        return damage;
    }

    protected override void DoKnockDash(GameEntity hitter) {
        float force = enemy.KnockDashForce;
        DoKnockback(hitter, false, force);
    }
}
