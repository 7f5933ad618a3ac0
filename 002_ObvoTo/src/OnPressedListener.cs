/*
 * Turns pointer events into a pressed and released pair of events. OnPressed fires when the
 * pointer goes down, and again when it comes back over the object while still held. OnExit fires
 * when the pointer leaves or is released. The pressed flag records that the button is held, and
 * the enter flag that the pointer is over it, so neither event fires twice in a row.
 */
using ObvoTo.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class OnPressedListener : MonoBehaviour, IPointerDownHandler,
        IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler
{
    public UnityEvent OnPressed;
    public UnityEvent OnExit;

    private bool pressed;
    private bool enter;

    /// <summary>
    /// If the object is turned off while held over it, OnExit fires so listeners do not stay in a
    /// pressed state, and both flags reset.
    /// </summary>
    private void OnDisable()
    {
        if (enter)
            OnExit.Invoke();
        pressed = false;
        enter = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!pressed)
        {
            pressed = true;
            // A press counts as entering, so OnPressed fires at once on pointer down.
            OnPointerEnter(eventData);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (pressed)
        {
            OnPointerExit(eventData);
            pressed = false;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (pressed && !enter)
        {
            enter = true;
            OnPressed.Invoke();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (pressed && enter)
        {
            enter = false;
            OnExit.Invoke();
        }
    }
}
