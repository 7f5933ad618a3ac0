/*
 * Slides a RectTransform, or each of its direct children, horizontally between a recorded home x
 * and an off-screen x from UIHelper.GetExitX. Start reads the canvas scale and render mode. Init
 * then records the home positions and can park everything off-screen; it runs one frame later if
 * DelayedStart was set. Enter and Exit start the moves one after another with EnterDelay between
 * them. The animating flag rejects new calls until the whole sequence, plus one EnterDuration, has
 * passed.
 */
using System.Collections;
using UnityEngine;

namespace ObvoTo.UI {

	[RequireComponent(typeof(RectTransform))]
	public class HorizontalAnimator : MonoBehaviour {
		
		[SerializeField]
		private float enterDuration = 0.2f;
		
		[SerializeField]
		private float enterDelay = 0.1f;
		
		[SerializeField]
		private bool exitToRight;
		
		[SerializeField]
		private bool animateChildren;
		
		[SerializeField]
		private bool hideOnStart;
		
		private bool overlay = true;
		private bool bounce = true;
		
		/// <summary>
		/// screenMod stays 0 and overlay stays true when no parent Canvas is found.
		/// </summary>
		private float screenMod;
		private Camera worldCamera;
		
		private bool delayedStart;
		private bool animating;
		
		private RectTransform[] rTransforms;
		private float[] xTransforms;
		private Vector2[] pos;
		
		private RectTransform rectTransform;
		
		public bool DelayedStart {
			set { delayedStart = value;	}
		}

		public bool Animating {
			get { return animating; }
		}

		public float EnterDuration {
			get { return enterDuration; }
			set { enterDuration = value; }
		}
		
		public float EnterDelay {
			get { return enterDelay; }
			set { enterDelay = value; }
		}
		
		public bool ExitToRight {
			set { exitToRight = value; }
		}
		
		public bool AnimateChildren {
			set { animateChildren = value; }
		}
		
		public bool HideOnStart {
			set { hideOnStart = value; }
		}
		
		public bool Bounce {
			set { bounce = value; }
		}
		
		void Awake () {
			rectTransform = GetComponent<RectTransform> ();
		}
		
		void Start () {
			Canvas canvas = GetComponentInParent<Canvas> ();
			if (canvas != null) {
				screenMod = 1f / canvas.scaleFactor;
				// Only non-overlay canvases pass their camera to the exit-position calculation.
				overlay = canvas.renderMode == RenderMode.ScreenSpaceOverlay;
				if (!overlay) {
					worldCamera = canvas.worldCamera;
				}
			}

			StartCoroutine (CStart ());
		}
		
		private IEnumerator CStart () {
			if (delayedStart) yield return null;
			Init ();
		}
		
		private void Init () {
			// Home positions are recorded here only if UpdatePosition has not already been called.
			if (rTransforms == null) UpdatePosition ();
			
			if (hideOnStart) {
				foreach (RectTransform rectT in rTransforms) {
					Vector2 pos = rectT.anchoredPosition;
					pos.x = GetExitPos (rectT);
					rectT.anchoredPosition = pos;
				}
			}
		}
		
		private float GetExitPos (RectTransform rt) {
			if (overlay) {
				return UIHelper.GetExitX (rt, screenMod, exitToRight);
			} else {
				return UIHelper.GetExitX (rt, screenMod, exitToRight, worldCamera);
			}
		}
		
		public void UpdatePosition () {
			if (rTransforms == null) {
				int childCount = rectTransform.childCount;
				bool children = animateChildren && childCount > 0;
				
				// Children are used only when animateChildren is set and there are any; otherwise
				// the object itself is the single animated element.
				xTransforms = new float[children ? childCount : 1];
				rTransforms = new RectTransform[xTransforms.Length];
				
				if (children) {
					int i = 0;
					foreach (RectTransform rt in rectTransform) {
						rTransforms[i++] = rt;
					}
				} else {
					rTransforms[0] = rectTransform;
				}
			}

		
			int iMax = rTransforms.Length;
			for (int i = 0; i < iMax; i++) {
                if (name.Contains ("Boss")) {
                    Debug.Log(rTransforms[i].anchoredPosition.x);
                }
				// Calling UpdatePosition again re-reads the current x values as the new home
				// positions without rebuilding the list.
				xTransforms[i] = rTransforms[i].anchoredPosition.x;
			}
		}
		
		public void Enter () {
			if (animating) return;
			
			if (!gameObject.activeSelf) {
				gameObject.SetActive (true);
			}
			
			StartCoroutine (CEnter ());
		}
		
		public void Exit () {
			if (animating) return;
			
			if (gameObject.activeSelf) {
				StartCoroutine (CExit (true));
			}
		}
		
		public void ExitNoDisable () {
			if (animating) return;
			
			if (gameObject.activeSelf) {
				StartCoroutine (CExit (false));
			}
		}
		
		private IEnumerator CEnter () {
			// The flag is set before waiting for Init, so repeated Enter or Exit calls are
			// rejected in the meantime.
			animating = true;
			
			while (rTransforms == null) yield return null;
			
			int iMax = rTransforms.Length;
			
			// When exitToRight is set, entering moves index 0 first and exiting moves the last
			// index first, so the order reverses between enter and exit.
			if (exitToRight) {
				int iLast = iMax - 1;
				for (int i = 0; i < iMax; i++) {
					UIHelper.MoveHorizontal (rTransforms[i], xTransforms[i], enterDuration, bounce);
					if (i < iLast) yield return StartCoroutine (UIHelper.WaitFor (enterDelay));
				}
			} else {
				for (int i = iMax - 1; i >= 0; i--) {
					UIHelper.MoveHorizontal (rTransforms[i], xTransforms[i], enterDuration, bounce);
					if (i > 0) yield return StartCoroutine (UIHelper.WaitFor (enterDelay));
				}
			}
			
			// Timing example: with 3 elements, 0.1 delay and 0.2 duration, moves start at 0, 0.1
			// and 0.2 seconds, and animating clears at about 0.4.
			yield return StartCoroutine (UIHelper.WaitFor (enterDuration));
			
			animating = false;
		}
		
		private IEnumerator CExit (bool disableOnFinish) {
			animating = true;
			
			while (rTransforms == null) yield return null;
			
			int iMax = rTransforms.Length;
			
			if (exitToRight) {
				for (int i = iMax - 1; i >= 0; i--) {
					Exit (rTransforms[i]);
					if (i > 0) yield return StartCoroutine (UIHelper.WaitFor (enterDelay));
				}
			} else {
				int iLast = iMax - 1;
				for (int i = 0; i < iMax; i++) {
					Exit (rTransforms[i]);
					if (i < iLast) yield return StartCoroutine (UIHelper.WaitFor (enterDelay));
				}
			}
			
			yield return StartCoroutine (UIHelper.WaitFor (enterDuration));
			
			animating = false;
			
			// Exit hides the object when done; ExitNoDisable leaves it active at the off-screen
			// position.
			if (disableOnFinish) {
				gameObject.SetActive (false);
			}
		}
		
		private void Exit (RectTransform rt) {
			float exitX = GetExitPos (rt);
			UIHelper.MoveHorizontal (rt, exitX, enterDuration, false);
		}
		
		public void EnterNoAnim () {
			if (!gameObject.activeSelf) {
				gameObject.SetActive (true);
			}
			
			// Needs the home positions recorded by Init or UpdatePosition, and jumps straight to
			// them without animating.
			int iMax = rTransforms.Length;
			for (int i = 0; i < iMax; i++) {
				RectTransform rectT = rTransforms [i];
				Vector2 pos = rectT.anchoredPosition;
				pos.x = xTransforms [i];
				rectT.anchoredPosition = pos;
			}
		}
		
		public void ExitNoAnim () {
			int iMax = rTransforms.Length;
			for (int i = 0; i < iMax; i++) {
				RectTransform rectT = rTransforms[i];
				Vector2 pos = rectT.anchoredPosition;
				pos.x = GetExitPos (rectT);
				rectT.anchoredPosition = pos;
			}
			
			if (gameObject.activeSelf) {
				gameObject.SetActive (false);
			}
		}
		
		private void OnDisable () {
			// Coroutines stop when the object is disabled, so the flag is reset here; otherwise
			// later calls would be refused.
			animating = false;
		}
	}
}
