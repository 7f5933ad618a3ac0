using UnityEngine;

/// <summary>
/// One attack of an entity: the clip it plays (name), its power and attack type, and the colliders that deal
/// its damage between startDamage and endDamage (seconds into the clip; 0 to 100 means the whole clip).
/// </summary>
public class Combo {
	public static readonly Combo None = new Combo("None", 0, AttackType.None, (Collider)null);

	public string name;
	public int power;
	public AttackType attackType;
	public Collider[] colliders;
	public float startDamage;
	public float endDamage;
	public string sfx;
	protected int critRate;

	/// <param name='collider'>
	/// The collider dealing the damage; null for a combo that hits by other means (no collider).
	/// </param>
	public Combo(string name, int power, AttackType type, Collider collider, float startDamage = 0f, float endDamage = 100f, string sfx = null)
		: this(name, power, type, 0, collider, startDamage, endDamage, sfx) {
	}

	public Combo(string name, int power, AttackType type, int critRate, Collider collider, float startDamage, float endDamage, string sfx = null)
		: this(name, power, type, critRate, collider == null ? new Collider[0] : new Collider[] { collider }, startDamage, endDamage, sfx) {
	}

	public Combo(string name, int power, AttackType type, Collider[] colliders, float startDamage, float endDamage)
		: this(name, power, type, 0, colliders, startDamage, endDamage, null) {
	}

	public Combo(string name, int power, AttackType type, Collider[] colliders, float startDamage, float endDamage, string sfx)
		: this(name, power, type, 0, colliders, startDamage, endDamage, sfx) {
	}

	protected Combo(string name, int power, AttackType type, int critRate, Collider[] colliders, float startDamage, float endDamage, string sfx) {
		this.name = name;
		this.power = power;
		attackType = type;
		this.critRate = critRate;
		this.colliders = colliders;
		this.startDamage = startDamage;
		this.endDamage = endDamage;
		this.sfx = sfx;
	}

	/// <summary>
	/// Hits the target with this combo.
	/// </summary>
	/// <returns>
	/// The damage dealt, or -1 when the target could not be hit.
	/// </returns>
	public virtual int ApplyTo(GameEntity hitter, Damageable target) {
		return target.ApplyDamage(hitter, power, attackType, critRate);
	}
}
