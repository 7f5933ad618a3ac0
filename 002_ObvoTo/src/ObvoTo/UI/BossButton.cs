/*
 * A grid button that shows a level label, a level image and a row of star images, all found by
 * child name when the component wakes. Awake picks one of two star modes. When an empty-star
 * sprite is set, stars that are not earned get that sprite as an override. When it is not set,
 * those stars are deactivated instead. SetStar then lights the first N stars through whichever
 * pair of delegates was chosen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ObvoTo.UI {

	public class BossButton : GridButton {
	
		public Sprite starEmpty;
		public Transform starPanel;
		
		/// <summary>
		/// Set once in Awake to either the sprite-swap pair or the activate/deactivate pair;
		/// SetStar only ever calls these.
		/// </summary>
		private UnityAction<int> ShowStar { get; set; }
		private UnityAction<int> HideStar { get; set; }
		
		private int starCount;
		
		private Text levelText;
		private Image levelImage;
		private Image[] starImages;
	
		protected override void Awake () {
			base.Awake ();
		
			levelText = rectTransform.Find ("LevelText").GetComponent<Text> ();
			levelImage = rectTransform.Find ("LevelImage").GetComponent<Image> ();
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
		
		public string LevelText {
			set {
				levelText.text = value;
			}
		}
		
		public Sprite LevelImage {
			set {
				levelImage.sprite = value;
			}
		}
		
		public virtual void SetStar (int star) {
			int total = starImages.Length;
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
