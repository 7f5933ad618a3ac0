/*
 * Shows and hides the navigation panel in two steps. On enter the panel first slides in vertically
 * and then its child buttons slide in horizontally. On exit the buttons leave first, then the
 * panel.
 */
using UnityEngine;
using System.Collections;
using ObvoTo.UI;

[RequireComponent(typeof(VerticalAnimator))]
public class NavigationPanel : MonoBehaviour {
    private VerticalAnimator panelAnimator;
    private HorizontalAnimator buttonAnimator;

    private void Awake()
    {
        panelAnimator = GetComponent<VerticalAnimator>();
        buttonAnimator = GetComponentInChildren<HorizontalAnimator>();
    }

    /// <summary>
    /// The object is activated first because a coroutine can only start on an active object.
    /// </summary>
    public void Enter()
    {
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        StartCoroutine(CEnter());
    }

    /// <summary>
    /// Does nothing when the object is inactive, since the coroutine could not start there.
    /// </summary>
    public void Exit()
    {
        if (gameObject.activeSelf)
            StartCoroutine(CExit());
    }

    /// <summary>
    /// Hides only the panel animator at once; the child buttons' animator is not called.
    /// </summary>
    public void ExitNoAnim()
    {
        panelAnimator.ExitNoAnim();
    }

    private IEnumerator CEnter()
    {
        panelAnimator.Enter();
        while (panelAnimator.Animating)
            yield return null;
        buttonAnimator.Enter();
    }

    private IEnumerator CExit()
    {
        buttonAnimator.Exit();
        while (buttonAnimator.Animating)
            yield return null;
        panelAnimator.Exit();
    }
}
