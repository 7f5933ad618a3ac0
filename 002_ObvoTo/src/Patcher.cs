using UnityEngine;
using System.Collections;

/// <summary>
/// Android startup gate: loads level 1 only once the main OBB file is found. Quits when not on
/// Android or when there is no external storage.
/// </summary>
public class Patcher : MonoBehaviour {	
	bool isAndroid;
	bool extStorageAvailable;
	
	string expansionPath, mainPath;
	
	bool waitStarted, waitAfterPause;
	
	void Start() {
		isAndroid = GooglePlayDownloader.RunningOnAndroid();
		if (isAndroid) {
			// Process expansion path
			expansionPath = GooglePlayDownloader.GetExpansionFilePath();
			extStorageAvailable = expansionPath != null;
			if (extStorageAvailable) { // External storage is available
				// Process main path
				UpdateMainPath();
				if (mainPath == null) { // Main OBB file not found, need to download
					StartDownloadOBB();
				} else { // Main OBB file existed
					LoadFirstLevel();
				}
			} else { // External storage is unavailable
				HandleNoExternalStorage();
			}
			
		} else { // If not android, exit the game
			Application.Quit();
		}
	}
	
	void LoadFirstLevel() {
		// Disabled before loading, so Update stops handling Escape.
		enabled = false;
		Application.LoadLevel(1);
	}
	
	void StartDownloadOBB() {
		Debug.Log("Downloading OBB...");
		GooglePlayDownloader.FetchOBB();
		// Wait until the download progress ends
		WaitAndLoadLevel();
	}
	
	void HandleNoExternalStorage() {
		Debug.Log("No External Storage");
		Application.Quit();
	}
	
	void UpdateMainPath() {
		mainPath = GooglePlayDownloader.GetMainOBBPath(expansionPath);
	}
	
	void WaitAndLoadLevel() {
		StartCoroutine(CWaitAndLoadLevel());
	}	
	
	IEnumerator CWaitAndLoadLevel() {
		// waitStarted is never reset, so a later call, such as on resume, only re-fetches and does
		// not start a second poll.
		if (waitStarted)
			yield break;
		waitStarted = true; // Ensure singleton
		// Polls once per second with no timeout until the path appears.
		while (mainPath == null) {
			yield return new WaitForSeconds(1);
			UpdateMainPath();
		}
		Debug.Log("Main OBB file detected!");
		
		Debug.Log("Load OBB file...");
		string mainURL = "file://" + mainPath;
		// Loaded with cache version 0. Any error quits the game.
		using (WWW www = WWW.LoadFromCacheOrDownload(mainURL, 0)) {
			yield return www;
			if (string.IsNullOrEmpty(www.error)) {
				LoadFirstLevel();
			} else {
				Debug.LogError("WWW: " + www.error);
				Application.Quit();
			}
		}		
	}
	
	void Update() { // Handle ESCAPE key or B button
		if (Input.GetKeyDown(KeyCode.Escape)) {
			ExitGame();
		}
	}
	
	void OnMessage(string msg) {
		Debug.Log("Get message: " + msg);
		if (msg.Equals("exit")) {
			ExitGame();
		}
	}
	
	public void ExitGame() {
		Application.Quit();
	}
	
	void OnApplicationPause(bool paused) { // Resume
		// On resume after a download has started, the fetch is requested again after two frames.
		// waitAfterPause drops repeated resumes within that window.
		if (!paused && waitStarted) // After pause and started
			StartCoroutine(WaitAndRestartDownload());
	}
	
	IEnumerator WaitAndRestartDownload() {
		if (waitAfterPause)
			yield break;
		waitAfterPause = true;
		yield return null;
		yield return null;
		waitAfterPause = false;
		StartDownloadOBB();
	}
}
