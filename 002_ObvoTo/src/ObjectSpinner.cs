using UnityEngine;

/// <summary>
/// Spins its object around its local axes while enabled, such as a thrown weapon.
/// </summary>
public class ObjectSpinner : MonoBehaviour {
	//degrees per second around each local axis
	[SerializeField]
	private Vector3 speed = new Vector3(0f, 720f, 0f);
	private Transform spinTransform;

	void Awake() {
		spinTransform = transform;
	}

	void Update() {
		spinTransform.Rotate(speed * Time.deltaTime);
	}
}
