/*
 * A Slider forced to whole numbers when it wakes, with Increment and Decrement stepping it by one
 * within its own range.
 */
using UnityEngine;

namespace ObvoTo.UI {
	[AddComponentMenu("UI/IntegerSlider")]
	public class IntegerSlider : UnityEngine.UI.Slider {
	
		protected override void Awake () {
			base.wholeNumbers = true;
		}
		
		public void Increment () {
			value = value + 1;
		}
		
		public void Decrement () {
			value = value - 1;
		}
	}
}
