/*
 * Shows a full-screen colour or sprite overlay whose alpha fades over real time, then optionally
 * loads a scene or runs a callback. Every public static entry point goes through a single
 * instance, built from a Resources prefab on first access, which forwards to the private StartFade
 * and then to the Fade coroutine. The static isFading flag is the shared state. It stays set while
 * the coroutine runs, and while it is set a new start request does nothing. Stop clears it to cut
 * a running fade short without its end actions.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// フェード管理
/// </summary>
public class FadeManager : MonoBehaviour
{
    /// <summary>フェード中かどうか</summary>
    private static bool isFading;

    /// <summary>フェードに使用する画像</summary>
    private Image overlayImage;

    /// <summary>フェード用の色</summary>
    private Color overlayColor;

    /// <summary>FadeManagerのゲームオブジェクト</summary>
    private GameObject fadeObject;

    public delegate void CallBackFunction();

    /// <summary>
    /// Cleared in OnDestroy so that the next access instantiates a fresh prefab instead of
    /// returning a destroyed object.
    /// </summary>
    private static FadeManager instance;

    /// <summary>
    /// インスタンス
    /// </summary>
    /// <remarks>
    /// プロパティの初回アクセス時にUIを生成する
    /// </remarks>
    static FadeManager Instance
    {
        get
        {
            if (instance == null)
            {
                // Awake runs during Instantiate, so the overlay is already wired up and hidden
                // when GetComponent returns.
                GameObject obj = (GameObject)Instantiate(Resources.Load("Prefabs/uGUI/FadeManager"));
                instance = obj.GetComponent<FadeManager>();
            }
            return instance;
        }
    }

    /// <summary>
    /// フェード中かどうか
    /// </summary>
    public static bool IsFading
    {
        get { return FadeManager.isFading; }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    private void Awake()
    {
        fadeObject = gameObject;
        fadeObject.name = "Fade Manager";
        Transform trans = transform;
        overlayImage = trans.Find("OverlayImage").GetComponent<Image>();
        // Because the flag is static, a newly created instance also clears a flag left by a
        // destroyed one.
        isFading = false;
        // 初期は隠しておく
        fadeObject.SetActive(false);
    }

    /// <summary>
    /// フェードを開始する
    /// </summary>
    private void StartFade(bool fadeIn, Color fadeColor, float duration, string nextScene, CallBackFunction func, float fadeInAlpha = -1, float fadeOutAlpha = -1)
    {
        // A request made while a fade runs is dropped, not queued.
        if (!isFading)
        {
            // Clearing the sprite here means callers that want a sprite must assign it after this
            // call, as the sprite overloads do.
            if (overlayImage.sprite != null)
            {
                overlayImage.sprite = null;
            }
            // フェードの設定
            overlayColor = fadeColor;
            // A negative value means the default: the opaque end is 1 and the clear end is 0. A
            // default fade-in therefore runs alpha 0 to 1, and a fade-out runs 1 to 0.
            if (fadeInAlpha < 0.0f) fadeInAlpha = 1.0f;
            if (fadeOutAlpha < 0.0f) fadeOutAlpha = 0.0f;
            // 表示
            fadeObject.SetActive(true);
            // 初期化
            StartCoroutine(Fade(fadeIn, duration, fadeInAlpha, fadeOutAlpha, nextScene, func));
        }
    }

    /// <summary>
    /// フェードを開始する
    /// </summary>
    /// <param name="fadeIn">フェードインならTrue、フェードアウトならFalse</param>
    /// <param name="fadeColor">フェード用の色</param>
    /// <param name="duration">経過時間</param>
    /// <param name="nextScene">次に表示する画面名</param>
    public static void StartFade(bool fadeIn, Color fadeColor, float duration, string nextScene)
    {
        Instance.StartFade(fadeIn, fadeColor, duration, nextScene, null, -1.0f, -1.0f);
    }

    /// <summary>
    /// フェードを開始する（途中でコールバックを呼ぶ）
    /// </summary>
    /// <param name="fadeIn">フェードインならTrue、フェードアウトならFalse</param>
    /// <param name="fadeColor">フェード用の色</param>
    /// <param name="duration">経過時間</param>
    /// <param name="func">フェード終了時に呼ぶコールバック</param>
    public static void StartFade(bool fadeIn, Color fadeColor, float duration, CallBackFunction func)
    {
        Instance.StartFade(fadeIn, fadeColor, duration, null, func, -1.0f, -1.0f);
    }

    /// <summary>
    /// フェードを開始する
    /// </summary>
    public static void StartFade(bool fadeIn, float duration, Sprite overlaySprite)
    {
        // Checked first so that the sprite is not swapped onto an overlay that is already
        // mid-fade.
        if (!isFading)
        {
            Instance.StartFade(fadeIn, Color.white, duration, null, null, -1.0f, -1.0f);
            Instance.overlayImage.sprite = overlaySprite;
        }
    }

    /// <summary>
    /// フェードを開始する(フェードインフェードアウト時間指定可能)
    /// </summary>
    public static void StartFadeIn(float fadeInAlpha, float fadeOutAlpha, float duration, Sprite overlaySprite)
    {
        if (!isFading)
        {
            Instance.StartFade(true, Color.white, duration, null, null, fadeInAlpha, fadeOutAlpha);
            Instance.overlayImage.sprite = overlaySprite;
        }
    }

    /// <summary>
    /// フェードを開始する(フェードインフェードアウト時間指定可能)
    /// </summary>
    public static void StartFadeOut(float fadeInAlpha, float fadeOutAlpha, float duration, Sprite overlaySprite)
    {
        if (!isFading)
        {
            Instance.StartFade(false, Color.white, duration, null, null, fadeInAlpha, fadeOutAlpha);
            Instance.overlayImage.sprite = overlaySprite;
        }
    }   
    
    /// <summary>
    /// フェードを開始する(フェードインフェードアウト時間指定可能)
    /// </summary>
    public static void ResumeFadeOut(float fadeOutAlpha, float duration, Sprite overlaySprite)
    {
        if (!isFading)
        {
            // The argument reads the alpha left by the previous fade before StartFade overwrites
            // overlayColor with white. The fade-out therefore continues from where the overlay
            // stopped, for example 0.6 down to fadeOutAlpha.
            Instance.StartFade(false, Color.white, duration, null, null, Instance.overlayColor.a , fadeOutAlpha);
            instance.overlayImage.sprite = overlaySprite;
        }
    }

    /// <summary>
    /// カメラ空間描画板にする
    /// </summary>
    public static void SetCameraSpaceWindow(Camera worldCamera, float planeDistance)
    {
        // Creates the manager when no fade has made it yet: the victory screen calls this first.
        Canvas canvas = Instance.GetComponent<Canvas>();
        // The canvas is then drawn by worldCamera at planeDistance in front of it.
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = worldCamera;
        canvas.planeDistance = planeDistance;
    }

    /// <summary>
    /// フェード停止
    /// </summary>
    /// <param name="hide">フェード表示を消すかどうか</param>
    public static void Stop(bool hide = false)
    {
        if (isFading)
        {
            // Clearing the flag makes the Fade loop exit on its next frame and skip its end block.
            // No scene load, callback or deactivation happens, and the overlay keeps its current
            // alpha unless hide is true.
            isFading = false;
        }
        if(Instance.overlayImage.sprite != null)
        {
            Instance.overlayImage.sprite = null;
        }
        if (hide)
        {
            Instance.fadeObject.SetActive(false);
        }
    }

    /// <summary>
    /// フェードの実処理
    /// </summary>
    private IEnumerator Fade(bool fadeIn, float duration, float fadeInAlpha, float fadeOutAlpha, string nextScene, CallBackFunction func)
    {
        isFading = true;
        float fromAlpha = ((fadeIn) ? fadeOutAlpha : fadeInAlpha);
        float toAlpha = ((fadeIn) ? fadeInAlpha : fadeOutAlpha);
        // 初期化
        overlayColor.a = fromAlpha;
        overlayImage.color = overlayColor;

        float time = 0;
        // For example, a duration of 2 gives mod 0.5, so after 1 second t is 0.5 and alpha is
        // halfway. A duration of 0 gives infinity, but then the loop is skipped, so alpha stays at
        // fromAlpha and the end actions run at once.
        float mod = 1.0f / duration;

        while (time < duration && isFading)
        {
            // Yielding first shows the starting alpha for one frame. Unscaled time keeps the fade
            // moving while Time.timeScale is 0.
            yield return null;
            time += Time.unscaledDeltaTime;
            float t = time * mod;
            // Lerp clamps t to 1, so the last frame, whose time overshoots duration, lands exactly
            // on toAlpha.
            overlayColor.a = Mathf.Lerp(fromAlpha, toAlpha, t);
            overlayImage.color = overlayColor;
        }

        // ポーズなどで終了しなかった時は終了する
        if (isFading)
        {
            isFading = false;
            // フェードアウトの時はスプライトを消す
            if (!fadeIn && overlayImage.sprite != null)
            {
                overlayImage.sprite = null;
            }
            // 次のシーンに変更
            if (nextScene != null)
            {
                Application.LoadLevel(nextScene);
            }
            else if (func != null)
            {
                func();
            }
            // フェードアウトの時は非アクティブにする
            if (!fadeIn)
            {
                // Fade-ins leave the overlay visible at toAlpha. Only fade-outs hide it, after the
                // scene load or callback.
                fadeObject.SetActive(false);
            }
        }
    }

    void OnDestroy()
    {
        instance = null;
    }
}
