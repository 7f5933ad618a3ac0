/*
 * Plays a click sound each time the RepeatButton on the same object reports a press, and turns off
 * the button's keyboard or controller navigation.
 */
using ObvoTo.UI;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RepeatButton))]
public class RepeatButtonSFX : MonoBehaviour
{
    private const string defaultClickSFXName = "ButtonClick";
    private RepeatButton repeatButton;

    private string clickSFXName;
    public string ClickSFXName { get { return clickSFXName; } set { clickSFXName = value; } }

    private void Start()
    {
        repeatButton = GetComponent<RepeatButton>();
        // Navigation is a struct, so it is copied, changed and assigned back for the change to
        // take effect.
        Navigation nav = repeatButton.Button.navigation;
        nav.mode = Navigation.Mode.None;
        repeatButton.Button.navigation = nav;
        // The sound name is read at press time, so ClickSFXName can be changed after Start; a null
        // or empty name plays "ButtonClick".
        repeatButton.AddOnPressedListener(() =>
            SoundManager.PlaySFX(string.IsNullOrEmpty(clickSFXName) ? defaultClickSFXName : clickSFXName, 1)
            );
    }
}
