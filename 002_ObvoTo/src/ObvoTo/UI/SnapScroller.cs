/*
 * Turns a ScrollRect into a paged scroller along one axis. The content is sized to GridSize times
 * its child count, and when a drag or press ends the content glides at Speed units per second to a
 * page boundary. UpdateContentSize finds or builds the mask and content objects on its first call
 * and must run before anything reads contentTransform; Start then locks the ScrollRect to the
 * chosen axis and subscribes to DragEnded. Snap coroutines share the snap fields and the snapping
 * flag, so a snap started while another runs only retargets the running one. Horizontal pages lie
 * at negative x, vertical pages at positive y.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ObvoTo.UI {
	[RequireComponent (typeof(ScrollRect))][RequireComponent (typeof(DragHandler))]
	public class SnapScroller : MonoBehaviour, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler {		
		public event UnityAction<int> Snapped;
		
		/// <summary>
		/// Resizing recomputes the mask and content sizes, which also returns the scroller to the
		/// first page.
		/// </summary>
		public float Width { set {
				rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, value);
				UpdateContentSize ();
			} }
		
		public float Height { set {
				rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, value);
				UpdateContentSize ();
			} }
		
		public Vector2 Position { set {
				rectTransform.anchoredPosition = value;
			} }
		
		public Vector2 MaskPosition { set {
				maskTransform.anchoredPosition = value;
			} }
		
		/// <summary>
		/// Besides sizing the mask, this stretches the content across the non-scrolling axis to the
		/// scroller's full size.
		/// </summary>
		public Vector2 MaskSize { set {
				maskTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, value.x);
				maskTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, value.y);
				
				if (Horizontal) {
					contentTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, rectTransform.rect.height);
				} else {
					contentTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, rectTransform.rect.width);
				}
			} }
		
		public bool Horizontal {
			get {
				return horizontal;
			}
			set {
				horizontal = value;
			}
		}
		
		private float Speed { get { return speed; } }

		public int GridSize { get { return gridSize; } set { gridSize = value; } }
		
		public int Grid { get { return currGrid; } }
		
		[SerializeField]
		private bool horizontal;
		[SerializeField]
		private int gridSize;
		
		[SerializeField]
		private float speed = 1000f;
		
		private bool snapping;
		
		private RectTransform rectTransform;
		private RectTransform maskTransform;
		private RectTransform contentTransform;
		private ScrollRect scrollRect;
		
		/// <summary>
		/// The scroller's size minus the mask's size, taken when the mask is first found, so
		/// resizes keep the same margins. Example: scroller 500x300 and mask 480x280 give (20, 20);
		/// a new width of 600 gives a mask 580 wide.
		/// </summary>
		private Vector2 deltaSize;
		
		private int currGrid;
		
		private float snapDur;
		private float snapMod;
		private float snapElapsed;
		private float snapStart;
		private float snapTarget;
		
		private void Awake () {
			rectTransform = GetComponent<RectTransform> ();
			scrollRect = GetComponent<ScrollRect> ();
			
			UpdateContentSize ();
		}
		
		private void Start () {
			scrollRect.horizontal = Horizontal;
			scrollRect.vertical = !Horizontal;
			scrollRect.inertia = false;
			UpdateContentSize ();
			
			GetComponent<DragHandler> ().DragEnded += OnDragEnded;
		}
		
		private void OnDisable () {
			snapping = false;
			if (contentTransform != null) {
				contentTransform.anchoredPosition = Vector2.zero;
			}
		}
		
		/// <summary>
		/// A zero delta snaps to the nearest page. Horizontally, a positive delta goes back one
		/// page and a negative delta goes forward one page, clamped to the last page; vertically
		/// the directions are swapped. Example: GridSize 200 and x = -450 give page 2, and a
		/// rightward drag targets page 1 at x = -200. When the content is pulled past the start
		/// (page -1), a zero delta or a move toward the start does nothing.
		/// </summary>
		private void OnDragEnded (Vector2 delta) {
			if (Horizontal) {
				float deltaX = delta.x;
				if (deltaX == 0f) {
					int grid = GetSnapGrid ();
					if (grid >= 0) {
						StartCoroutine (CSnapScrollX (grid));
					}
				} else if (deltaX > 0f) {
					int grid = GetSnapGrid ();
					if (grid > 0) {
						--grid;
					} else if (grid < 0) {
						return;
					}
					StartCoroutine (CSnapScrollX (grid));
				} else {
					int grid = GetSnapGrid ();
					int targetGrid = GridCount - 1;
					if (grid < targetGrid) {
						++grid;
					} else {
						grid = targetGrid;
					}
					StartCoroutine (CSnapScrollX (grid));
				}
			} else {
				float deltaY = delta.y;
				if (deltaY == 0f) {
					int grid = GetSnapGrid ();
					if (grid >= 0) {
						StartCoroutine (CSnapScrollY (grid));
					}
				} else if (deltaY > 0f) {
					int grid = GetSnapGrid ();
					int targetGrid = GridCount - 1;
					if (grid < targetGrid) {
						++grid;
					} else {
						grid = targetGrid;
					}
					StartCoroutine (CSnapScrollY (grid));
				} else {
					int grid = GetSnapGrid ();
					if (grid > 0) {
						--grid;
					} else if (grid < 0) {
						return;
					}
					StartCoroutine (CSnapScrollY (grid));
				}
			}
		}
		
		/// <summary>
		/// Returns -1 when the content sits before the first page (x &gt; 0 or y &lt; 0). Otherwise
		/// it returns |pos| / GridSize rounded to the nearest integer, so -450 with GridSize 200
		/// gives 2.
		/// </summary>
		private int GetSnapGrid () {
			float pos;
			if (Horizontal) {
				pos = contentTransform.anchoredPosition.x;
				if (pos > 0f) {
					return -1;
				}
			} else {
				pos = contentTransform.anchoredPosition.y;
				if (pos < 0f) {
					return -1;
				}
			}
			return Mathf.RoundToInt (Mathf.Abs (pos / GridSize));
		}
		
		/// <summary>
		/// The number of pages needed to cover the content, rounded up: content 1000 long with
		/// GridSize 300 gives 4.
		/// </summary>
		public int GridCount { get {
				float w;
				if (Horizontal) {
					w = contentTransform.rect.width;
				} else {
					w = contentTransform.rect.height;
				}
				return Mathf.CeilToInt (w / GridSize);
			} }
		
		public void OnPointerDown (PointerEventData data) {
			StopSnapping ();
		}
		
		public void OnPointerUp (PointerEventData data) {
			// Pointer up is treated as a drag with zero delta. If DragEnded also fires, the later
			// call retargets the snap already running.
			OnDragEnded (Vector2.zero);
		}
		
		private IEnumerator CSnapScrollX (int grid) {			
			currGrid = grid;
			
			
			Vector2 snap = contentTransform.anchoredPosition;
			snapStart = snap.x;
			snapTarget = -(grid * GridSize);
			// Duration is distance divided by Speed: going from -450 to -200 at 1000 takes 0.25 s.
			// snapMod turns elapsed time into the Lerp fraction, and Lerp clamps that fraction at
			// 1.
			snapDur = Mathf.Abs (snapTarget - snapStart) / Speed;
			snapMod = 1f / snapDur;
			snapElapsed = 0f;
			
			// If a snap is already running, only the shared fields above change, and that loop
			// continues from the new start toward the new target.
			if (!snapping) {
				snapping = true;
				yield return null;
				while (snapping && snapElapsed < snapDur) {
					snapElapsed += Time.deltaTime;
					float m = snapElapsed * snapMod;
					
					snap = contentTransform.anchoredPosition;
					snap.x = Mathf.Lerp (snapStart, snapTarget, m);
					contentTransform.anchoredPosition = snap;
					yield return null;
				}
				snapping = false;
				// Snapped is raised with the latest target page even when the loop was cut short
				// because snapping was cleared.
				if (Snapped != null) Snapped (currGrid);
			}
		}
		
		private IEnumerator CSnapScrollY (int grid) {
			currGrid = grid;
			
			Vector2 snap = contentTransform.anchoredPosition;
			snapStart = snap.y;
			snapTarget = grid * GridSize;
			snapDur = Mathf.Abs (snapTarget - snapStart) / Speed;
			snapMod = 1f / snapDur;
			snapElapsed = 0f;
			
			if (!snapping) {
				snapping = true;
				yield return null;
				while (snapping && snapElapsed < snapDur) {
					snapElapsed += Time.deltaTime;
					float m = snapElapsed * snapMod;
					
					snap = contentTransform.anchoredPosition;
					snap.y = Mathf.Lerp (snapStart, snapTarget, m);
					contentTransform.anchoredPosition = snap;
					yield return null;
				}
				snapping = false;
			}
		}
		
		/// <summary>
		/// The ScrollRect is disabled during the glide so it cannot move the content, then restored
		/// to its earlier enabled state.
		/// </summary>
		private IEnumerator CScrollTo (int grid) {
			bool temp = scrollRect.enabled;
			scrollRect.enabled = false;
			if (Horizontal) {
				yield return StartCoroutine (CSnapScrollX (grid));
			} else {
				yield return StartCoroutine (CSnapScrollY (grid));
			}
			scrollRect.enabled = temp;
		}
		
		public void AddContent (RectTransform content) {
			content.SetParent (contentTransform, false);
			
			UpdateContentSize ();
		}
		
		public void UpdateContentSize () {
			// On the first call only, a child named Mask is looked for. Without one, the scroller
			// itself becomes the mask, with an Image and a Mask whose graphic is hidden. The
			// content is the ScrollRect's content, or else a child named Content under the mask or
			// the scroller.
			if (contentTransform == null) {				
				Transform container = rectTransform.Find ("Mask");

				if (container == null) {
					if (GetComponent<Image> () == null) {
						gameObject.AddComponent<Image> ();
					}
					
					Mask mask = GetComponent<Mask> ();
					if (mask == null) {
						mask = gameObject.AddComponent<Mask> ();
					}
					
					mask.showMaskGraphic = false;
				} else {
					maskTransform = container.GetComponent<RectTransform> ();
					
					Rect r1 = rectTransform.rect;
					Rect r2 = maskTransform.rect;
					deltaSize = new Vector2 (r1.width - r2.width, r1.height - r2.height);
				}
								
				contentTransform = scrollRect.content;
				if (contentTransform == null) {
					if (maskTransform == null) {
						container = rectTransform.Find ("Content");
					} else {
						container = maskTransform.Find ("Content");
					}
					
					contentTransform = container.GetComponent<RectTransform> ();
					scrollRect.content = contentTransform;
				}
			}
			
			if (maskTransform != null) {
				Rect r = rectTransform.rect;
				MaskSize = new Vector2 (r.width - deltaSize.x, r.height - deltaSize.y);
			}
			
			// Content length is GridSize times the child count, so three children with GridSize
			// 200 give 600.
			float size = GridSize * contentTransform.childCount;
			if (Horizontal) {
				contentTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, size);
			} else {
				contentTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, size);
			}
			
			ResetScroll ();
		}
		
		public void SetScroll (Vector2 scroll) {
			contentTransform.anchoredPosition = scroll;
			
			// Jumps without animation and records the nearest page as current.
			currGrid = GetSnapGrid ();
		}
		
		public void ScrollTo (int grid) {
			// Requests for the current page or for indexes outside 0..GridCount-1 are ignored.
			if (grid != currGrid && grid >= 0 && grid < GridCount) {
				StartCoroutine (CScrollTo (grid));
			}
		}
		
		private void StopSnapping () {
			if (snapping) {
				snapping = false;
			}
		}
		
		/// <summary>
		/// Unlike StopSnapping, which leaves the content mid-glide, this places the content exactly
		/// on the target page.
		/// </summary>
		public void StopScrolling () {
			if (snapping) {
				snapping = false;
				Vector2 grid = contentTransform.anchoredPosition;
				if (Horizontal) {
					grid.x = -(currGrid * GridSize);
				} else {
					grid.y = currGrid * GridSize;
				}
				contentTransform.anchoredPosition = grid;
			}
		}
		
		public void ResetScroll () {
			if (snapping) {
				snapping = false;
			}
			
			if (Horizontal) {
				scrollRect.horizontalNormalizedPosition = 0f;
			} else {
				scrollRect.verticalNormalizedPosition = 0f;
			}
			currGrid = 0;
		}

		private void OnDestroy () {
			Snapped = null;
		}
	}
}
