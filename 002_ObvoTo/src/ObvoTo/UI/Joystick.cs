/*
 * An on-screen joystick. Pointer down and drag compute a unit direction from the control's centre
 * to the pointer and move the knob toward it, capped at the edge. Release resets both.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ObvoTo.UI {
	public class Joystick : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler {
		
		private RectTransform rectTransform;
		
		[SerializeField]
		private Image knobImage;
		
		[SerializeField]
		private Sprite knobPressedSprite;
		
		private RectTransform knobTransform;
		
		private Vector2 center;
		
		private float radius;
		private float sqRadius;
		
		private Vector2 direction;
		
		private bool joystickEnabled = true;
		
		public Vector2 Direction {
			get { return direction; }
			}
		
		public bool Enabled {
			get { return joystickEnabled; }
			set { joystickEnabled = value; }
			}
	
		// Use this for initialization
		void Start () 
		{
			rectTransform = GetComponent<RectTransform>();
			knobTransform = knobImage.rectTransform;
			
			center = rectTransform.position;
			// The radius is how far the knob's centre can travel: a base 200 wide and a knob 60
			// wide give 70, which is compared squared (4900) to avoid a square root.
			radius = (rectTransform.rect.width/2f) - (knobTransform.rect.width/2f);
			sqRadius = radius*radius;
		}
		
		public void OnPointerDown (PointerEventData eventData) {
			// The pressed sprite shows even while the joystick is disabled, and release always
			// resets it.
			knobImage.overrideSprite = knobPressedSprite;
			if (Enabled) UpdateDirection (eventData.position);
		}
		
		public void OnPointerUp (PointerEventData eventData) {
			knobImage.overrideSprite = null;
			direction = Vector3.zero;
			knobTransform.anchoredPosition = Vector3.zero;
		}
		
		public void OnDrag (PointerEventData eventData) {
			if (Enabled) UpdateDirection (eventData.position);
		}
		
		private void UpdateDirection (Vector2 clickPos) {
			Vector2 localPos = clickPos - center;
			
			direction = localPos;
			direction.Normalize();
			
			UpdateKnob (localPos);
		}
		
		private void UpdateKnob (Vector2 localPos) {
			Vector2 update;
			
			// At offset (100, 0) the knob is clamped to (70, 0); at (30, 40), inside the radius,
			// it sits there unchanged.
			if (localPos.sqrMagnitude > sqRadius) {
				update = direction * radius;
			} else {
				update = localPos;
			}
			
			knobTransform.anchoredPosition = update;
		}
	}
}
