/*
 * Plays a click sound whenever the attached button is clicked, using ClickSFXName when it is set
 * and the default otherwise, and turns off the button's UI navigation.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ButtonSFX : MonoBehaviour {
    private Button button;

    private const string defaultClickSFXName = "ButtonClick";
    private string clickSFXName;
    public string ClickSFXName {
        get { return clickSFXName; }
        set { clickSFXName = value; }
    }

    private void Start() {
        button = GetComponent<Button>();
        Navigation nav = button.navigation;
        nav.mode = Navigation.Mode.None;
        button.navigation = nav;
        button.onClick.AddListener(() => SoundManager.PlaySFX(string.IsNullOrEmpty(clickSFXName) ? defaultClickSFXName : clickSFXName, 1f));
    }
}
