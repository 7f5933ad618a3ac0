using UnityEngine;

/// <summary>
/// Both methods are empty; the component adds no behaviour.
/// </summary>
public class ProtRangerBlue : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
