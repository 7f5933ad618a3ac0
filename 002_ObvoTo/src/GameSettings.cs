/*
 * Persists player options in PlayerPrefs, with each public property reading or writing one key
 * through typed helpers. A getter falls back to its own default when the key is absent and never
 * writes that default back. Setters change the stored value, and Save flushes pending PlayerPrefs
 * changes to disk.
 */
using UnityEngine;

public static class GameSettings
{
    /// <summary>
    /// These strings identify the stored values. If one is changed, previously saved data under the
    /// old string is no longer read, and the getter returns its default again.
    /// </summary>
    private const string KEY_BGM        = "BGM";
    private const string KEY_SFX        = "SFX";
    private const string KEY_BGMVOLUME  = "BGMVOL";
    private const string KEY_SFXVOLUME  = "SFXVOL";
    private const string KEY_TUTORIAL   = "TUTORIAL";
    private const string KEY_ENEMYHP    = "ENEMYHP";
    private const string KEY_DAMAGETEXT = "DAMAGETEXT";
    private const string KEY_COMICBALLOON = "COMICBALOON";
    private const string KEY_SHOWNEWSP       = "NEWSP";//スペシャルミッション
    private const string KEY_SHOWNEWACHIEVEMENT = "NEWACHIEVEMENT";//実績
    private const string KEY_NEWALMANAC = "NEWALMANAC";//図鑑
    private const string KEY_AUTOAIM = "AUTOAIM";//オートエイム
    private const string KEY_VA = "VA";//キャラボイス
    private const string KEY_VAVOLUME = "VAVOLUME";//キャラボイス
    private const string KEY_NOTIFICATION = "NOTIFICATION";//通知

    // 保存する値の型は int, float, string に限られるので bool は int に変換する

    private static bool GetBool(string key, bool defaultVal)
    {
        // The default is mapped to 1 or 0 so that a missing key reads back as defaultVal.
        int defaultValInt = (defaultVal) ? (1) : (0);
        // Any nonzero stored int counts as true, not just 1.
        return (0 != PlayerPrefs.GetInt(key, defaultValInt));
    }

    private static int GetInt(string key, int defaultValue = 0)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    private static void SetBool(string key, bool value)
    {
        // False is stored as 0, so it reads back false even for options whose default is true.
        PlayerPrefs.SetInt(key, (value) ? (1) : (0));
    }

    private static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    public static bool Bgm
    {
        get { return GetBool(KEY_BGM, true); }
        set { SetBool(KEY_BGM, value); }
    }

    public static bool Sfx
    {
        get { return GetBool(KEY_SFX, true); }
        set { SetBool(KEY_SFX, value); }
    }

    public static int BgmVolume
    {
        // 現在のBGMのデフォルト音量は0.7(7が外部表示最大値)なので
        // デフォルト値は7
        get { return GetInt(KEY_BGMVOLUME, 7); }
        // Any int is stored without clamping, so keeping the volume within the displayed range is
        // up to the caller; the same holds for the other volume setters.
        set { SetInt(KEY_BGMVOLUME, value); }
    }

    public static int SfxVolume
    {
        // 現在のSEのデフォルト音量は1(10が外部表示最大値)なので
        // デフォルト値は5とする
        get { return GetInt(KEY_SFXVOLUME, 5); }
        set { SetInt(KEY_SFXVOLUME, value); }
    }

    public static bool TutorialFinished
    {
        get { return GetBool(KEY_TUTORIAL, false); }
        set { SetBool(KEY_TUTORIAL, value); }
    }

    public static bool EnemyHP
    {
        get { return GetBool(KEY_ENEMYHP, true); }
        set { SetBool(KEY_ENEMYHP, value); }
    }

    public static bool DamageText
    {
        get { return GetBool(KEY_DAMAGETEXT, true); }
        set { SetBool(KEY_DAMAGETEXT, value); }
    }

    public static bool ComicBalloon
    {
        get { return GetBool(KEY_COMICBALLOON, true); }
        set { SetBool(KEY_COMICBALLOON, value); }
    }

    /// <summary>
    /// スペシャルミッション用new
    /// </summary>
    public static bool ShowNewSP
    {
        // The three "new" flags default to false, so nothing is marked until a setter turns a flag
        // on.
        get { return GetBool(KEY_SHOWNEWSP, false); }
        set { SetBool(KEY_SHOWNEWSP, value); }
    }

    /// <summary>
    /// 実績用new
    /// </summary>
    public static bool ShowNewAchievement
    {
        get { return GetBool(KEY_SHOWNEWACHIEVEMENT, false); }
        set { SetBool(KEY_SHOWNEWACHIEVEMENT, value); }
    }

    /// <summary>
    /// 図鑑用new
    /// </summary>
    public static bool NewAlmanac
    {
        get { return GetBool(KEY_NEWALMANAC, false); }
        set { SetBool(KEY_NEWALMANAC, value); }
    }

    /// <summary>
    /// オートエイム
    /// </summary>
    public static bool AutoAim
    {
        get { return GetBool(KEY_AUTOAIM, true); }
        set { SetBool(KEY_AUTOAIM, value); }
    }

    /// <summary>
    /// VA
    /// </summary>
    public static bool VA
    {
        get { return GetBool(KEY_VA, true); }
        set { SetBool(KEY_VA, value); }
    }

    public static int VAVolume
    {
        // 現在のボイスのデフォルト音量は0.5(5が外部表示最大値)なので
        // デフォルト値は3
        get { return GetInt(KEY_VAVOLUME, 3); }
        set { SetInt(KEY_VAVOLUME, value); }
    }

    /// <summary>
    /// 通知
    /// </summary>
    public static bool Notification
    {
        get { return GetBool(KEY_NOTIFICATION, true); }
        set { SetBool(KEY_NOTIFICATION, value); }
    }


    /// <summary>
    /// Without this call, PlayerPrefs writes to disk on its own schedule, such as when the
    /// application quits.
    /// </summary>
    public static void Save()
    {
        PlayerPrefs.Save();
    }
}
