/*
 * Projectile like the arrow, but each instance gets its owner, power and a bonus percentage
 * through Init, and its texture can be swapped. Enabling it launches it at 30 units per second
 * along its forward direction, and a coroutine disables it after 0.5 seconds. It only disappears
 * early when it touches something that has a Damageable.
 */
using UnityEngine;
using System.Collections;

class RangerBall : MonoBehaviour {
	private GameObject ballObj;
	private Rigidbody rigid;
	private Material ballMat;

    private OwnRanger	ranger;
	private int		power;
	private int		bonusAttack;
	
	#region UNITY_FUNC
	void Awake() {
        ballObj = gameObject;
		rigid = GetComponent<Rigidbody>();
        // Reading Renderer.material gives this ball its own material instance, so BallTexture
        // changes only this ball.
        ballMat = GetComponent<Renderer>().material;
	}
	
	void OnEnable () {
		rigid.velocity = transform.forward * 30f;
		StartCoroutine(CountDie());
	}
	#endregion
	
	#region PRIVATE_FUNC
	IEnumerator CountDie() {
		yield return new WaitForSeconds(0.5f);
		gameObject.SetActive(false);
	}
	#endregion
	
	public void Init(OwnRanger owner, int attackPower, int bonusAttackRate) {
		ranger = owner;
		ballObj.layer = ranger.DamagerLayer;
		power = attackPower;
		bonusAttack = bonusAttackRate;
	}
	
	public bool Visible {
		get {
			return ballObj.activeSelf;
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

	public Texture BallTexture {
		set {
			ballMat.mainTexture = value;
		}
	}

	public void Throw() {
		// Does nothing while the ball is still active, so a second throw does not restart its
		// flight or its timer.
		if(!ballObj.activeSelf) ballObj.SetActive(true);
	}

	
	void OnTriggerEnter(Collider other) {
		GameObject other_obj = other.gameObject;
		Damageable other_able = other_obj.GetComponent<Damageable>();

		if(other_able != null) {
			int damage = power;
			if(bonusAttack > 0) {
				// The integer Random.Range excludes its upper bound, so the roll runs from
				// -bonusAttack to +bonusAttack percent. For example, power 100 with a bonus of 20
				// deals 80 to 120.
				damage += Mathf.RoundToInt(damage * Random.Range(-bonusAttack,bonusAttack + 1) * 0.01f);
			}
			int result = other_able.ApplyDamage(ranger, damage, AttackType.Normal, 5, false, 0f);
			if(result > 0) {
				ranger.OnComboHit(Position, other_obj);
			}
			
			gameObject.SetActive(false);
		}
	}
}
