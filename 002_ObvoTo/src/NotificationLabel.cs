/*
 * Drives one reusable notification label: callers set its text, colour and anchored position, then
 * slide it in with the horizontal animator and out with the vertical animator. The enter flag
 * records which of the two ran last, so Animating reports that animator's state and a caller can
 * wait for the slide in or out to finish.
 */
using UnityEngine;
using UnityEngine.UI;
using ObvoTo.UI;

public class NotificationLabel : MonoBehaviour {
	RectTransform rt;
	Text text;
	HorizontalAnimator hAnimator;
	VerticalAnimator vAnimator;

	bool enter;

	void Awake() {
		rt = GetComponent<RectTransform>();
		text = rt.Find("Text").GetComponent<Text>();
		hAnimator = GetComponent<HorizontalAnimator>();
		vAnimator = GetComponent<VerticalAnimator>();
	}

	public string Text {
		set { text.text = value; }
	}

	public Color TextColor {
		set { text.color = value; }
	}

	public Vector2 Position {
		get { return rt.anchoredPosition; }
		set { rt.anchoredPosition = value; }
	}

	public void SetParent(Transform parent) {
		rt.SetParent(parent, false);
	}

	public void UpdatePosition(Vector2 pos) {
		rt.anchoredPosition = pos;
		hAnimator.UpdatePosition();
	}

	public void Enter() {
		enter = true;
		hAnimator.ExitNoAnim();
		hAnimator.Enter();
	}

	public void Exit() {
		enter = false;
		vAnimator.Exit();
	}

	public bool Animating {
		get {
			return enter ? hAnimator.Animating : vAnimator.Animating;
		}
	}
}
