/*
 * Every constructor ends in the last one, which hands AttackType.Knockback to Combo; the shorter
 * ones fill crit rate and force with 0, and a null single collider becomes an empty array. ApplyTo
 * rolls stun per hit and returns the target's ApplyDamage result.
 */
using UnityEngine;

/// <summary>
/// A combo that always knocks back, stunning the target stunRate times in 100 and pushing it by force more than
/// a plain knockback.
/// </summary>
public class KnockbackCombo : Combo {
	private int stunRate;
	private float force;

	public KnockbackCombo(string name, int power, int stunRate, Collider collider, float startDamage, float endDamage, string sfx)
		: this(name, power, 0, stunRate, collider, startDamage, endDamage, sfx) {
	}

	public KnockbackCombo(string name, int power, int stunRate, Collider[] colliders, float startDamage, float endDamage, string sfx)
		: this(name, power, 0, stunRate, 0f, colliders, startDamage, endDamage, sfx) {
	}

	public KnockbackCombo(string name, int power, int critRate, int stunRate, Collider collider, float startDamage, float endDamage, string sfx = null)
		: this(name, power, critRate, stunRate, 0f, collider == null ? new Collider[0] : new Collider[] { collider }, startDamage, endDamage, sfx) {
	}

	public KnockbackCombo(string name, int power, int critRate, int stunRate, float force, Collider[] colliders, float startDamage, float endDamage, string sfx)
		: base(name, power, AttackType.Knockback, critRate, colliders, startDamage, endDamage, sfx) {
		this.stunRate = stunRate;
		this.force = force;
	}

	public override int ApplyTo(GameEntity hitter, Damageable target) {
		// Random.Range with ints excludes 100, so the roll is 0 to 99: stunRate 30 stuns on 30
		// rolls in 100, 0 never stuns, and 100 or more always does.
		bool stun = Random.Range(0, 100) < stunRate;
		return target.ApplyDamage(hitter, power, AttackType.Knockback, critRate, stun, force);
	}
}
