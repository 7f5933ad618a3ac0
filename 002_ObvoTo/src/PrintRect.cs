/*
 * Logs this object's RectTransform world position every frame, for debugging.
 */
using UnityEngine;

public class PrintRect : MonoBehaviour {
	void Update () {
		Debug.Log(GetComponent<RectTransform>().position);
	}
}
