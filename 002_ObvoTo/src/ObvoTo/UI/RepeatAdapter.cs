/*
 * Raises Pressed as soon as a pointer goes down, then again every delay seconds of scaled time
 * until the pointer is released or the component is disabled. A delay of zero or less repeats
 * every frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace ObvoTo.UI {
	public class RepeatAdapter : MonoBehaviour, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler {
		public event UnityAction Pressed;
		
		public float delay = 0.5f;
		
		private bool pressed;
		
		private IEnumerator routine;
		
		public void OnPointerDown (PointerEventData data) {
			if (!pressed) {
				pressed = true;
				// A new press stops any earlier repeat loop, so only one loop runs at a time.
				if (routine != null) StopCoroutine (routine);
				routine = FireOnClick ();
				StartCoroutine (routine);
			}
		}
		
		public void OnPointerUp (PointerEventData data) {
			if (pressed) {
				pressed = false;
			}
		}
		
		private IEnumerator FireOnClick () {
			do {
				if (Pressed != null) Pressed ();
				
				if (delay > 0f) {
					yield return new WaitForSeconds (delay);
				} else {
					yield return null;
				}
			} while(pressed);
		}

		private void OnDisable () {
			pressed = false;
		}

		private void OnDestroy () {
			// Drops every subscriber so none is called after destruction.
			Pressed = null;
		}
	}
}
