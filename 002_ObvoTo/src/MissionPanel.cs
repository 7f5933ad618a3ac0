/*
 * Wraps a UI panel: MissionText writes to its child "Text" label, and AddChild reparents
 * transforms under the panel, keeping their local layout.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionPanel : MonoBehaviour {
	Transform panelTransform;
	Text text;

	void Awake () {
		panelTransform = GetComponent<Transform>();
		text = panelTransform.Find("Text").GetComponent<Text>();
	}

	public string MissionText {
		set { text.text = value; }
	}

	public void AddChild(Transform t) {
		t.SetParent(panelTransform, false);
	}
}
