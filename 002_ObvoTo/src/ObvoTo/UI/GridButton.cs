/*
 * Base for buttons placed by a grid. Awake caches the RectTransform and the required Button, so
 * subclasses that override Awake must call base.Awake before using either.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ObvoTo.UI {
	[RequireComponent(typeof(Button))]
	public class GridButton : MonoBehaviour {

		protected Button button;
		protected RectTransform rectTransform;
		
		public Transform Parent {
			set {
				// Passing false keeps the button's local position, rotation and scale values
				// instead of its world pose.
				rectTransform.SetParent (value, false);
			}
		}
	
		public Vector2 ButtonSize {
			get { 
				Rect rect = rectTransform.rect;
				return new Vector2 (rect.width, rect.height);
			}
		}
		
		public Vector2 AnchoredPosition {
			get { return rectTransform.anchoredPosition; }
			set { rectTransform.anchoredPosition = value; }
		}
		
		public Vector2 Pivot {
			get { return rectTransform.pivot; }
		}
		
		public Vector2 Position {
			get { return rectTransform.position; }
		}
		
		protected virtual void Awake () {
			rectTransform = GetComponent<RectTransform> ();
			button = rectTransform.GetComponent<Button> ();
		}
		
		public void AddListener (UnityAction listener) {
			button.onClick.AddListener (listener);
		}
	}
}
