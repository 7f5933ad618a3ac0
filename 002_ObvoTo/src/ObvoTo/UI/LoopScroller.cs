/*
 * Scrolls a ScrollRect's content along one axis at a fixed speed and wraps it around once it has
 * moved past its end. Awake measures the viewport and the content once and caches the wrap point.
 * Update advances anchoredPosition each frame while the shared autoScroll flag is set. The pointer
 * handlers clear that flag on press and set it again on release or exit, and disabling returns the
 * content to the origin.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObvoTo.UI {
	[RequireComponent (typeof(ScrollRect))]
	public class LoopScroller : MonoBehaviour, UnityEngine.EventSystems.IEventSystemHandler, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerUpHandler, UnityEngine.EventSystems.IPointerExitHandler {
		public bool horizontal;
		public float speed = 50f;
		
		private Vector2 size;
		/// <summary>
		/// Wrap offset: content length minus viewport length on the chosen axis. It is measured
		/// only in Awake, so later changes to the content size are not picked up.
		/// </summary>
		private float endPos;
		
		private RectTransform contentRect;
		
		private bool autoScroll;
		
		private void Awake () {
			Rect rect = GetComponent<RectTransform> ().rect;
			size = new Vector2 (rect.width, rect.height);

			contentRect = GetComponent<ScrollRect> ().content;
			
			autoScroll = true;
			
			if (horizontal) {
				endPos = contentRect.rect.width - size.x;
			} else {
				endPos = contentRect.rect.height - size.y;
			}

			Reset ();
		}
		
		private void OnDisable () {
			Reset ();
		}
		
		private void Reset () {
			Vector2 pos = Vector2.zero;
			contentRect.anchoredPosition = pos;
		}
		
		private void Update () {
			Vector2 pos = contentRect.anchoredPosition;
			
			if (autoScroll && speed != 0f) {
				float moveDist = speed * Time.deltaTime;
				if (horizontal) {
					pos.x += moveDist;
					// Example: a viewport 300 wide with content 1000 wide gives endPos 700. When x
					// reaches 700 it jumps to -300, one viewport length before the origin.
					if (pos.x >= endPos) {
						pos.x = -size.x;
					}
				} else {
					pos.y += moveDist;
					if (pos.y >= endPos) {
						pos.y = -size.y;
					}
				}
				
				contentRect.anchoredPosition = pos;
			}
		}
		
		public void OnPointerUp (UnityEngine.EventSystems.PointerEventData data) {
			autoScroll = true;
		}
		
		public void OnPointerExit (UnityEngine.EventSystems.PointerEventData data) {
			autoScroll = true;
		}
		
		/// <summary>
		/// While a pointer is down, Update leaves anchoredPosition untouched, so a drag through the
		/// ScrollRect is not overwritten each frame.
		/// </summary>
		public void OnPointerDown (UnityEngine.EventSystems.PointerEventData data) {
			autoScroll = false;
		}
	}
}
