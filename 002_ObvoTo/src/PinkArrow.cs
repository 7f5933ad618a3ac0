/*
 * Pooled projectile: enabling it sends it along its forward direction at 30 units per second and
 * starts a 0.5 second timer that hides it again. Set Owner, Position and Forward before Shoot,
 * because OnEnable reads the facing direction at the moment of activation. On its first trigger
 * contact it applies damage, reports a combo hit to the owner and hides itself.
 */
using UnityEngine;
using System.Collections;

public class PinkArrow: MonoBehaviour {
	private Rigidbody rigid;
	private OwnRanger	ranger;

	#region UNITY_FUNC
	void Awake() {
		rigid = GetComponent<Rigidbody>();
	}
	#endregion

	/// <summary>
	/// One value shared by every arrow. It is read when an arrow hits, so a change also affects
	/// arrows already in flight.
	/// </summary>
	public static int Power {
		private get;
		set;
	}

	public OwnRanger Owner {
		set {
			ranger = value;
			// Moving the arrow to the owner's damager layer decides which colliders its trigger
			// can meet.
			gameObject.layer = ranger.DamagerLayer;
		}
	}
	
	public bool Visible {
		get {
			return gameObject.activeSelf;
		}
		set {
			gameObject.SetActive(value);
		}
	}
	
	public Vector3 Position {
		private get {
			return transform.position;
		}
		set {
			transform.position = value;
		}
	}
	
	public Vector3 Forward {
		set {
			transform.forward = value;
		}
	}

	public void Shoot() {
		gameObject.SetActive(true);
	}

	void OnEnable() {
		rigid.velocity = transform.forward * 30f;
		StartCoroutine(CountDie());
	}

	IEnumerator CountDie() {
		yield return new WaitForSeconds(0.5f);
		gameObject.SetActive(false);
	}

	void OnTriggerEnter(Collider other) {
		GameObject other_obj = other.gameObject;
		Damageable other_able = other_obj.GetComponent<Damageable>();
		int damage = other_able.ApplyDamage(ranger, Power, AttackType.Normal, 5, false, 0f);
		if(ranger != null && damage >= 0) {
			ranger.OnComboHit(Position, other_obj);
		}
		gameObject.SetActive(false);
	}
}
