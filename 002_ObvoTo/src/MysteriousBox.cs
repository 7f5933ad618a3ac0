using UnityEngine;

/// <summary>
/// The gift or gacha box shown while a reward is opened; Open plays its opening clip.
/// </summary>
public class MysteriousBox : MonoBehaviour {
	public Vector3 Position { get { return transform.position; } }

	public bool Visible { get { return gameObject.activeSelf; } }

	public void SetVisible(bool visible) {
		gameObject.SetActive(visible);
	}

	public void Open() {
		animation.Play("Open");
	}
}
