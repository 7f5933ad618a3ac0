/*
 * A grid button showing a level number and a row of star images named Star1, Star2 and so on under
 * a star panel. Awake chooses between swapping stars that are not earned to the empty sprite or
 * deactivating them. That choice is exposed through protected delegates for subclasses.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ObvoTo.UI {

	public class LevelButton : GridButton {
			
		public Sprite starEmpty;
		public Transform starPanel;
		
		protected UnityAction<int> ShowStar { get; private set; }
		protected UnityAction<int> HideStar { get; private set; }

		private int starCount;
		private Text levelText;
		private Image[] starImages;
	
		protected override void Awake () {
			base.Awake ();
			
			levelText = rectTransform.Find ("Text").GetComponent<Text> ();
			if (starPanel == null) starPanel = rectTransform.Find ("StarPanel");
			
			Transform panel = starPanel;
			starImages = new Image[panel.childCount];
			for (int i = 0; i < starImages.Length; i++) {
				starImages[i] = panel.Find ("Star" + (i + 1)).GetComponent<Image> ();
			}
			
			if (starEmpty == null) {
				ShowStar = EnableStar;
				HideStar = DisableStar;
			} else {
				ShowStar = FillStar;
				HideStar = EmptyStar;
			}
		}
		
		public int Level {
			set {
				levelText.text = value.ToString ();
			}
		}
		
		public virtual void SetStar (int star) {
			int total = starImages.Length;
			// With 5 stars, a value of 3 shows the first three and hides two, 7 is capped to 5,
			// and a negative value hides all of them.
			if (star > total) star = total;
			
			int i = 0;
			for (; i < star; i++) {
				ShowStar (i);
			}		
			for (; i < total; i++) {
				HideStar (i);
			}
		}
		
		private void FillStar (int starID) {
			starImages[starID].overrideSprite = null;
		}
		
		private void EmptyStar (int starID) {
			starImages[starID].overrideSprite = starEmpty;
		}
		
		private void EnableStar (int starID) {
			starImages[starID].gameObject.SetActive (true);
		}
		
		private void DisableStar (int starID) {
			starImages[starID].gameObject.SetActive (false);
		}
	}
}
