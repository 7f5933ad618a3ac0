/*
 * Preview launcher: three GUI buttons load the enemy preview, the ranger preview and the play
 * scene by build index 1, 2 and 3, and Escape quits.
 */
using UnityEngine;

public class PreviewMainMenu : MonoBehaviour {

	private Rect previewEnemyRect = new Rect(275f, 200f, 250f, 50f);
	private Rect previewRangerRect = new Rect(275f, 290f, 250f, 50f);
	private Rect playRect = new Rect(275f, 380f, 250f, 50f);

	// Update is called once per frame
	private void Update () {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			Application.Quit();
		}
	}

	private void OnGUI() {
		GUIStyle style = GUI.skin.button;
		// GUI.skin.button is changed in place, so the larger font also applies to later uses of
		// that style.
		style.fontSize = 24;

		// Preview enemy
		if(GUI.Button(previewEnemyRect, "Preview Enemy", style)) {
			Application.LoadLevel(1);
		}

		// Preview ranger
		if (GUI.Button (previewRangerRect, "Preview Ranger", style)) {
			Application.LoadLevel (2);
		}

		// Play
		if (GUI.Button (playRect, "Play", style)) {
			Application.LoadLevel (3);
		}
	}
}
