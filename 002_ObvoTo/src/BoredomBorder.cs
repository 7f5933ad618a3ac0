/*
 * Deactivates any game object tagged SpecialLevel when its collider enters this object's trigger.
 */
using UnityEngine;

public class BoredomBorder : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        var go = other.gameObject;
        if (go.CompareTag("SpecialLevel"))
        {
            go.SetActive(false);
        }
    }
}
