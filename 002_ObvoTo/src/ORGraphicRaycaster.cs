/*
 * UI raycaster that, for screen-space overlay or camera canvases, ranks hits by the canvas's
 * sortingOrder. Canvases in any other render mode keep the base priority.
 */
using UnityEngine;
using UnityEngine.UI;

public class ORGraphicRaycaster : GraphicRaycaster
{
    public override int sortOrderPriority
    {
        get
        {
            if (canvas.renderMode == RenderMode.ScreenSpaceOverlay || canvas.renderMode == RenderMode.ScreenSpaceCamera)
            {
                return canvas.sortingOrder;
            }
            return base.sortOrderPriority;
        }
    }

    private Canvas canvas;

    protected override void Awake()
    {
        // Reads the Canvas on this same object, which the priority getter then relies on.
        canvas = GetComponent<Canvas>();
    }
}
