/*
 * Meteor effect that hovers 20 units above a target and follows it each frame until the target's
 * health reaches zero. It deals knockback damage through particle collisions. Init sets the owner
 * and power, and FallTo enables the object and starts the follow. A collision with a Damageable
 * stops the follow.
 */
using UnityEngine;
using System.Collections;

class RangerMeteor : MonoBehaviour {
	private GameObject meteorObj;
	private Transform meteorTransform;
	private ParticleSystem meteorParticle;
	
	private OwnRanger ranger;
	private int power;

	#region MONOBEHAVIOUR_METHOD
	void Awake() {
		meteorObj = gameObject;
		meteorTransform = GetComponent<Transform>();
		meteorParticle = GetComponent<ParticleSystem>();
	}
	#endregion

	#region PRIVATE_METHOD
	IEnumerator FollowTarget(GameEntity e) {
		do {
			Vector3 pos = e.Position;
			pos.y = 20f;
			meteorTransform.position = pos;
			// Yielding null repeats every frame. Because this is a do-while, the meteor is
			// positioned at least once even if the target is already dead.
			yield return null;
		} while(e.Health > 0);
	}
	#endregion
	
	public void Init(OwnRanger owner, int attackPower) {
		ranger = owner;
		power = attackPower;
	}
	
	public bool IsFalling {
		get {
			return meteorParticle.isPlaying;
		}
	}
	
	public bool Visible {
		set {
			meteorObj.SetActive(value);
		}
	}
	
	public void FallTo(GameEntity e) {
		if(!meteorObj.activeSelf) meteorObj.SetActive(true);
		
		StartCoroutine(FollowTarget(e));
	}
	
	void OnParticleCollision(GameObject other) {
		Debug.Log(other.name);
		
		Damageable other_able = other.GetComponent<Damageable>();
		
		if(other_able != null) {
			int result = other_able.ApplyDamage(ranger, power, AttackType.Knockback, 10, false, 0f);
			if(result > 0) {
				ranger.OnAttackHit(other);
			}
			
			// Stops the follow coroutine and any other coroutine running on this component.
			StopAllCoroutines();
		}
	}
}
