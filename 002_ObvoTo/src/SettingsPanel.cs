/*
 * Binds the settings screen's audio and gameplay controls to the stored GameSettings values and
 * pushes each change to the sound, game and energy managers. Start finds every control by child
 * path under AudioPanel and GameSettings, attaches listeners, then loads the stored values into
 * the controls. The three audio channels (BGM, SFX, VA) share one pattern: a button flips the on
 * flag and mutes or unmutes that channel, and a slider sets its volume. The gameplay toggles store
 * the choice and apply it at once.
 */
using UnityEngine;
using UnityEngine.UI;
using ObvoTo.UI;

public class SettingsPanel : MonoBehaviour {

    private Button bgmButton;
    private Slider bgmSlider;
    private Button sfxButton;
    private Slider sfxSlider;
    private Button vaButton;
    private Slider vaSlider;
    /// <summary>
    /// Hold-to-repeat step buttons beside each slider; they are disabled while their channel is
    /// off, and that channel's OffIcon object is shown only then.
    /// </summary>
    private RepeatButton increaseBGMButton;
    private RepeatButton decreaseBGMButton;
    private GameObject bgmOffImage;
    private RepeatButton increaseSFXButton;
    private RepeatButton decreaseSFXButton;
    private GameObject sfxOffImage;
    private RepeatButton increaseVAButton;
    private RepeatButton decreaseVAButton;
    private GameObject vaOffImage;
    private Toggle enemyHPToggle;
    private Toggle damageToggle;
    private Toggle comicBalloonToggle;
    private Toggle notificationToggle;

    /// <summary>
    /// Objects are found by fixed child paths; if any object other than NotificationToggle is
    /// absent, Find returns null, the following GetComponent call throws, and the rest of Start
    /// does not run.
    /// </summary>
    void Start()
    {
        Transform t = transform;

        Transform audioPanelTransform = t.Find("AudioPanel");

        #region BGM
        Transform bgmPanelTransform = audioPanelTransform.Find("BGMPanel");
        bgmButton = bgmPanelTransform.Find("BGMButton").GetComponent<Button>();
        bgmSlider = bgmPanelTransform.Find("Panel/VolumeSlider").GetComponent<Slider>();
        increaseBGMButton = bgmPanelTransform.Find("Panel/IncrementButton").GetComponent<RepeatButton>();
        decreaseBGMButton = bgmPanelTransform.Find("Panel/DecrementButton").GetComponent<RepeatButton>();
        #endregion

        #region SFX
        Transform sfxPanelTransform = audioPanelTransform.Find("SFXPanel");
        sfxButton = sfxPanelTransform.Find("SFXButton").GetComponent<Button>();
        sfxSlider = sfxPanelTransform.Find("Panel/VolumeSlider").GetComponent<Slider>();
        increaseSFXButton = sfxPanelTransform.Find("Panel/IncrementButton").GetComponent<RepeatButton>();
        decreaseSFXButton = sfxPanelTransform.Find("Panel/DecrementButton").GetComponent<RepeatButton>();
        #endregion

        #region VA
        Transform VAPanelTransform = audioPanelTransform.Find("VAPanel");
        vaButton = VAPanelTransform.Find("VAButton").GetComponent<Button>();
        vaSlider = VAPanelTransform.Find("Panel/VolumeSlider").GetComponent<Slider>();
        increaseVAButton = VAPanelTransform.Find("Panel/IncrementButton").GetComponent<RepeatButton>();
        decreaseVAButton = VAPanelTransform.Find("Panel/DecrementButton").GetComponent<RepeatButton>();
        #endregion

        bgmOffImage = bgmButton.transform.Find("OffIcon").gameObject;
        sfxOffImage = sfxButton.transform.Find("OffIcon").gameObject;
        vaOffImage = vaButton.transform.Find("OffIcon").gameObject;

        // Listeners are attached before the stored values are loaded below, which affects the
        // slider assignments.
        bgmButton.onClick.AddListener(ToggleBGM);
        bgmSlider.onValueChanged.AddListener(OnBGMVolumeChanged);
        sfxButton.onClick.AddListener(ToggleSFX);
        sfxSlider.onValueChanged.AddListener(OnSFXVolumeChanged);
        vaButton.onClick.AddListener(ToggleVA);
        vaSlider.onValueChanged.AddListener(OnVAVolumeChanged);

        // These calls only refresh the step buttons and off icons; they do not call SoundManager
        // to mute anything.
        OnToggleBGM(GameSettings.Bgm);
        OnToggleSFX(GameSettings.Sfx);
        OnToggleVA(GameSettings.VA);

        // The slider listeners are already attached, so assigning a value that differs from the
        // slider's current one raises onValueChanged, which writes it back to GameSettings and
        // passes it to SoundManager.
        bgmSlider.value = GameSettings.BgmVolume;
        sfxSlider.value = GameSettings.SfxVolume;
        vaSlider.value = GameSettings.VAVolume;

        Transform gameSettingsTransform = t.Find("GameSettings");
        enemyHPToggle = gameSettingsTransform.Find("EnemyHPToggle").GetComponent<Toggle>();
        damageToggle = gameSettingsTransform.Find("DamageToggle").GetComponent<Toggle>();
        comicBalloonToggle = gameSettingsTransform.Find("ComicBalloonToggle").GetComponent<Toggle>();
        // isOn is assigned before the listeners are attached, so loading these states calls no
        // handler and GameManager is not notified here.
        enemyHPToggle.isOn = GameSettings.EnemyHP;
        damageToggle.isOn = GameSettings.DamageText;
        comicBalloonToggle.isOn = GameSettings.ComicBalloon;

        enemyHPToggle.onValueChanged.AddListener(ToggleEnemyHP);
        damageToggle.onValueChanged.AddListener(ToggleDamage);
        comicBalloonToggle.onValueChanged.AddListener(ToggleComicBalloon);

        // The notification toggle is optional; when present, it is loaded and wired like the
        // others, and its label text is set from code.
        Transform nt = gameSettingsTransform.Find ("NotificationToggle");
        if (nt != null)
        {
            notificationToggle = nt.GetComponent <Toggle>();
            notificationToggle.isOn = GameSettings.Notification;
            notificationToggle.onValueChanged.AddListener(ToggleNotification);
            Text label = nt.Find ("Label").GetComponent <Text>();
            label.text = "Notification";
        }
    }

    /// <summary>
    /// Flips the stored flag and mutes with the inverse: with Bgm true, on becomes false,
    /// MuteBGM(true) is called, the step buttons are disabled and the off icon is shown. The SFX
    /// and VA handlers follow the same steps.
    /// </summary>
    private void ToggleBGM()
    {
        bool on = !GameSettings.Bgm;
        GameSettings.Bgm = on;

        SoundManager.MuteBGM(!on);
        OnToggleBGM(on);
    }

    private void ToggleSFX()
    {
        bool on = !GameSettings.Sfx;
        GameSettings.Sfx = on;

        SoundManager.MuteSFX(!on);
        OnToggleSFX(on);
    }

    private void ToggleVA()
    {
        bool on = !GameSettings.VA;
        GameSettings.VA = on;

        SoundManager.MuteVA(!on);
        OnToggleVA(on);
    }

    /// <summary>
    /// Disabling the RepeatButton component and making its Button non-interactable stops both held
    /// repeats and plain clicks.
    /// </summary>
    private void OnToggleBGM(bool on)
    {
        increaseBGMButton.enabled = on;
        increaseBGMButton.Button.interactable = on;
        decreaseBGMButton.enabled = on;
        decreaseBGMButton.Button.interactable = on;
        bgmOffImage.SetActive(!on);
    }

    private void OnToggleSFX(bool on)
    {
        increaseSFXButton.enabled = on;
        increaseSFXButton.Button.interactable = on;
        decreaseSFXButton.enabled = on;
        decreaseSFXButton.Button.interactable = on;
        sfxOffImage.SetActive(!on);
    }

    private void OnToggleVA(bool on)
    {
        increaseVAButton.enabled = on;
        increaseVAButton.Button.interactable = on;
        decreaseVAButton.enabled = on;
        decreaseVAButton.Button.interactable = on;
        vaOffImage.SetActive(!on);
    }

    /// <summary>
    /// The cast truncates toward zero, so a slider value of 37.8 is stored as 37. The value of the
    /// assignment expression is what SetBGMVolume receives.
    /// </summary>
    private void OnBGMVolumeChanged(float volume)
    {
        SoundManager.SetBGMVolume(GameSettings.BgmVolume = (int)volume);
    }

    private void OnSFXVolumeChanged(float volume)
    {
        SoundManager.SetSFXVolume(GameSettings.SfxVolume = (int)volume);
    }

    private void OnVAVolumeChanged(float volume)
    {
        SoundManager.SetVAVolume(GameSettings.VAVolume = (int)volume);
    }

    /// <summary>
    /// Each gameplay toggle saves the choice first and then applies it to the running game through
    /// GameManager.
    /// </summary>
    private void ToggleEnemyHP(bool on)
    {
        GameSettings.EnemyHP = on;
        GameManager.ShowEnemyHP = on;
    }

    private void ToggleDamage(bool on)
    {
        GameSettings.DamageText = on;
        GameManager.ShowDamageText(on);
    }

    private void ToggleComicBalloon(bool on)
    {
        GameSettings.ComicBalloon = on;
        GameManager.ShowComicBaloon(on);
    }

    /// <summary>
    /// The notification choice is saved, then passed to EnergyManager rather than GameManager.
    /// </summary>
    private void ToggleNotification (bool on)
    {
        GameSettings.Notification = on;
        EnergyManager.SetNotification (on);
    }
}
