using UnityEngine;
using System.Collections;

/// <summary>
/// A pickup (ball, crystal, coin, food, ammo, weapon) spawned by ItemManager. The closest ranger pulls it in
/// once within PulledDistance (every item at the end of a level) and collects it on reaching it.
/// Type and Value come from the prefab. Needs a Rigidbody and a "GroundCollider" child.
/// </summary>
public class Collectible : MonoBehaviour {
	private const float COLLECT_SQDISTANCE = 1f;
	private const float PULL_SPEED = 15f;
	private const float GLOW_DELAY = 1f;

	[SerializeField]
	private ItemType type;
	[SerializeField]
	private int value = 1;

	protected Transform cTransform;
	protected Rigidbody rigid;
	//keeps the item standing on the ground
	protected GameObject groundCollider;
	//glow under the item, set by subclasses that have one
	protected GameObject particleObj;
	protected OwnRanger closestRanger;

	/// <summary>
	/// Set at the end of a level: every item is pulled whatever its distance.
	/// </summary>
	public static bool AlwaysPulled { get; set; }

	public ItemType Type { get; protected set; }
	public int Value { get; set; }
	public bool Collected { get; set; }
	public Vector3 Position { get { return cTransform.position; } }
	public bool Visible { get { return !Collected && gameObject.activeSelf; } }

	protected virtual float PulledDistance { get { return 5f; } }

	protected virtual void Awake() {
		cTransform = transform;
		rigid = rigidbody;
		groundCollider = cTransform.Find("GroundCollider").gameObject;
		Type = type;
	}

	protected virtual void OnEnable() {
		Collected = false;
		Value = value;
		groundCollider.SetActive(true);
	}

	/// <param name='popOut'>
	/// Throws the item up in a random direction, as a drop does.
	/// </param>
	public virtual void Spawn(Vector3 pos, bool popOut) {
		cTransform.position = pos;
		gameObject.SetActive(true);
		if(popOut) {
			rigid.AddForce(new Vector3(Random.Range(-70, 70), Random.Range(300, 400), Random.Range(-70, 70)));
		}
		if(particleObj != null) {
			StartCoroutine(DelayGroundGlow());
		}
	}

	private void Update() {
		if(Collected) {
			return;
		}

		closestRanger = GameManager.Instance.GetClosestPlayer(cTransform.position);
		if(closestRanger == null || closestRanger.Health <= 0) {
			return;
		}

		Vector3 dir = closestRanger.Position - cTransform.position;
		float sqDist = dir.sqrMagnitude;
		float pulled = PulledDistance;
		if(sqDist <= COLLECT_SQDISTANCE) {
			OnCollected();
		} else if(AlwaysPulled || sqDist <= pulled * pulled) {
			float step = PULL_SPEED * Time.deltaTime;
			cTransform.position += step * step < sqDist ? dir.normalized * step : dir;
		}
	}

	/// <summary>
	/// The closest ranger reached the item: it gets it and the item goes back to ItemManager.
	/// </summary>
	protected virtual void OnCollected() {
		Collected = true;
		GameManager manager = GameManager.Instance;
		manager.NotifyGetItem(closestRanger, this);
		manager.RecycleItem(this);
	}

	/// <summary>
	/// Hides the glow while the item is thrown and shows it once it has landed.
	/// </summary>
	protected IEnumerator DelayGroundGlow() {
		particleObj.SetActive(false);
		yield return new WaitForSeconds(GLOW_DELAY);
		particleObj.SetActive(true);
	}
}
