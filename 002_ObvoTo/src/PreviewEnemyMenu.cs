/*
 * Enemy preview scene. Awake collects four scene objects named Enemy0 to Enemy3 and keeps only one
 * of them active at a time, and that one spins about the y axis every frame. The GUI buttons
 * switch which enemy is shown, and Escape loads scene 0.
 */
using UnityEngine;

public class PreviewEnemyMenu : MonoBehaviour {

	private Rect enemy0Rect = new Rect(25f, 350f, 150f, 50f);
	private Rect enemy1Rect= new Rect (225f, 350f, 150f, 50f);
	private Rect enemy2Rect = new Rect(425f, 350f, 150f, 50f);
	private Rect enemy3Rect = new Rect(625f, 350f, 150f, 50f);

	private GameObject[] enemies;
	private Transform[] enemiesTransform;
	/// <summary>
	/// Index of the only active enemy; each button deactivates the current enemy before activating
	/// the new one.
	/// </summary>
	private int enemy;

	private Vector3 eulerRot;

	// Use this for initialization
	private void Awake () {
		// Get all the enemy objects
		enemies = new GameObject[4];
		enemiesTransform = new Transform[enemies.Length];
		for(int i = 0; i < enemies.Length; i++) {
			// GameObject.Find only returns active objects, so all four enemies must be active when
			// Awake runs, which is why hiding comes afterwards.
			enemies[i] = GameObject.Find("Enemy"+i);
			enemiesTransform[i] = enemies[i].GetComponent<Transform>();
		}

		// Set only the firs enemy as visible
		for(int i = 1; i < enemies.Length; i++) {
			enemies[i].SetActive(false);
		}
		enemies[0].SetActive(true);
		enemy = 0;
	}
	
	// Update is called once per frame
	private void Update () {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			Application.LoadLevelAsync(0);
		}

		// Enemy turned on y axis
		eulerRot.y += 1.0f;
		enemiesTransform[enemy].eulerAngles = eulerRot;
	}

	private void OnGUI() {
		GUIStyle style = GUI.skin.button;
		style.fontSize = 20;

		GUI.enabled = enemy != 0;
		if(GUI.Button(enemy0Rect, "Enemy 1", style)) {
			enemies[enemy].SetActive(false);
			enemy = 0;
			enemies[enemy].SetActive(true);
		}
		GUI.enabled = enemy != 1;
		if(GUI.Button(enemy1Rect, "Enemy 2", style)) {
			enemies[enemy].SetActive(false);
			enemy = 1;
			enemies[enemy].SetActive(true);
		}
		GUI.enabled = enemy != 2;
		if(GUI.Button(enemy2Rect, "Enemy 3", style)) {
			enemies[enemy].SetActive(false);
			enemy = 2;
			enemies[enemy].SetActive(true);
		}
		GUI.enabled = enemy != 3;
		if(GUI.Button(enemy3Rect, "Enemy 4", style)) {
			enemies[enemy].SetActive(false);
			enemy = 3;
			enemies[enemy].SetActive(true);
		}
	}
}
