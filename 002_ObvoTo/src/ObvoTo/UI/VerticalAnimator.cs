/*
 * Slides a RectTransform, or each of its children, up or down between a recorded rest height and
 * an off-screen height from UIHelper.GetExitY, starting items enterDelay apart. Start reads the
 * parent Canvas to get a scale modifier and to choose overlay or world-camera exit maths. It then
 * runs a coroutine, one frame late when DelayedStart is set, that records rest heights through
 * UpdatePosition and can park items off-screen. Enter reactivates objects, stops a stored exit
 * routine and runs CEnter; Exit and ExitNoDisable run CExit, which can deactivate the object at
 * the end. Both coroutines wait until rest heights exist, and Animating is true while either runs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace ObvoTo.UI {
    public class VerticalAnimator : MonoBehaviour {
        
        /// <summary>
        /// Tween length for each item, and also the final wait after the last item starts, on both
        /// enter and exit.
        /// </summary>
        [SerializeField]
        float enterDuration = 0.3f;

        /// <summary>
        /// Gap between starting one item's tween and the next, used for both enter and exit.
        /// </summary>
        [SerializeField]
        float enterDelay = 0.2f;

        /// <summary>
        /// Passed to GetExitY to pick the exit side, and it also sets the order: true enters first
        /// to last and exits last to first, while false reverses both.
        /// </summary>
        [SerializeField]
        bool exitToBottom = true;

        /// <summary>
        /// Read only when rTransforms is first built, and only counts when there is more than one
        /// child.
        /// </summary>
        [SerializeField]
        bool animateChildren;
        
        [SerializeField]
        bool hideOnStart;
        
        /// <summary>
        /// 1 / canvas.scaleFactor, so a scale factor of 2 gives 0.5; without a canvas it is
        /// UIHelper.ScreenWidthMod.
        /// </summary>
        float screenMod;

        /// <summary>
        /// Set only for a canvas that is not ScreenSpaceOverlay, and then used for exit positions.
        /// </summary>
        Camera worldCamera;

        /// <summary>
        /// bounce goes to MoveVertical only on enter; exit moves always pass false.
        /// </summary>
        bool delayedStart, overlay = true, bounce = true;
        bool animating;
        /// <summary>
        /// Stored so Enter can stop an exit that is still running.
        /// </summary>
        IEnumerator exitRoutine;
        /// <summary>
        /// rTransforms[i] and yTransforms[i] pair each animated transform with its rest y.
        /// </summary>
        RectTransform[] rTransforms;
        float[] yTransforms;
        Vector2[] pos;
        RectTransform rectTransform;

        /// <summary>
        /// Takes effect only if set before Start, which is when CStart reads it.
        /// </summary>
        public bool DelayedStart {
            set {
                delayedStart = value;
            }
        }

        public bool Animating {
            get {
                return animating;
            }
        }

        public float EnterDuration {
            get {
                return enterDuration;
            }
            set {
                enterDuration = value;
            }
        }

        public float EnterDelay {
            get {
                return enterDelay;
            }
            set {
                enterDelay = value;
            }
        }

        public bool ExitToBottom {
            set {
                exitToBottom = value;
            }
        }

        public bool AnimateChildren {
            set {
                animateChildren = value;
            }
        }

        public bool Bounce {
            set {
                bounce = value;
            }
        }

        void Awake() {
            rectTransform = GetComponent<RectTransform>(); // Chache manual
        }

        void Start() {
            Canvas canvas = GetComponentInParent<Canvas>();
            if (canvas == null) {
                screenMod = UIHelper.ScreenWidthMod;
                overlay = true;
            } else {
                screenMod = 1f / canvas.scaleFactor;
                overlay = canvas.renderMode == RenderMode.ScreenSpaceOverlay;
                if (!overlay)
                    worldCamera = canvas.worldCamera;
            }
            
            StartCoroutine(CStart());
        }

        /// <summary>
        /// Waiting one frame when delayedStart is set lets layout settle before rest heights are
        /// recorded.
        /// </summary>
        IEnumerator CStart() {
            if (delayedStart)
                yield return null;
            
            Init();
        }
        
        /// <summary>
        /// After this, rTransforms is non-null, which is what CEnter and CExit poll for.
        /// </summary>
        void Init() {
            if (rTransforms == null)
                UpdatePosition();
            
            if (hideOnStart) {
                foreach (RectTransform rt in rTransforms) {
                    Vector2 r = rt.anchoredPosition;
                    r.y = GetExitPos(rt);
                    rt.anchoredPosition = r;
                }
            }
        }
        
        float GetExitPos(RectTransform rt) {
            if (overlay)
                return UIHelper.GetExitY(rt, screenMod, exitToBottom);
            return UIHelper.GetExitY(rt, screenMod, exitToBottom, worldCamera);
        } 
        
        /// <summary>
        /// Builds the item list once, from sibling order, or from this transform alone. Later calls
        /// only refresh the rest heights, so call it after moving items into their rest layout.
        /// With animateChildren and 3 children, both arrays hold 3 entries; with 1 child they hold
        /// only this transform.
        /// </summary>
        public void UpdatePosition() {
            if (rTransforms == null) {
                int childCount = rectTransform.childCount;
                
                bool animateList = animateChildren && (childCount > 1);
                
                yTransforms = new float[animateList ? childCount : 1];
                rTransforms = new RectTransform[yTransforms.Length];
                
                if (animateList) {
                    int x = 0;
                    foreach (RectTransform rt in rectTransform)
                        rTransforms[x++] = rt;
                } else
                    rTransforms[0] = rectTransform;
            }
            
            for (int i = rTransforms.Length; i-- > 0;)
                yTransforms[i] = rTransforms[i].anchoredPosition.y;            
        }
        
        /// <summary>
        /// Reactivation comes first because coroutines cannot start on an inactive GameObject.
        /// </summary>
        public void Enter() {
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            if (rTransforms != null)
                foreach (RectTransform rt in rTransforms)
                    if (!rt.gameObject.activeSelf)
                        rt.gameObject.SetActive(true);
            if (exitRoutine != null)
                StopCoroutine(exitRoutine);
            exitRoutine = null;
            StartCoroutine(CEnter());
        }
        
        public void Exit() {
            // The activeSelf check avoids starting a coroutine on an inactive object.
            if (gameObject.activeSelf) { // Kalau aktif baru exit
                exitRoutine = CExit(true);
                StartCoroutine(exitRoutine);
            }
        }
        
        public void ExitNoDisable() {
            if (gameObject.activeSelf) { // Kalau aktif baru exit
                exitRoutine = CExit(false);
                StartCoroutine(exitRoutine);
            }
        }
        
        /// <summary>
        /// Example: with 3 items, duration 0.3 and delay 0.2, tweens start at 0, 0.2 and 0.4, and
        /// Animating clears after about 0.7 seconds.
        /// </summary>
        IEnumerator CEnter() {
            animating = true;
            
            // Covers Enter being called before CStart has run Init.
            while (rTransforms == null) // Init dulu!
                yield return null;
            
            int n = rTransforms.Length;
            
            if (exitToBottom) {
                int iLast = n - 1;
                for (int i = 0; i < n; i++) {
                    RectTransform rt = rTransforms[i];
                    UIHelper.MoveVertical(rt, yTransforms[i], enterDuration, bounce);
                    if (i < iLast)
                        yield return StartCoroutine(UIHelper.WaitFor(enterDelay));
                }
            } else {
                for (int i = n; i-- > 0;) { // Animasi dari last ke first
                    RectTransform rt = rTransforms[i];
                    UIHelper.MoveVertical(rt, yTransforms[i], enterDuration, bounce);
                    if (i > 0)
                        yield return StartCoroutine(UIHelper.WaitFor(enterDelay));
                }
            }
            
            // Lets the last-started tween finish before Animating goes false.
            yield return StartCoroutine(UIHelper.WaitFor(enterDuration));

            animating = false;
        }
        
        /// <summary>
        /// Mirrors CEnter's timing, but in the opposite order and without bounce.
        /// </summary>
        IEnumerator CExit(bool disableOnFinish) {
            animating = true;
            
            while (rTransforms == null) // Init dulu!
                yield return null;
            
            int n = rTransforms.Length;
            
            if (exitToBottom) {
                for (int i = n; i-- > 0;) { // Animasi dari last ke first
                    RectTransform rt = rTransforms[i];
                    Exit(rt);
                    if (i > 0)
                        yield return StartCoroutine(UIHelper.WaitFor(enterDelay));
                }
            } else {
                int iLast = n - 1;
                for (int i = 0; i < n; i++) {
                    RectTransform rt = rTransforms[i];
                    Exit(rt);
                    if (i < iLast)
                        yield return StartCoroutine(UIHelper.WaitFor(enterDelay));
                }
            }
            yield return StartCoroutine(UIHelper.WaitFor(enterDuration));

            animating = false;
            // Deactivating also fires OnDisable, which clears animating again.
            if (disableOnFinish)
                gameObject.SetActive(false);
        }
        
        void Exit(RectTransform rt) {
            float exitY = GetExitPos(rt);
            UIHelper.MoveVertical(rt, exitY, enterDuration, false);
        }
        
        /// <summary>
        /// Snaps every item to its rest height and activates it. It reads rTransforms, so
        /// UpdatePosition must already have built it.
        /// </summary>
        public void EnterNoAnim() {
            for (int i = rTransforms.Length; i-- > 0;) {
                RectTransform rt = rTransforms[i];
                Vector2 p = rt.anchoredPosition;
                p.y = yTransforms[i];
                rt.anchoredPosition = p;
                GameObject go = rt.gameObject;
                if (!go.activeSelf)
                    go.SetActive(true);
            }
        }
        
        /// <summary>
        /// Snaps every item off-screen and deactivates it. When only this transform is listed, that
        /// deactivates this object itself.
        /// </summary>
        public void ExitNoAnim() {
            for (int i = rTransforms.Length; i-- > 0;) {
                RectTransform rt = rTransforms[i];
                Vector2 p = rt.anchoredPosition;
                p.y = GetExitPos(rt);
                rt.anchoredPosition = p;
                GameObject go = rt.gameObject;
                if (go.activeSelf)
                    go.SetActive(false);
            }
        }
        
        /// <summary>
        /// Unity stops coroutines on disable, so a running tween would otherwise leave the flag
        /// stuck at true.
        /// </summary>
        void OnDisable() {
            animating = false;
        }
    }
}
