/*
 * Animates a title bar off and back on through its HorizontalAnimator when the title changes.
 * Awake records the resting x, and Enter and Exit compare against it, so each one only animates
 * when the panel is not already at that end.
 */
using UnityEngine;
using System.Collections;
using ObvoTo.UI;
using UnityEngine.UI;

[RequireComponent(typeof(HorizontalAnimator))]
public class TitlePanel : MonoBehaviour
{
    private float x;

    private RectTransform rectTransform;
    private Text titleText;
    private HorizontalAnimator animator;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        titleText = rectTransform.Find("Text").GetComponent<Text>();
        animator = GetComponent<HorizontalAnimator>();

        x = rectTransform.anchoredPosition.x;
    }

    public void Enter()
    {
        if (rectTransform.anchoredPosition.x != x)
        {
            animator.Enter();
        }
    }

    public void Exit()
    {
        if (rectTransform.anchoredPosition.x == x)
        {
            animator.ExitNoDisable();
        }
    }

    public void SetTitle(string title)
    {
        StartCoroutine(CSetTitle(title));
    }

    /// <summary>
    /// Waits for the exit animation to finish so the text changes while the panel is away, then
    /// waits the animator's EnterDelay before entering again.
    /// </summary>
    private IEnumerator CSetTitle(string title)
    {
        Exit();

        while (animator.Animating)
        {
            yield return null;
        }
        titleText.text = title;
        yield return StartCoroutine(UIHelper.WaitFor(animator.EnterDelay));
        Enter();
    }
}
