/*
 * Logs this transform's screen position through the main camera every frame.
 */
using UnityEngine;
public class PrintScreenPosition : MonoBehaviour {	
	void Update () {
		Debug.Log(Camera.main.WorldToScreenPoint(transform.position));   
	}
}
