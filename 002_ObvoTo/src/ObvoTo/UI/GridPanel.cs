/*
 * Fills a GridLayoutGroup with instances of a button prefab and sizes its own RectTransform to fit
 * them exactly. The button count is capped at rows times columns, and each button's click reports
 * its index through GridClicked. Start builds the first set unless UpdatePanel already did.
 * UpdatePanel later grows or shrinks the set in place, keeping existing buttons and their indices.
 * Both take the cell size from the first button's rect, so all buttons are laid out at that size.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ObvoTo.UI {
	[RequireComponent(typeof(GridLayoutGroup))]
	public class GridPanel : MonoBehaviour {

		public event UnityAction<int> GridClicked;
		
		[SerializeField]
		private int rowCount = 1;
		
		[SerializeField]
		private int columnCount = 1;
		
		[SerializeField]
		private int buttonCount;
		
		[SerializeField]
		private GridButton buttonPrefab;
		
		private RectTransform rectTransform;
		private GridButton[] gridButtons;
		
		public Transform Parent {
			set {
				rectTransform.SetParent (value, false);
			}
		}
			
		public Vector2 AnchoredPosition {
			set {
				rectTransform.anchoredPosition = value;
			}
		}

		public int ButtonCount {
			get { return buttonCount; }
			set {
				// Negative counts become 0; the new count only takes effect at the next
				// UpdatePanel.
				buttonCount = (value < 0) ? 0 : value;
			}
		}
		
		private void Awake () {
			rectTransform = GetComponent<RectTransform> ();
		}
	
		private void Start () {
			if (gridButtons != null) return;
			
			// A negative row or column count is replaced by the button count, so -1 rows with 5
			// buttons gives room for 5 rows.
			if (rowCount < 0) rowCount = buttonCount;
			if (columnCount < 0) columnCount = buttonCount;
			
			int slot = rowCount * columnCount;
			int targetCount = buttonCount;
			// With 2 rows, 3 columns and 8 requested buttons, only 6 are made.
			if (targetCount > slot) targetCount = slot;
			
			gridButtons = new GridButton[targetCount];
			for (int i = 0; i < targetCount; i++) {
				// A copy made on each pass, so each listener reports its own index rather than the
				// loop's final value.
				int idx = i;
			
				GridButton buttonObject = CreateGridButton ();
				buttonObject.Parent = rectTransform;
				buttonObject.AddListener (() => OnGridClicked (idx));
		
				gridButtons[i] = buttonObject;
			}

			GridLayoutGroup gridLayout = GetComponent<GridLayoutGroup> ();
			gridLayout.cellSize = gridButtons[0].ButtonSize;
			
			Vector2 spacingSize = gridLayout.spacing;
			RectOffset padding = gridLayout.padding;
			Vector2 cellSize = gridLayout.cellSize;
			
			// Example: cell 100x50, spacing (10, 5), 3 columns and 2 rows give 320 by 105; padding
			// of 4 on each side makes the panel 328 by 113.
			Vector2 rectSize = new Vector2 (cellSize.x * columnCount + spacingSize.x * (columnCount - 1),
												cellSize.y * rowCount + spacingSize.y * (rowCount - 1));	
			
			Vector2 paddedSize = new Vector2 (rectSize.x + padding.left + padding.right,
												rectSize.y + padding.top + padding.bottom);
			
			rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, paddedSize.x);
			rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, paddedSize.y);		
		}
		
		private GridButton CreateGridButton () {
			GridButton gridButton = Instantiate (buttonPrefab) as GridButton;
			return gridButton;			
		}
		
		private void OnGridClicked (int idx) {
			if (GridClicked != null) {
				GridClicked (idx);
			}
		}
		
		public GridButton[] GetButtons () {
			return gridButtons;
		}
		
		public GridButton GetButton (int idx) {
			return gridButtons[idx];
		}
		
		public void UpdatePanel () {
			if (rowCount < 0) rowCount = buttonCount;
			if (columnCount < 0) columnCount = buttonCount;
			
			int slot = rowCount * columnCount;
			int targetCount = buttonCount;
			if (targetCount > slot) targetCount = slot;
			
			int currentLength = (gridButtons == null) ? 0 : gridButtons.Length;
			// When the count already matches, nothing changes, not even the panel size.
			if (targetCount == currentLength) return;
			
			GridButton[] newGridButtons = new GridButton[targetCount];
			
			if (targetCount < currentLength) {
				//deduct (Destroy GridButton objects exceeding targetCount)
				for (int i = 0; i < targetCount; i++) {
					newGridButtons[i] = gridButtons[i];
				}
				
				// Extra buttons are destroyed from the end, so the remaining buttons keep their
				// indices and listeners.
				for (int i = currentLength - 1; i >= targetCount; i--) {
					Destroy (gridButtons[i].gameObject);
					gridButtons[i] = null;
				}
				
			} else {
				//addition (Create GridButton objects up to targetCount)
				for (int i = 0; i < currentLength; i++) {
					newGridButtons[i] = gridButtons[i];
				}
				
				for (int i = currentLength; i < targetCount; i++) {
					int idx = i;
					
					GridButton buttonObject = CreateGridButton ();
					buttonObject.Parent = rectTransform;
					buttonObject.AddListener (() => OnGridClicked (idx));
					
					newGridButtons[i] = buttonObject;
				}
			}
			
			gridButtons = newGridButtons;
			
			GridLayoutGroup gridLayout = GetComponent<GridLayoutGroup> ();
			gridLayout.cellSize = gridButtons[0].ButtonSize;
			
			Vector2 spacingSize = gridLayout.spacing;
			RectOffset padding = gridLayout.padding;
			Vector2 cellSize = gridLayout.cellSize;
			
			Vector2 rectSize = new Vector2 (cellSize.x * columnCount + spacingSize.x * (columnCount - 1),
												cellSize.y * rowCount + spacingSize.y * (rowCount - 1));	
			
			Vector2 paddedSize = new Vector2 (rectSize.x + padding.left + padding.right,
												rectSize.y + padding.top + padding.bottom);
			
			rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, paddedSize.x);
			rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, paddedSize.y);		
		}
		
		public int Count {
			get {
				// Only valid after Start or UpdatePanel has built the array.
				return gridButtons.Length;
			}
		}
	}
}
