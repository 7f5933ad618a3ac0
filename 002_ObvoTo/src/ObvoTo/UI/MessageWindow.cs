/*
 * Shows text in a Window: Awake finds the MessageText child, and setting Message writes its text,
 * so Message must not be set before Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObvoTo.UI {
	public class MessageWindow : Window {
		private Text messageText;
		
		public string Message {
			set {
				messageText.text = value;
			}
		}
		
		protected override void Awake () {
			base.Awake ();
			
			messageText = GetContent<Text> ("MessageText");
		}
	}
}
