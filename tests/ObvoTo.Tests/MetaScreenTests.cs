/*
 * Drives the almanac, settings, credits and exit screens by clicking a bare main menu, then checks
 * the settings, profile and engine state each screen leaves. Each test first builds the windows it
 * needs with At, Window and Prefab, and only then calls MenuTests.MainMenu, so the menu finds
 * them. EngineLoop then runs for a set number of frames, so the menu's start-up and any window
 * opening finish before a click. Settings builds the settings and credits windows and returns the
 * opened settings window. Almanac builds the scene that the Scenes callback returns when
 * "AlmanacMenu" loads, and Dispose calls ForgetScenes ahead of the base teardown.
 */
using System;
using System.IO;
using System.Threading;
using Billing;
using static StartTests;

/// <summary>
/// The screens around the game: the almanac (J27), the settings panel (J28) and window (J29), and exit (J31), reached
/// from NMainMenu's buttons in a bare "MainMenu" scene.
/// </summary>
public class MetaScreenTests : EngineTest
{
    [Fact]
    public void TheAlmanacShowsTheUnlockedBoredomsAndClearsItsBadge()
    {
        PersonalManager pm = PersonalManager.Instance;
        pm.UnlockAlmanac(EnemyType.Boredom1);
        pm.UnlockAlmanac(EnemyType.BoredCat);
        // The two entries this test looks at, Boredryo when the almanac opens and Tako on the
        // Ranger tab, each get a prefab with a DisplayModel.
        Prefab("Prefabs/Almanac/Boredom/Boredryo").AddComponent<DisplayModel>();
        Prefab("Prefabs/Almanac/Ranger/Tako").AddComponent<DisplayModel>();
        GameObject almanac = null;
        // The callback builds the bare almanac only for the "AlmanacMenu" load and stores it in
        // almanac, which the wait below polls; other scene names store null.
        Scenes((index, name) => almanac = name == "AlmanacMenu" ? Almanac() : null);
        Transform menu = MenuTests.MainMenu().transform;
        // Sixty frames let the menu finish starting before its Almanac button is clicked.
        EngineLoop.Run(60);
        Click(menu, "StageSelection/NavigationPanel/ButtonPanel/AlmanacButton");
        // This waits up to 120 frames for the scene load to build the almanac, then runs two more
        // frames so its Start fills the entries.
        EngineLoop.Run(120, () => almanac != null);
        EngineLoop.Run(2);

        Transform entries = almanac.transform.Find("Content/ContentPanel/Content"), info = almanac.transform.Find("Content/InfoPanel");
        Func<int, string> icon = i => entries.GetChild(i).Find("Icon").GetComponent<Image>().sprite.name;
        // Unlocked entries, at slots 0 and 4, show their own images, so a sprite name here proves
        // which slots the two unlocks landed in.
        Assert.Equal(("Textures/UI/Menu/Almanac/Boredoms/imgBoredryo", "Textures/UI/Menu/Almanac/Boredoms/imgBorecat"), (icon(0), icon(4)));
        // Locked slots, such as 1 and 34, show the unknown image, and slot 35 of the 36 built is
        // hidden on the Boredom tab.
        Assert.Equal(("Textures/UI/Menu/Almanac/unknown", "Textures/UI/Menu/Almanac/unknown"), (icon(1), icon(34)));
        Assert.False(entries.GetChild(35).gameObject.activeSelf);
        // Opening the almanac selects the first entry and clears the NewAlmanac badge flag.
        Assert.Equal("Boredryo", Text(info, "NameText"));
        Assert.False(GameSettings.NewAlmanac);
        // Selecting a locked entry hides its name behind question marks and shows UnknownImage.
        Click(entries, "1");
        Assert.Equal("?????", Text(info, "NameText"));
        Assert.True(info.Find("UnknownImage").gameObject.activeSelf);

        // The Ranger tab retitles the info panel, selects Tako and leaves 12 of the 36 slots
        // active.
        Click(almanac.transform, "NavigationPanel/ButtonPanel/RangerButton");
        Assert.Equal(("Squad Info", "Tako"), (Text(info, "TitleText"), Text(info, "NameText")));
        Assert.Equal(12, Enumerable.Range(0, 36).Count(i => entries.GetChild(i).gameObject.activeSelf));
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void TheSettingsPanelStoresEachOptionAndAppliesIt()
    {
        // Settings opens the window through the menu, and its SettingsPanel child holds every
        // control used below.
        Transform panel = Settings().Find("Content/SettingsPanel");
        // The slider runs from 0 to 10 because Settings sets maxValue, so step 3 is stored as 3
        // and gives the BGM source 3 / 10 = 0.3.
        panel.Find("AudioPanel/BGMPanel/Panel/VolumeSlider").GetComponent<Slider>().value = 3;
        Assert.Equal((3, 0.3f), (GameSettings.BgmVolume, GameObject.Find("Sound Manager/BGM Manager").GetComponent<AudioSource>().volume));
        // Turning BGM off stores false, mutes the SoundManager, shows the off icon and makes the
        // step buttons non-interactable.
        Click(panel, "AudioPanel/BGMPanel/BGMButton");
        Assert.Equal((false, true), (GameSettings.Bgm, SoundManager.IsBGMMute));
        Assert.True(panel.Find("AudioPanel/BGMPanel/BGMButton/OffIcon").gameObject.activeSelf);
        Assert.False(panel.Find("AudioPanel/BGMPanel/Panel/IncrementButton").GetComponent<Button>().interactable);
        // A volume moved while its sound is off plays once the sound is back on.
        panel.Find("AudioPanel/BGMPanel/Panel/VolumeSlider").GetComponent<Slider>().value = 9;
        // Turning BGM back on applies step 9, which was set while muted: 9 / 10 = 0.9.
        Click(panel, "AudioPanel/BGMPanel/BGMButton");
        Assert.Equal((false, 0.9f), (SoundManager.IsBGMMute, GameObject.Find("Sound Manager/BGM Manager").GetComponent<AudioSource>().volume));
        Click(panel, "AudioPanel/SFXPanel/SFXButton");
        panel.Find("AudioPanel/SFXPanel/Panel/VolumeSlider").GetComponent<Slider>().value = 3;
        Click(panel, "AudioPanel/SFXPanel/SFXButton");
        // GetComponentsInChildren with true includes inactive channels, so every SFX source must
        // have taken 0.3 after the off, move, on sequence.
        AudioSource[] channels = GameObject.Find("Sound Manager/SFX Manager").GetComponentsInChildren<AudioSource>(true);
        // Without at least one channel, the All check below would pass on an empty array.
        Assert.NotEmpty(channels);
        Assert.All(channels, c => Assert.Equal(0.3f, c.volume));

        // Each toggle writes straight to GameSettings, and the enemy HP toggle also reaches
        // GameManager.ShowEnemyHP.
        panel.Find("GameSettings/EnemyHPToggle").GetComponent<Toggle>().isOn = false;
        Assert.Equal((false, false), (GameSettings.EnemyHP, GameManager.ShowEnemyHP));
        Assert.Equal("Notification", Text(panel, "GameSettings/NotificationToggle/Label"));
        panel.Find("GameSettings/NotificationToggle").GetComponent<Toggle>().isOn = false;
        Assert.False(GameSettings.Notification);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void TheSettingsWindowOpensTheLinksAndRestoresWhatTheStoreHolds()
    {
        // The store account bought Ad-Free before, on another install.
        BillingStore.Paid = true;
        // The callback does nothing, so the profile stays without Ad-Free while the store holds
        // the purchase for Restore to find. The finally block resets Paid whatever the call does.
        try { BillingStore.Purchase("com.examplestudio.supersquad.adfree", paid => { }); }
        finally { BillingStore.Paid = false; }
        Transform window = Settings();
        var log = new StringWriter();
        TextWriter stdout = Console.Out;
        // Console output is captured because each OpenURL call is logged there as a "[log]
        // OpenURL: " line. The finally block restores the real writer even if a click throws.
        Console.SetOut(log);
        try
        {
            Click(window, "Content/CreditsButton");
            // Thirty frames let the credits window open before its link buttons are clicked.
            EngineLoop.Run(30);
            Transform credits = GameObject.Find("CreditsWindow(Clone)").transform;
            foreach (string link in new[] { "FacebookButton", "TwitterButton", "OwnButton" }) Click(credits, "Content/" + link);
            Click(window, "Content/RateUsButton");
        }
        finally { Console.SetOut(stdout); }
        // Lines are filtered by the 15-character prefix and stripped of it. This gives the three
        // credits links and then the store page, in click order.
        Assert.Equal(new[] { "http://facebook.com/examplestudio", "http://twitter.com/examplestudio", "http://studio.example", "market://details?id=com.examplestudio.supersquad" },
            log.ToString().Split('\n').Where(l => l.StartsWith("[log] OpenURL: ")).Select(l => l.Substring(15).Trim()));

        Assert.False(PersonalManager.Instance.AdFree);
        // Restore asks the store, shows its message within a few frames and grants Ad-Free from
        // what the store holds.
        Click(window, "Content/RestorePurchaseButton");
        EngineLoop.Run(5);
        Assert.Equal("All purchase has been restored.", MessageText());
        Assert.True(PersonalManager.Instance.AdFree);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void ExitQuitsWithTheProgressAndThePlaytimeSaved()
    {
        // With the tutorial marked finished, Boot is expected to end on the MainMenu scene, which
        // the callback builds.
        GameSettings.TutorialFinished = true;
        // The exit window is built as a prefab before boot, so the menu can instantiate it later
        // as "ExitWindow(Clone)".
        GameObject exit = Window("ExitWindow");
        At<Button>(exit, "Content/YesButton", "Content/CancelButton");
        exit.AddComponent<ORWindow>();
        Transform menu = null;
        Assert.Equal("MainMenu", Boot(name => menu = MenuTests.MainMenu().transform));
        // These 7 crystals must survive the quit and the Restart below.
        PersonalManager.Instance.AddCrystal(7);
        // AppLimiter counts whole seconds of real time, from a second after it loaded the menu.
        EngineLoop.Run(40);
        // Forty frames and then 1.1 s of real time pass the limiter's first second, so at least
        // one whole second is counted and TIME is not left at 0.
        Thread.Sleep(1100);
        EngineLoop.Run(2);

        // The menu's CloseButton opens the exit window instead of quitting directly.
        Click(menu, "BottomLeftPanel/Settings/CloseButton");
        EngineLoop.Run(30);
        Click(GameObject.Find("ExitWindow(Clone)").transform, "Content/YesButton");
        Assert.True(EngineLoop.quit);
        // Restart reloads from what was saved on quit, so the 7 crystals and a TIME of 1 to 60
        // seconds prove the quit path saved both.
        Restart();
        Assert.Equal(7, PersonalManager.Instance.Crystals);
        Assert.InRange(PlayerPrefs.GetInt("TIME", 0), 1, 60);
        Assert.Empty(EngineLoop.errors);
    }

    /// <summary>The menu, then its settings button; returns the settings window.</summary>
    static Transform Settings()
    {
        // Window makes a prefab that the menu instantiates, which is why the result is later found
        // under its "(Clone)" name.
        GameObject window = Window("SettingsWindow");
        At<Button>(window, "Content/CreditsButton", "Content/RateUsButton", "Content/RestorePurchaseButton");
        // All three audio channels get the same layout, and a slider max of 10 is what turns steps
        // into the tenths the tests check.
        foreach (string channel in new[] { "BGM", "SFX", "VA" })
        {
            string path = "Content/SettingsPanel/AudioPanel/" + channel + "Panel/";
            At<Transform>(window, path + channel + "Button/OffIcon");
            At<ButtonSFX>(window, path + channel + "Button");
            At<Slider>(window, path + "Panel/VolumeSlider").maxValue = 10;
            At<RepeatButton>(window, path + "Panel/IncrementButton", path + "Panel/DecrementButton");
        }
        At<Toggle>(window, "Content/SettingsPanel/GameSettings/EnemyHPToggle", "Content/SettingsPanel/GameSettings/DamageToggle",
            "Content/SettingsPanel/GameSettings/ComicBalloonToggle", "Content/SettingsPanel/GameSettings/NotificationToggle");
        At<Text>(window, "Content/SettingsPanel/GameSettings/NotificationToggle/Label");
        At<SettingsPanel>(window, "Content/SettingsPanel");
        // SettingsWindow is added last, after every child it looks up exists.
        window.AddComponent<SettingsWindow>();
        GameObject credits = Window("CreditsWindow");
        At<Button>(credits, "Content/FacebookButton", "Content/TwitterButton", "Content/OwnButton");
        credits.AddComponent<ORWindow>();

        Transform menu = MenuTests.MainMenu().transform;
        // Sixty frames after the menu is built and again after the click let it start and then
        // open the window.
        EngineLoop.Run(60);
        Click(menu, "BottomLeftPanel/Settings/SettingsButton");
        EngineLoop.Run(60);
        return GameObject.Find("SettingsWindow(Clone)").transform;
    }

    /// <summary>The "AlmanacMenu" scene, bare: AlmanacMenu with the children its Start looks up, 36 entry buttons.</summary>
    static GameObject Almanac()
    {
        Basics();
        // The root stays inactive while its children are added, so AlmanacMenu starts only on
        // SetActive(true), once all 36 entries exist.
        var almanac = new GameObject("Menu") { tag = "Menu" };
        almanac.SetActive(false);
        At<Button>(almanac, "BottomLeftPanel/BackButton", "NavigationPanel/ButtonPanel/BoredomButton", "NavigationPanel/ButtonPanel/RangerButton");
        At<Text>(almanac, "Content/InfoPanel/TitleText", "Content/InfoPanel/NameText", "Content/InfoPanel/DescPanel/DescText");
        At<Transform>(almanac, "Content/InfoPanel/UnknownImage");
        At<ScrollRect>(almanac, "Content/ContentPanel");
        // Each of the 36 slots is a button with an Icon image, named by its index so the tests can
        // find it by path.
        for (int i = 0; i < 36; i++)
        {
            At<Image>(almanac, "Content/ContentPanel/Content/" + i + "/Icon");
            At<Button>(almanac, "Content/ContentPanel/Content/" + i);
        }
        almanac.AddComponent<AlmanacMenu>();
        almanac.SetActive(true);
        return almanac;
    }

    public override void Dispose()
    {
        // The scene hook set through Scenes is cleared before the base teardown.
        ForgetScenes();
        base.Dispose();
    }
}
