/*
 * Logs this transform's viewport x, y and z each frame, using worldCamera or else the main camera.
 */
using UnityEngine;
public class PrintViewport : MonoBehaviour {	
	public Camera worldCamera;
	
	void Update () {
		Camera cam = worldCamera == null ? Camera.main : worldCamera;
		Vector3 p = cam.WorldToViewportPoint(transform.position);
		Debug.Log(p.x + " " + p.y + " " + p.z);
	}
}
