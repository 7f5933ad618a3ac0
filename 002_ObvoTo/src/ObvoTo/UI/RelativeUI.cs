/*
 * Keeps a UI element over a world-space Transform by projecting the target's position through the
 * main camera, then dividing by the canvas scale factor. Setting Target enables the component, or
 * disables it when the target is null. OnEnable starts one tracking coroutine per enable, guarded
 * by the update flag. OnDisable clears that flag, and the loop ends once it sees the component
 * disabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ObvoTo.UI {
	[RequireComponent (typeof(RectTransform))]
	public class RelativeUI : MonoBehaviour {
		public Transform Target { set {
				targetTransform = value;
				
				if (targetTransform == null) {
					enabled = false;
				} else {
					enabled = true;
				}
			}
		}
		
		/// <summary>
		/// This is read only when tracking starts in OnEnable, so a change takes effect on the next
		/// enable.
		/// </summary>
		public bool UseFixedUpdate { set { fixedUpdate = value; } }
		
		private Vector2 Position { get { return uiTransform.anchoredPosition; } set { uiTransform.anchoredPosition = value; } }
		
		private Transform targetTransform;
		
		private RectTransform uiTransform;
		
		private Camera cam;
		
		private float inverseScale;
		
		private bool fixedUpdate;
		
		private bool update;
		
		private void Awake () {
			uiTransform = GetComponent<RectTransform> ();
			
			cam = Camera.main;
		}
		
		private void Start () {
			// Reapplying the stored target disables the component when no target was assigned
			// before Start.
			Target = targetTransform;
			
			Canvas canvas = GetComponentInParent<Canvas> ();
			if (canvas == null) {
				inverseScale = 1f;
			} else {
				inverseScale = 1f / canvas.scaleFactor;
			}
			
			// Covers the case where OnEnable ran before a target existed: with a target now set,
			// the loop starts here.
			if (!update) OnEnable ();
		}
		
		private void OnEnable () {
			if (!update && targetTransform != null) {
				update = true;
				cam = Camera.main;
				if (fixedUpdate) {
					StartCoroutine (DoFixedUpdate ());
				} else {
					StartCoroutine (DoUpdate ());
				}
			}
		}
		
		private void OnDisable () {
			update = false;
		}
		
		private void UpdatePosition () {
			Vector2 pos = cam.WorldToScreenPoint (targetTransform.position);
			// Screen pixels become canvas units; for example, with scaleFactor 2 the screen point
			// (400, 300) becomes (200, 150).
			pos *= inverseScale;
			Position = pos;
		}
		
		private IEnumerator DoUpdate () {
			do {
				UpdatePosition ();
				yield return null;
			} while(enabled);
		}
		
		private IEnumerator DoFixedUpdate () {
			do {
				UpdatePosition ();
				yield return new WaitForFixedUpdate ();
			} while(enabled);
		}
	}
}
