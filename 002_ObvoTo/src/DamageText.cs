/*
 * Shows a floating damage number on a UI Text: it places the number at a screen position or over a
 * world object, grows and shrinks it, drifts it upward, fades it out and then deactivates its
 * GameObject. Each Show call runs one CShow sequence, which drives the CResize and CMoveUp
 * coroutines in parallel. The camera and the canvas scale are shared statically by every instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[RequireComponent (typeof (Text))]
public class DamageText : MonoBehaviour {
    private const float focusSpeed = 20f;
    private const float normalSpeed = 70f;
    private static Camera mainCamera;
    private GameObject obj;
    private RectTransform rt;
    private Text text;
    private int focusSize = 40;
    private int normalSize = 26;

    /// <summary>
    /// Negative until the first target-based Show stores the reciprocal of that canvas's
    /// scaleFactor; every instance reuses it afterwards.
    /// </summary>
    private static float inverseScale = -1f;

    public static Camera MainCamera {
        set {
            mainCamera = value;
        }
    }

    public bool Visible {
        get {
            return obj.activeSelf;
        }
        set {
            obj.SetActive (value);
        }
    }

    public bool ShowText {
        get {
            return text.enabled;
        }
        set {
            text.enabled = value;
        }
    }

    public Color TextColor {
        get {
            return text.color;
        }
        set {
            text.color = value;
        }
    }

    public int FocusSize {
        get {
            return focusSize;
        }
    }

    public int NormalSize {
        get {
            return normalSize;
        }
    }

    private void Awake () {
        obj = gameObject;
        rt = GetComponent<RectTransform> ();
        text = GetComponent<Text> ();
    }

    /// <summary>
    /// Turns screen pixels into canvas units, e.g. a scaleFactor of 2 maps screen point (800, 600)
    /// to (400, 300).
    /// </summary>
    private Vector2 GetScreenPos (Vector3 worldPos) {
        Vector2 worldPosPoint = mainCamera.WorldToScreenPoint (worldPos);
        worldPosPoint *= inverseScale;

        return worldPosPoint;
    }

    public void SetSize (int focusSize, int normalSize) {
        this.focusSize = focusSize;
        this.normalSize = normalSize;
    }

    /// <summary>
    /// A repeated Show on a visible text stops the running animation and restarts it from normal
    /// size. Activation must come before StartCoroutine, since an inactive object cannot run
    /// coroutines.
    /// </summary>
    public void Show (Vector2 screenPos, int damage) {
        if (Visible) {
            StopAllCoroutines ();
        }
        else {
            Visible = true;
        }

        rt.anchoredPosition = screenPos;
        // Moving the text to the end of its parent's children draws the newest number above older
        // ones.
        rt.SetAsLastSibling ();
        text.text = damage.ToString ();

        StartCoroutine (CShow ());
    }

    /// <summary>
    /// Needs a camera, which is taken from Camera.main if none was assigned, and recomputes the
    /// text's position from the target every frame so it follows a moving object.
    /// </summary>
    public void Show (Transform target, int damage) {
        if (mainCamera == null) {
            mainCamera = Camera.main;
        }

        if (Visible) {
            StopAllCoroutines ();
        }
        else {
            Visible = true;
        }

        if (inverseScale < 0) {
            inverseScale = 1f / text.canvas.scaleFactor;
        }
        rt.anchoredPosition = GetScreenPos (target.position);
        rt.SetAsLastSibling ();
        text.text = damage.ToString ();

        StartCoroutine (CShow (target));
    }

    private IEnumerator CShow () {
        text.fontSize = normalSize;
        text.CrossFadeAlpha (1f, 0f, false);
        // The move runs alongside the resize: a short rise while growing to focusSize, then a 0.9
        // s rise that outlasts the 0.45 s shrink and continues into the 0.5 s fade.
        StartCoroutine (CMoveUp (focusSpeed, 0.05f));
        yield return StartCoroutine (CResize (focusSize, 0.05f));

        StartCoroutine (CMoveUp (normalSpeed, 0.9f));
        yield return StartCoroutine (CResize (normalSize, 0.45f));

        text.CrossFadeAlpha (0, 0.5f, false);
        yield return new WaitForSeconds (0.5f);

        Visible = false;
    }

    private IEnumerator CShow (Transform target) {
        text.fontSize = normalSize;
        text.CrossFadeAlpha (1f, 0f, false);
        StartCoroutine (CMoveUp (target, focusSpeed, 0.05f));
        yield return StartCoroutine (CResize (focusSize, 0.05f));

        StartCoroutine (CMoveUp (target, normalSpeed, 0.9f));
        yield return StartCoroutine (CResize (normalSize, 0.45f));

        text.CrossFadeAlpha (0, 0.5f, false);
        yield return new WaitForSeconds (0.5f);

        Visible = false;
    }

    /// <summary>
    /// On the last frame r can exceed 1, but Mathf.Lerp clamps it, so the size ends exactly at
    /// endSize. The int cast truncates the steps in between.
    /// </summary>
    private IEnumerator CResize (float endSize, float dur) {
        float startSize = text.fontSize;
        float mod = 1f / dur;
        float t = 0;
        while (t < dur) {
            yield return null;
            t += Time.deltaTime;
            float r = t * mod;

            text.fontSize = (int)Mathf.Lerp (startSize, endSize, r);
        }
    }

    /// <summary>
    /// Moves the text relative to where it already is, so the fixed screen position drifts upward.
    /// </summary>
    private IEnumerator CMoveUp (float speed, float dur) {
        float t = 0;
        while (t < dur) {
            yield return null;
            float dt = Time.deltaTime;
            t += dt;

            Vector2 pos = rt.anchoredPosition;
            pos.y += speed * dt;
            rt.anchoredPosition = pos;
        }
    }

    /// <summary>
    /// The offset is rebuilt from the target's current screen position and the total time elapsed.
    /// For example, 0.5 s into the 70-unit phase puts the text 35 units above the target.
    /// </summary>
    private IEnumerator CMoveUp (Transform target, float speed, float dur) {
        float t = 0;
        while (t < dur) {
            yield return null;
            float dt = Time.deltaTime;
            t += dt;

            Vector2 pos = GetScreenPos (target.position);
            pos.y += speed * t;
            rt.anchoredPosition = pos;
        }
    }
}
