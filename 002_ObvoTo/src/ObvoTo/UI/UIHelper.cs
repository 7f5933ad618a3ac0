/*
 * Static helpers that slide and fade UI elements with coroutines run on the one scene instance
 * that Awake registers, plus math for off-screen positions in an 800x480 reference layout. Moves
 * and fades interpolate linearly from the value at the start to the target over a duration. Moves
 * count unscaled time, so they run while Time.timeScale is zero, while CFadeColor counts scaled
 * time. MoveHorizontal, MoveVertical and StopAllRoutines need that instance to exist before they
 * are called.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace ObvoTo.UI {
	public class UIHelper : MonoBehaviour {
		public const int DefaultWidth = 800;
		public const int DefaultHeight = 480;
		
		public static float DeltaTime { get { return Time.unscaledDeltaTime; } }
		
		private static UIHelper instance;
		
		private void Awake () {
			instance = this;
		}
		
		/// <summary>
		/// Converts real screen pixels to reference units: on a 1600-pixel-wide screen the factor
		/// is 0.5.
		/// </summary>
		public static float ScreenWidthMod { get { return DefaultWidth / (float)Screen.width; } }
		public static float ScreenHeightMod { get { return DefaultHeight / (float)Screen.height; } }
		
		/// <summary>
		/// Gives the anchored x that places the element just past the left or right screen edge.
		/// Example: exit right with width 100, pivot 0.5, screen x 300 and anchored x 50 gives 50 +
		/// (800 - 300) + 50 = 600.
		/// </summary>
		public static float GetExitX (RectTransform rt, float screenMod, bool exitToRight) {
			float width = rt.rect.width;
			
			float pivotX = rt.pivot.x;
			
			float screenX = rt.position.x * screenMod;
			
			float anchoredPosX = rt.anchoredPosition.x;
			
			float yAngle = rt.localEulerAngles.y;
			
			return GetExitX (width, pivotX, screenX, anchoredPosX, yAngle, exitToRight);
		}
		
		/// <summary>
		/// Same result, but the position is projected through the given camera before scaling.
		/// </summary>
		public static float GetExitX (RectTransform rt, float screenMod, bool exitToRight, Camera worldCamera) {
			float width = rt.rect.width;
			
			float pivotX = rt.pivot.x;
			
			float screenX = worldCamera.WorldToScreenPoint (rt.position).x * screenMod;
			
			float anchoredPosX = rt.anchoredPosition.x;
			
			float yAngle = rt.localEulerAngles.y;
			
			return GetExitX (width, pivotX, screenX, anchoredPosX, yAngle, exitToRight);
		}
		
		public static float GetExitY (RectTransform rt, float screenYMod, bool exitToBottom) {
			float height = rt.rect.height;
			
			float pivotY = rt.pivot.y;
			
			float screenY = rt.position.y * screenYMod;
			
			float anchoredPosY = rt.anchoredPosition.y;
						
			return GetExitY (height, pivotY, screenY, anchoredPosY, exitToBottom);
		}
		
		public static float GetExitY (RectTransform rt, float screenMod, bool exitToBottom, Camera worldCamera) {
			float height = rt.rect.height;
			
			float pivotY = rt.pivot.y;
			
			float screenY = worldCamera.WorldToScreenPoint (rt.position).y * screenMod;
			
			float anchoredPosY = rt.anchoredPosition.y;
						
			return GetExitY (height, pivotY, screenY, anchoredPosY, exitToBottom);
		}
		
		private static float GetExitX (float width, float pivotX, float screenX, float anchoredPosX, float yAngle, bool exitToRight) {
			// Under a Y rotation the pivot becomes |pivot + cos(angle)|; at 180° a pivot of 0.5
			// becomes |0.5 - 1| = 0.5.
			if (yAngle != 0) {
				yAngle *= Mathf.Deg2Rad;
				pivotX = Mathf.Abs (pivotX + Mathf.Cos (yAngle));
			}
			
			float newX;
			if (exitToRight) {
				newX = anchoredPosX + (DefaultWidth - screenX) + (pivotX * width);
			} else {
				newX = anchoredPosX - screenX - ((1f - pivotX) * width);
			}
			
			return newX;
		}
		
		/// <summary>
		/// Exiting at the bottom subtracts the screen y and the part of the element above the
		/// pivot. Exiting at the top adds the remaining reference height and the part below the
		/// pivot.
		/// </summary>
		private static float GetExitY (float height, float pivotY, float screenY, float anchoredPosY, bool exitToBottom) {
			float newY;
			if (exitToBottom) {
				newY = anchoredPosY - screenY - ((1f - pivotY) * height);
			} else {
				newY = anchoredPosY + (DefaultHeight - screenY) + (pivotY * height);
			}
			
			return newY;
		}
		
		private static IEnumerator CMoveHorizontal (RectTransform rt, float xTarget, float dur) {
			Vector2 rtPos = rt.anchoredPosition;
			float start = rtPos.x;
			
			float invDur = 1f / dur;
			
			float k = 0f;
			// With dur zero or less the loop never runs and nothing moves. Otherwise the last step
			// pushes m past 1, and Lerp clamps it, so the element ends exactly on the target.
			while (k < dur) {
				yield return null;
				
				k += DeltaTime;
				float m = k * invDur;
				
				rtPos.x = Mathf.Lerp (start, xTarget, m);
				
				rt.anchoredPosition = rtPos;
			}
		}
		
		/// <summary>
		/// Overshoots by 5% of the travel, comes back to 2.5% short, then settles, with each
		/// correction taking 0.05 s. Example: moving from 0 to 100 goes to 105, then 97.5, then
		/// 100.
		/// </summary>
		private IEnumerator CMoveHorizontalBounce (RectTransform rt, float xTarget, float dur) {
			float xStart = rt.anchoredPosition.x;
			
			// Go too far 
			
			float newTarget = xTarget + 0.05f * (xTarget - xStart);
			yield return StartCoroutine (CMoveHorizontal (rt, newTarget, dur));
			
			// Bounce back
			
			newTarget = xTarget - 0.025f * (xTarget - xStart);
			yield return StartCoroutine (CMoveHorizontal (rt, newTarget, 0.05f));
			
			// Finalize
			
			newTarget = xTarget;
			yield return StartCoroutine (CMoveHorizontal (rt, newTarget, 0.05f));
		}
		
		public static IEnumerator CMoveVertical (RectTransform rt, float yTarget, float dur) {
			Vector2 rtPos = rt.anchoredPosition;
			float start = rtPos.y;
			
			float invDur = 1f / dur;
			
			float k = 0f;
			while (k < dur) {
				yield return null;
				
				k += DeltaTime;
				float m = k * invDur;
				
				rtPos.y = Mathf.Lerp (start, yTarget, m);
				
				rt.anchoredPosition = rtPos;
			}
		}
		
		private IEnumerator CMoveVerticalBounce (RectTransform rt, float yTarget, float dur) {
			float yStart = rt.anchoredPosition.y;
			
			// Go too far 
			
			float newTarget = yTarget + 0.05f * (yTarget - yStart);
			// The first leg takes dur - 0.1 s, so with the two 0.05 s corrections the whole bounce
			// lasts dur.
			yield return StartCoroutine (CMoveVertical (rt, newTarget, dur - 0.1f));
			
			// Bounce back
			
			newTarget = yTarget - 0.025f * (yTarget - yStart);
			yield return StartCoroutine (CMoveVertical (rt, newTarget, 0.05f));
			
			// Finalize
			
			newTarget = yTarget;
			yield return StartCoroutine (CMoveVertical (rt, newTarget, 0.05f));
		}

		public static void MoveHorizontal (RectTransform rt, float xTarget, float dur, bool bounce = false) {
			if (bounce) {
				instance.StartCoroutine (instance.CMoveHorizontalBounce (rt, xTarget, dur));
			} else {
				instance.StartCoroutine (CMoveHorizontal (rt, xTarget, dur));
			}
		}
		
		public static void MoveVertical (RectTransform rt, float yTarget, float dur, bool bounce = false) {
			if (bounce) {
				instance.StartCoroutine (instance.CMoveVerticalBounce (rt, yTarget, dur));
			} else {
				instance.StartCoroutine (CMoveVertical (rt, yTarget, dur));
			}
		}
		
		/// <summary>
		/// Counts unscaled time, so it finishes while the game is paused; a duration of zero or
		/// less ends immediately.
		/// </summary>
		public static IEnumerator WaitFor (float dur) {
			if (dur <= 0f) {
				yield break;
			}
			float k = 0f;
			while (k < dur) {
				yield return null;
				k += DeltaTime;
			}
		}
		
		public static IEnumerator CFadeColor (Graphic g, Color targetColor, float dur) {
			Color srcColor = g.color;
			
			float k = 0f;
			float invDur = 1f / dur;
			
			while (k < dur) {
				yield return null;
				k += Time.deltaTime;
				
				g.color = Color.Lerp (srcColor, targetColor, k * invDur);
			}
		}
		
		public static void StopAllRoutines () {
			// Stops every coroutine running on the instance, including moves, bounces and any
			// routines other code started on it.
			instance.StopAllCoroutines ();
		}
	}
}
