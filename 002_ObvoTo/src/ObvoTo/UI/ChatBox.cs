/*
 * Sizes a chat bubble to fit its Text child and ties its placement to a speaker through the
 * required RelativeUI component. Awake caches the child Text and turns its inset into padding, and
 * Start records the text's first preferred size. From then on every dirty layout of the text runs
 * UpdateSize, which compares the new preferred size with the stored one and resizes the box only
 * when it changed. Visibility is the active state of the box's own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ObvoTo.UI {

	[RequireComponent(typeof(RelativeUI))]
	public class ChatBox : MonoBehaviour {
	
		private GameObject boxObject;
		private RectTransform boxTransform;
			
		[SerializeField]
		private Vector2 minSize;
	
		[SerializeField]
		[Tooltip("Set with 0 to allow the chat box expand freely (horizontally)")]
		private Vector2 maxSize;
		
		private Text chatText;
		private RectTransform chatTransform;
		
		private float width;
		private float height;
		
		private Vector2 sizeDelta;
	
		private ISpeaker speaker;
		private RelativeUI relativeUI;
		
		private float timeLeft;

		public string Text {
			set {
				chatText.text = value;
				UpdateSize ();
			}
		}
		
		public Vector2 Position {
			set {
				boxTransform.anchoredPosition = value;
			}
		}
		
		public ISpeaker Speaker {
			get { return speaker; }
			set {
				speaker = value;
				// The RelativeUI target follows the speaker, so clearing the speaker also clears
				// the target.
				relativeUI.Target = (speaker == null) ? null : speaker.ChatTransform;
			}
		}
		
		public float TimeLeft {
			get { return timeLeft; }
			set { timeLeft = value; }
		}
		
		public bool Visible {
			get { return boxObject.activeSelf; }
		}
	
		private void Awake () {
			boxObject = gameObject;
			boxTransform = GetComponent<RectTransform> ();
			chatTransform = (RectTransform)boxTransform.Find ("Text");
			chatText = chatTransform.GetComponent<Text> ();
			
			// The Text child's sizeDelta is negated and used as padding: with a child inset of
			// (-20, -10), a preferred text width of 150 gives a box 170 wide.
			sizeDelta = chatTransform.sizeDelta;
			sizeDelta.x = -sizeDelta.x;
			sizeDelta.y = -sizeDelta.y;
			
			// Any layout change on the text, not only the Text setter, triggers a resize.
			chatText.RegisterDirtyLayoutCallback (UpdateSize);
			relativeUI = GetComponent<RelativeUI> ();
		}
		
		private void Start () {
			width = GetPreferredWidth ();
			height = GetPreferredHeight ();
		}
		
		public void SetParent (Transform parent) {
			boxTransform.SetParent (parent, false);
		}
		
		public void SetVisible (bool visible) {
			boxObject.SetActive (visible);
		}
		
		private int GetPreferredWidth () {
			return Mathf.CeilToInt (LayoutUtility.GetPreferredWidth (chatTransform));
		}
		
		private int GetPreferredHeight () {
			return Mathf.CeilToInt (LayoutUtility.GetPreferredHeight (chatTransform));
		}
		
		private void UpdateWidth () {
			boxTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, width + sizeDelta.x);
		}
		
		private void UpdateHeight () {
			boxTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, height + sizeDelta.y);
		}
		
		private bool CheckWidth () {
			float currentMaxWidth = maxSize.x;
			float newWidth = GetPreferredWidth ();
			// A max width of 0 or less leaves the width unbounded; with a max of 300, a preferred
			// width of 420 is clamped to 300.
			if (currentMaxWidth > 0f && newWidth > currentMaxWidth) {
				newWidth = currentMaxWidth;
			}
			
			if (newWidth != width) {
				width = newWidth;
				return true;
			}
			return false;
		}
		
		private bool CheckHeight () {
			float currentMaxHeight = maxSize.y;
			float newHeight = GetPreferredHeight ();
			if (newHeight > currentMaxHeight) {
				newHeight = currentMaxHeight;
			}
			
			if (newHeight != height) {
				height = newHeight;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Width is checked first; when it changed, the height is left for a later layout pass.
		/// </summary>
		private void UpdateSize () {
			if (CheckWidth ()) {
				UpdateWidth ();
			} else if (CheckHeight ()) {
				UpdateHeight ();
			}
		}
		
		/// <summary>
		/// Clears the speaker and timer when the box is destroyed, so it holds no reference to
		/// its old speaker or countdown.
		/// </summary>
		private void OnDestroy () {
		    Speaker = null;
		    TimeLeft = 0f;
		}
	}
}
