/*
 * Melee hit volume owned by a ranger. When the base trigger handling reports a hit, it registers a
 * combo hit at the ranger's position.
 */
using UnityEngine;

using ObvoTo;

class RangerDamager : Damager {
	protected OwnRanger ranger;

	#region MONOBEHAVIOUR_METHOD
	protected override void Start() {
		base.Start();
		if(ranger == null) {
			ranger = (OwnRanger) entity;
		}
	}
	#endregion

	/// <summary>
	/// Setting Ranger before Start also sets the base entity, and Start then keeps this value
	/// instead of casting.
	/// </summary>
	internal OwnRanger Ranger {
		set {
			ranger = value;
			entity = ranger;
		}
	}

    #region Unity Callback - On Trigger
    protected override bool OnTriggerEnter(Collider other) {
		bool result = base.OnTriggerEnter(other);
		if(result) {
			ranger.OnComboHit(ranger.Position, other.gameObject);
		}
		return result;
	}
    #endregion
}
