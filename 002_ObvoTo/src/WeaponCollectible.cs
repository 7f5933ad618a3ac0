using UnityEngine;
using UnityEngine.Events;
using System.Collections;

internal class WeaponCollectible : Collectible, ITrackable {
	#region static variables
	private const string comboName = "ComboWeapon";
	#endregion

	#region static methods
	//nothing to see here
	#endregion

	#region events
	internal static event UnityAction<ItemType, int/*current*/, int/*max*/> OnWeaponUsed = null;
	internal static event UnityAction<ItemType> OnWeaponBroken = null;
	//we have ITrackable interface below
	#endregion

	#region non static variables
	[SerializeField]
	private int maxUse = 3;
	[SerializeField]
	private int power = 300;
	[SerializeField]
	private int stunRate = 0;
	[SerializeField]
	private AttackType attackType = AttackType.Normal;
	private Combo combo;
	//for using when collected
	private int useCount = 0;
	private Collider bodyCol;
	private GameObject damagerObj;
	private RangerDamager damager;
	//for mesh operation
	private Transform meshTransform;
	private Vector3 prefabPosition;
	private Quaternion prefabRotation;
	private Quaternion attachRotation;
	//for registering to user
	private OwnRanger user = null;
	//weapon trail
	private WeaponTrail trail;
	private GameObject trailObj;
	//for push off to add little randomness
	private bool pushed = false;
	private IEnumerator trailRoutine;
	#endregion

	#region non static mthods
	protected override void Awake() {
		base.Awake();

		bodyCol = collider;//get local is faster!!
		particleObj = cTransform.Find("efek").Find("particle").gameObject;

		meshTransform = cTransform.Find("Mesh");
		prefabPosition = meshTransform.localPosition;
		prefabRotation = meshTransform.localRotation;
		// Quarter turn about Z that lays the mesh flat while it is held. OnEnable puts back the
		// prefab pose saved above.
		attachRotation = Quaternion.Euler(0, 0, 90);

		damagerObj = meshTransform.Find("RAttackTrigger").gameObject;
		damager = damagerObj.GetComponent<RangerDamager>();

		Collider weaponCol = damagerObj.collider;
		if(attackType == AttackType.Normal) {
			// Only Normal weapons get a knockback combo, which is the only combo that takes
			// stunRate. Other types pass attackType on.
			combo = new KnockbackCombo(comboName, power, 5, stunRate, weaponCol, 0.0f, 100.0f);
		} else {
			combo = new Combo(comboName, power, attackType, 5, weaponCol, 0.0f, 100.0f);
		}

		trailObj = meshTransform.Find("Trail").gameObject;
		trail = trailObj.GetComponent<WeaponTrail>();
		trailObj.SetActive(false);
	}

	//called by RangerWeapon
	public void AttachTo(Transform t, OwnRanger ranger) {
		//local transform for local position
		cTransform.parent = t;//attach to ranger
		cTransform.localPosition = Vector3.zero;
		cTransform.localRotation = Quaternion.identity;
		//mesh transform for horizontal/standing weapon
		meshTransform.localRotation = attachRotation;
		user = ranger;
		damager.Ranger = user;

		// Stop any trail coroutine from an earlier attach so that two loops never drive the same
		// trail.
		if(trailRoutine != null) {
			StopCoroutine(trailRoutine);
			trail.ClearTrail();
			trailRoutine = null;
		}
		damager.gameObject.layer = ranger.DamagerLayer;
		// The new trail loop runs until trailObj is turned off, as Dispose does.
		trailRoutine = CUpdateTrail();
		StartCoroutine(trailRoutine);
	}

	private void OnUsed() {
		++useCount;

		// Other rangers' weapons still wear out, but only the local ranger's weapon raises the
		// events.
		if(OnWeaponUsed != null && user.IsMyRanger) {
			OnWeaponUsed(Type, useCount, maxUse);
		}

		// Both the break here and the guard in Use test for equality. Dispose also sets useCount
		// to maxUse, so further presses are ignored.
		if(useCount == maxUse) {
			NotifyWeaponBroken();
			user.ResetWeapon();
		}
	}

	public void NotifyWeaponBroken() {
		if(OnWeaponBroken != null && user.IsMyRanger) {
			OnWeaponBroken(Type);
		}
	}

	public void Use() {
		//prevent over use due to latency of weaponry
		if(useCount == maxUse) {
			return;
		}

		StartCoroutine(CUse());
	}
	
	public void Dispose() {
		if(useCount < maxUse) {
			useCount = maxUse;//prevent in case the user does rapid wp change and push button
		}
		trailObj.SetActive(false);
		GameManager.Instance.RecycleItem(this);
	}

	private IEnumerator CUse() {
		bool used = false;
		damagerObj.SetActive(true);

		// Counts at most one use per attack, however many frames report ComboHit. An attack that
		// hits nothing costs nothing.
		while(user.Attacking) {
			yield return null;
			if(!used && user.ComboHit) {
				used = true;
			}
		}

		// The damager is live only while the user is attacking.
		damagerObj.SetActive(false);

		if(used) {
			OnUsed();
		}
	}
	
	protected override void OnCollected() {
		//if we collect and the player is not in ranger mode
		if(!closestRanger.RangerMode) {
			StopAllCoroutines();
			particleObj.SetActive(false);
			Collected = true;
			enabled = false;
			bodyCol.enabled = false;
			rigid.isKinematic = true;
			groundCollider.SetActive(false);
			// A recycled weapon is picked up with all its uses back.
			useCount = 0;
			
			GameManager.Instance.NotifyGetItem(closestRanger, this);
		}
		//if we have distance
		else if(!pushed) {
			// Pushed stays true while the glow delay runs, so repeated pickup attempts in ranger
			// mode don't stack pushes.
			StartCoroutine(CPush());
			StartCoroutine(CDelayFX());
		}
	}
	
	//adding randomess
	private IEnumerator CPush() {
		//these are just little default values
		//actually itd be more suitable to be preassigned by class
		float forceX = Random.Range(-70, 70);
		float forceY = Random.Range(300, 400);
		float forceZ = Random.Range(-70, 70);
		rigid.AddForce(new Vector3(forceX, forceY, forceZ));
		groundCollider.SetActive(false);
		// The ground collider stays off while the weapon rises, from an upward force of 300 to
		// 400, and comes back once vertical velocity stops being positive.
		yield return new WaitForFixedUpdate();
		while(rigid.velocity.y > 0.0f) {
			yield return new WaitForFixedUpdate();
		}
		groundCollider.SetActive(true);
	}

	private IEnumerator CDelayFX() {
		pushed = true;
		yield return StartCoroutine(DelayGroundGlow());
		pushed = false;
	}

	//can be called by GameManager and GenericSpawner, normal collectible
	public override void Spawn(Vector3 pos, bool popOut) {
		//turn back on if it has been turned off by OnCollected
		enabled = true;
		// Cleared before the weapon registers again with TrackManager.
		Tracked = false;

		base.Spawn(pos, popOut);

		Singleton<TrackManager>.Instance.TrackObject(this);
	}

	//can be called by GameManager and GenericSpawner
	protected override void OnEnable() {
		cTransform.localScale = Vector3.one;
		meshTransform.localPosition = prefabPosition;
		meshTransform.localRotation = prefabRotation;
		bodyCol.enabled = true;
		rigid.isKinematic = false;
		damagerObj.SetActive(false);

		pushed = false;

		base.OnEnable();
	}

	private IEnumerator CUpdateTrail() {
		trailObj.SetActive(true);
		trail.SetTime(0.5f, 0.5f, 1.0f);
		// Waits a frame first, so the trail starts drawing on the frame after the attach.
		while(trailObj.activeSelf) {
			yield return null;
			float currTime = Time.time;
			float dt = Time.deltaTime;
			trail.Iterate(currTime);
			trail.UpdateTrail(currTime, dt);
		}
		trail.ClearTrail();
		trailRoutine = null;
	}

	//ITrackable
	bool ITrackable.Visible { get { return Visible; } }
	public Vector3 WorldPosition { get { return cTransform.position; } }
	public Vector3 ViewportPosition { get; set; }
	public bool Tracked { get; set; }
	public TrackType TrackType { get { return global::TrackType.Weapon; } }

	//Weapon add, no distance needed
	protected override float PulledDistance { get { return 0.0f; } }
	public Combo WeaponCombo { get { return combo; } }
	#endregion
}
