/*
 * Moves this object every frame to the world point under the screen position held in
 * targetScreenPos, using the main camera. The z of that position sets the distance from the
 * camera. The Target setter turns the component on or off depending on whether a target is set.
 */
using UnityEngine;

public class RelativeObject : MonoBehaviour {
    [SerializeField] private RectTransform targetTransform;

    private Transform objectTransform;
    Camera cam;
    public Vector3 targetScreenPos;
    public float targetZ;

    public RectTransform Target
    {
        set
        {
            targetTransform = value;
            if (targetTransform == null)
                enabled = false;
            else
                enabled = true;
        }
    }

    private Vector3 Position
    {
        get { return objectTransform.position; }
        set { objectTransform.position = value; }
    }

    private void Awake()
    {
        objectTransform = GetComponent<Transform>();
    }

    private void Start()
    {
        cam = Camera.main;
        // Sends the serialized target through the setter so the component starts disabled when no
        // target is assigned.
        Target = targetTransform;
    }

    /// <summary>
    /// Sums, for each ancestor up to the one below the root, the child's anchoredPosition plus its
    /// anchorMin scaled by the parent's size. For example, anchoredPosition (10, 0), anchorMin
    /// (0.5, 0.5) and a 200 by 100 parent add (110, 50).
    /// </summary>
    Vector2 GetUIPos(RectTransform rt)
    {
        Vector2 pos = Vector2.zero;
        for (RectTransform r = rt.parent as RectTransform; 
            r.parent!=null; 
            r = r.parent as RectTransform)
        {
            pos += rt.anchoredPosition;
            Rect rtRect = r.rect;
            Vector2 anchorPosition = rt.anchorMin;
            anchorPosition.x *= rtRect.width;
            anchorPosition.y *= rtRect.height;
            pos += anchorPosition;
            rt = r;
        }
        return pos;
    }

    private void Update()
    {
        Vector3 screenPos = targetScreenPos;
        Vector3 worldPos = cam.ScreenToWorldPoint(screenPos);
        Debug.Log(worldPos+" "+screenPos);
        Position = worldPos;
    }
}
