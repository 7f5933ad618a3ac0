/*
 * Ranger preview scene: buttons play jump, attack and special animations on the object tagged
 * Player. Update falls back to Idle, or to SpecialEnd after a special, whenever nothing is
 * playing.
 */
using UnityEngine;

public class PreviewRangerMenu : MonoBehaviour {

	private Rect jumpRect = new Rect(500f, 180f, 180f, 50f);
	private Rect attackRect = new Rect(500f, 260f, 180f, 50f);
	private Rect specialRect = new Rect(500f, 340f, 180f, 50f);

	private Animation rangerAnimation;
	private Rigidbody rangerRigid;

	/// <summary>
	/// Jump state: -1 on the ground, 1 rising, 0 falling. A jump only starts from -1, and Idle is
	/// restored once vertical velocity reads exactly 0 after falling.
	/// </summary>
	private short jump = -1;

	private bool special;

	// Use this for initialization
	private void Awake () {
		GameObject player = GameObject.FindGameObjectWithTag("Player");

		rangerAnimation = player.GetComponent<Animation>();
		rangerRigid = player.GetComponent<Rigidbody> ();
	}

	private void Start() {
		rangerAnimation.Play ("PostHenshin");
	}
	
	// Update is called once per frame
	private void Update () {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			Application.LoadLevelAsync(0);
		}

		if (!rangerAnimation.isPlaying) {
			// The special flag is cleared before SpecialEnd plays, so once SpecialEnd finishes the
			// next idle frame plays Idle.
			if(special) {
				special = false;
				rangerAnimation.Play("SpecialEnd");
			} else {
				rangerAnimation.Play("Idle");
			}
		}
		// Jump
		else {
			if(jump == 1) {
				if(rangerRigid.velocity.y < 0f) {
					jump = 0;
				}
			}

			if(jump == 0) {
				if(rangerRigid.velocity.y == 0f) {
					jump = -1;
					rangerAnimation.Play("Idle");
				}
			}
		}
	}

	private void OnGUI() {
		GUIStyle style = GUI.skin.button;
		style.fontSize = 20;
		if(GUI.Button(jumpRect, "Jump", style) && jump < 0) {
			jump = 1;
			rangerAnimation.Play("JumpUp");
			rangerRigid.AddForce(0f, 250f, 0f, ForceMode.Force);
		}
		if(GUI.Button(attackRect, "Attack", style)) {
			rangerAnimation.Play("PrototypeCombo");
		}
		if(GUI.Button(specialRect, "Special", style)) {
			special = true;
			rangerAnimation.Play("SpecialStart");
		}
	}
}
