/*
 * Base class for menus that handle the device back button.
 */
using UnityEngine;

public abstract class ORMenu : MonoBehaviour {
    internal abstract bool OnBackPressed();
}
