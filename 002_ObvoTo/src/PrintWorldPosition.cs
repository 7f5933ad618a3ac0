/*
 * Logs this transform's world position every frame, for placement debugging.
 */
using UnityEngine;
public class PrintWorldPosition : MonoBehaviour {	
	void Update () {
		Debug.Log(transform.position);   
	}
}
