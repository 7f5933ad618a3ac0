/*
 * Plays a sound each time the attached Toggle changes value, whether it turns on or off.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleSFX : MonoBehaviour
{
    private const string defaultClickSFXName = "ButtonClick";
    private Toggle toggle;

    private string clickSFXName;
    public string ClickSFXName { get { return clickSFXName; } set { clickSFXName = value; } }

    private void Start()
    {
        toggle = GetComponent<Toggle>();

        // The name is read on every change, so setting ClickSFXName after Start still applies; a
        // null or empty name falls back to ButtonClick.
        toggle.onValueChanged.AddListener((bool x) => 
        {
            // #. play sound effect
            SoundManager.PlaySFX(string.IsNullOrEmpty(clickSFXName) ? defaultClickSFXName : clickSFXName);
        });
    }
}
