using UnityEngine;

/// <summary>
/// A model shown in a menu (shop, almanac, gifts), turning slowly while enabled. Menus that place the model
/// themselves disable it.
/// </summary>
public class DisplayModel : MonoBehaviour {
	private const float TURN_SPEED = 30f;//degrees per second
	private Transform modelTransform;

	void Awake() {
		modelTransform = transform;
	}

	void Update() {
		// Unscaled, so the model keeps turning while the game is paused.
		modelTransform.Rotate(new Vector3(0f, TURN_SPEED * Time.unscaledDeltaTime, 0f));
	}

	public bool Visible {
		get { return gameObject.activeSelf; }
		set { gameObject.SetActive(value); }
	}
}
