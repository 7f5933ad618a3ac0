/*
 * Base behavior for popup windows built on a Window component. Awake caches parts, records the
 * start position and full size from the layout, routes the close button to Close and deactivates
 * the object, so a window stays hidden until activated. Each activation resets the position and
 * runs CEnter, which grows the width from zero and then the height from the title bar size before
 * showing the content. Close slides the window down and then raises WindowClosed, whose first
 * handler hides the window.
 */
using System.Collections;
using ObvoTo.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Window))]
class ORWindow : MonoBehaviour
{
    // Minimum height is the height of the title bar
    private const int MIN_HEIGHT = 244;

    private Window window;
    private RectTransform windowTransform;
    private Button closeButton;

    private Vector2 startPos;
    private float width, height;
    private float exitDur = 0.1f;

    private event UnityAction WindowClosed;

    protected RectTransform WindowTransform
    {
        get { return windowTransform; }
    }

    protected Button CloseButton
    {
        get { return closeButton; }
    }

    public string Title
    {
        get { return window.Title; }
        set { window.Title = value; }
    }

    public void SetParent(Transform parent)
    {
        window.SetParent(parent);
    }

    public virtual bool IsVisible
    {
        get { return window.IsVisible; }
    }

    protected virtual void Awake()
    {
        window = GetComponent<Window>();
        windowTransform = GetComponent<RectTransform>();

        closeButton = windowTransform.Find("CloseButton").GetComponent<Button>();

        // Assigned rather than added, so hiding the window is the first handler and listeners
        // added later run after it.
        WindowClosed = () => window.SetVisible(false);
        closeButton.onClick.AddListener(Close);

        startPos = windowTransform.anchoredPosition;

        var rect = windowTransform.rect;
        width = rect.width;
        height = rect.height;

        gameObject.SetActive(false);
    }

    protected void OnEnable()
    {
        windowTransform.anchoredPosition = startPos;
        StartCoroutine(CEnter());
    }

    protected virtual void OnDisable()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    protected T GetContent<T>(string path) where T : Component
    {
        return window.GetContent<T>(path);
    }

    protected Transform GetContentTransform()
    {
        return window.GetContentTransform();
    }

    protected virtual IEnumerator CEnter()
    {
        window.ShowContent(false);

        var w = 0f;
        var h = (float)MIN_HEIGHT;
        window.SetSize(w, h);
        var elapsedTime = 0f;

        // Width grows at 2000 units per second, so an 800-wide window takes 0.4 s; height does the
        // same. Mathf.Lerp clamps r, so the last step lands exactly on the full size.
        var dur = width / 2000f;
        var mod = 1 / dur;
        while (elapsedTime < dur)
        {
            yield return null;
            elapsedTime += UIHelper.DeltaTime;
            var r = elapsedTime * mod;

            w = Mathf.Lerp(0, width, r);
            window.SetWidth(w);
        }

        elapsedTime = 0;
        dur = height / 2000f;
        mod = 1 / dur;
        while (elapsedTime < dur)
        {
            yield return null;
            elapsedTime += UIHelper.DeltaTime;
            var r = elapsedTime * mod;

            h = Mathf.Lerp(MIN_HEIGHT, height, r);
            window.SetHeight(h);
        }

        window.ShowContent(true);
    }

    public virtual void SetVisible(bool visible)
    {
        window.SetVisible(visible);
    }

    public void AddWindowClosedListener(UnityAction listener)
    {
        WindowClosed += listener;
    }

    public void RemoveWindowClosedListener(UnityAction listener)
    {
        WindowClosed -= listener;
    }

    public virtual void Close()
    {
        // Stops an entry animation still running, and any subclass coroutine, before the exit
        // starts.
        StopAllCoroutines();
        StartCoroutine(CExit());
    }

    protected float ExitDur
    {
        get { return exitDur; }
    }

    protected IEnumerator CExit()
    {
        // Moves the window 480 units below its start over exitDur, then puts it back so the next
        // opening starts from the same place.
        var yExit = startPos.y - 480;
        yield return StartCoroutine(UIHelper.CMoveVertical(windowTransform, yExit, exitDur));

        windowTransform.anchoredPosition = startPos;
        WindowClosed();
    }
}
