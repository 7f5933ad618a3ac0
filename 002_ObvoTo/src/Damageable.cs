using UnityEngine;

/// <summary>
/// Takes the hits aimed at its entity. ApplyDamage works out the damage, takes it off the entity's health and
/// plays the subclass's reaction: DoHit for a Normal hit (DoKnockDash when a dashing ranger lands it),
/// DoKnockback for a Knockback hit, none for None, and DoDie, once, for the hit that empties the health.
/// </summary>
public abstract class Damageable : MonoBehaviour {
	protected GameEntity entity;
	private bool dead;

	protected virtual void Start() {
		// An entity linked before Start (BossPartDamageable.LinkedBoss) is kept.
		if(entity == null) {
			entity = GetComponentInParent<GameEntity>();
		}
	}

	/// <param name='hitter'>
	/// May be null (burns, poison).
	/// </param>
	/// <param name='stun'>
	/// For a Knockback hit: the target is stunned once the knockback ends.
	/// </param>
	/// <param name='force'>
	/// For a Knockback hit: pushes further than a plain knockback.
	/// </param>
	/// <returns>
	/// The damage taken, or -1 when the entity can't be hit: invincible, or dead already.
	/// </returns>
	public int ApplyDamage(GameEntity hitter, int power, AttackType type, int critRate = 0, bool stun = false, float force = 0f) {
		// A health set to 0 from outside (a versus sync) still gets its DoDie from the next hit.
		if(entity.Invincible || (dead && entity.Health <= 0)) {
			return -1;
		}

		int damage = CalculateFinalDamage(hitter, power, critRate);
		entity.AddHealth(-damage);

		dead = entity.Health <= 0;
		if(dead) {
			DoDie(hitter);
		} else if(type == AttackType.Knockback) {
			DoKnockback(hitter, stun, force);
		} else if(type == AttackType.Normal) {
			OwnRanger ranger = hitter as OwnRanger;
			State<OwnRanger> state = ranger != null ? ranger.GetFSM().CurrentState : null;
			if(state != null && (state == ranger.DashState || state == ranger.ComboDashState)) {
				DoKnockDash(hitter);
			} else {
				DoHit(hitter);
			}
		}
		return damage;
	}

	/// <summary>
	/// The damage a hit of this power deals: doubled on a critical hit, which comes critRate times in 100.
	/// </summary>
	protected virtual int CalculateFinalDamage(GameEntity hitter, int damage, int critRate) {
		if(Random.Range(0, 100) < critRate) {
			damage *= 2;
		}
		return damage;
	}

	protected abstract void DoHit(GameEntity hitter);

	protected abstract void DoKnockback(GameEntity hitter, bool stun, float force);

	/// <summary>
	/// Reaction to being run into by a dashing ranger.
	/// </summary>
	protected abstract void DoKnockDash(GameEntity hitter);

	protected abstract void DoDie(GameEntity killer);
}
