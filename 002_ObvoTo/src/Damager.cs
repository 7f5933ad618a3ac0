using UnityEngine;

/// <summary>
/// Hit box of an entity's attack. Its collider is on only during the damage window of the combo using it, and
/// whatever Damageable it touches then takes the entity's current combo.
/// </summary>
public abstract class Damager : MonoBehaviour {
	protected GameEntity entity;

	protected virtual void Start() {
		// An entity given before Start (RangerDamager.Ranger) is kept.
		if(entity == null) {
			entity = GetComponentInParent<GameEntity>();
		}
	}

	/// <returns>
	/// Whether the touched object took the hit.
	/// </returns>
	protected virtual bool OnTriggerEnter(Collider other) {
		if(entity == null || !entity.Attacking || !collider.enabled) {
			return false;
		}

		Damageable target = other.GetComponent<Damageable>();
		return target != null && entity.CurrentCombo.ApplyTo(entity, target) >= 0;
	}
}
