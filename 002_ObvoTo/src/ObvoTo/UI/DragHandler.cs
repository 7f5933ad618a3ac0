/*
 * Turns Unity drag events into three C# events that carry the pointer delta. Dragged fires for
 * each non-zero move, DragEnded fires on every release, and Swiped fires on release only when the
 * last frame's delta was non-zero.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ObvoTo.UI {
	public class DragHandler : MonoBehaviour, IInitializePotentialDragHandler, IDragHandler, IEndDragHandler {

		public event System.Action<Vector2> Dragged;
		public event System.Action<Vector2> DragEnded;
		public event System.Action<Vector2> Swiped;
		
		public void OnInitializePotentialDrag (PointerEventData data) {
		}

		public void OnDrag (PointerEventData data) {
			Vector2 delta = data.delta;
			if (delta.sqrMagnitude > 0f && Dragged != null) {
				Dragged (delta);
			}		
		}
		
		public void OnEndDrag (PointerEventData data) {
			Vector2 delta = data.delta;
			
			if (DragEnded != null) {
				DragEnded (delta);
			}
			
			if (Swiped != null && delta.sqrMagnitude > 0f) {
				Swiped (delta);
			}
		}
	}
}
