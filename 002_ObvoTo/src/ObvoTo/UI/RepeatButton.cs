/*
 * Makes a Button fire onPressed repeatedly while held. The first press records its pointer id and
 * starts a loop that invokes the event and then waits delay seconds of unscaled time through
 * UIHelper.WaitFor, or one physics step when delay is zero or less. The loop runs while pressed is
 * set but fires only while the enter flag shows the pointer over the button. Only the same
 * pointer's release clears pressed and ends the loop.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvoTo.UI {
	[RequireComponent (typeof(Button))]
	public class RepeatButton : MonoBehaviour, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler {
		public Button Button { get { return button; } }
		
		[SerializeField]
		[Tooltip("Delay between repeat (in second)")]
		private float delay = 0.5f;
		
		[SerializeField]
		private UnityEvent onPressed = new UnityEvent ();
		
		private bool pressed;
		private bool enter;
		
		private Button button;
		
		/// <summary>
		/// -1 means no pointer is holding the button.
		/// </summary>
		private int pointerId = -1;
		
		private IEnumerator fireRoutine;
		
		private void Awake () {
			button = GetComponent<Button> ();
		}
		
		public void OnPointerDown (PointerEventData data) {
			if (!pressed) {
				pressed = true;
				enter = true;
				pointerId = data.pointerId;
				if (fireRoutine != null) {
					StopCoroutine (fireRoutine);
				}
				fireRoutine = FireOnClick ();
				StartCoroutine (fireRoutine);
			}
		}
		
		public void OnPointerUp (PointerEventData data) {
			// Releases from other pointers, such as a second finger, are ignored, so they cannot
			// end this hold.
			if (pressed && data.pointerId == pointerId) {
				pressed = false;
				pointerId = -1;
			}
		}
		
		public void OnPointerEnter (PointerEventData data) {
			if (!enter) {
				enter = true;
			}
		}
		
		public void OnPointerExit (PointerEventData data) {
			if (enter) {
				enter = false;
			}
		}
		
		private IEnumerator FireOnClick () {
			while (pressed) {
				if (enter) {
					onPressed.Invoke ();
					if (delay > 0f) {
						yield return StartCoroutine (UIHelper.WaitFor (delay));
					} else {
						yield return new WaitForFixedUpdate ();
					}
				} else {
					// With the pointer outside the button, the loop polls every frame without
					// firing, so firing resumes at once when the pointer re-enters.
					yield return null;
				}
			}
		}
		
		public void AddOnPressedListener (UnityAction listener) {
			onPressed.AddListener (listener);
		}
		
		private void OnDisable () {
			pressed = false;
			pointerId = -1;
		}

		private void OnDestroy () {
			onPressed.RemoveAllListeners ();
		}
	}
}
