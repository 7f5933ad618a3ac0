/*
 * Loads the VersusMenu scene as soon as this component starts.
 */
using UnityEngine;

public class VersusLauncher : MonoBehaviour
{
	void Start ()
	{
	    Application.LoadLevel("VersusMenu");
	}
}
