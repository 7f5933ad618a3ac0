/*
 * Places text bubbles either on an ISpeaker or at a world point. Boxes are taken from the pool's
 * tail. Only when the pool is empty is the prefab loaded from Resources and instantiated under
 * this transform. Closing a box means clearing its speaker and timer and hiding it; the box's
 * coroutine notices this on the next frame and does the unlinking and pooling, so callers never
 * touch the lists themselves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ObvoTo.UI {
	
	/// <summary>
	/// Pools chat boxes. Each shown box is run by its own coroutine and goes back to the pool when
	/// its time runs out or it is closed.
	/// </summary>
	public class ChatManager : MonoBehaviour {
	
		private Transform chatTransform;
		private ChatBox chatBoxPrefab;
		
		private LinkedList<ChatBox> chatBoxPool = new LinkedList<ChatBox> ();
		private LinkedList<ChatBox> activeChatBoxes = new LinkedList<ChatBox> ();

		private bool showChat = true;
		
		private float inverseScale;
			
		private void Awake () {
			chatTransform = transform;
		}
		
		private void Start () {
			Canvas canvas = GetComponentInParent<Canvas> ();
			if (canvas == null) {
				inverseScale = 1f;
			} else {
				// Screen points are divided by the canvas scale before use as anchored positions:
				// with scaleFactor 2, screen point (800, 600) becomes (400, 300).
				inverseScale = 1f / canvas.scaleFactor;
			}
		}
		
		public void ShowChat (bool show) {
			showChat = show;
			
			if (activeChatBoxes.Count > 0) {
				foreach (ChatBox entry in activeChatBoxes) {
					entry.SetVisible (showChat);
				}
			}
		}
		
		public void CloseChat (ISpeaker speaker) {
			ChatBox chatBox = GetChatBox (speaker);
			if (chatBox != null) {
				chatBox.Speaker = null;
				chatBox.TimeLeft = 0f;
				chatBox.SetVisible (false);
			}
		}
		
		public void ShowChat (ISpeaker speaker, string text) {
			// A negative duration means no timer: the box stays until it is closed or hidden.
			ShowChat (speaker, text, -1);
		}

		public void ShowChat (ISpeaker speaker, string text, float duration) {
			ChatBox chatBox = GetChatBox (speaker);
			if (chatBox != null) {
				chatBox.Speaker = null;
				chatBox.TimeLeft = 0f;
				chatBox.SetVisible (false);
			}
			
			chatBox = GetChatBox ();
			chatBox.Speaker = speaker;
			
			ShowChat (chatBox, text, duration);
		}
		
		public void ShowChat (Vector3 worldPos, string text, float duration) {
			ChatBox chatBox = GetChatBox ();
			chatBox.Speaker = null;
			
			Vector2 viewportPos = Camera.main.WorldToScreenPoint (worldPos);
			viewportPos *= inverseScale;
			chatBox.Position = viewportPos;
			
			ShowChat (chatBox, text, duration);
		}
		
		private void ShowChat (ChatBox chatBox, string text, float duration) {
			// The node is kept so the coroutine can remove this exact entry in constant time.
			LinkedListNode<ChatBox> entryNode = activeChatBoxes.AddLast (chatBox);
			StartCoroutine (CManageChatBox (entryNode, text, duration));
		}
		
		private ChatBox GetChatBox (ISpeaker speaker) {
			if (activeChatBoxes.Count > 0) {
				foreach (ChatBox chatBox in activeChatBoxes) {
					if (chatBox.Speaker == speaker) {
						return chatBox;
					}
				}
			}
			return null;
		}
		
		private ChatBox GetChatBox () {
			ChatBox chatBox;
			
			if (chatBoxPool.Count > 0) {
				chatBox = chatBoxPool.Last.Value;
				chatBoxPool.RemoveLast ();
			} else {
				if (chatBoxPrefab == null) {
					chatBoxPrefab = Resources.Load<ChatBox> ("Prefabs/uGUI/ChatBox");
				}
				
				chatBox = Instantiate (chatBoxPrefab);
				chatBox.SetParent (chatTransform);
			}
			
			return chatBox;
		}
		
		private void Recycle () {
			if (activeChatBoxes.Count > 0) {
				// Stops the per-box coroutines and then does their ending work itself for every
				// active box.
				StopAllCoroutines ();
				
				foreach (ChatBox chatBox in activeChatBoxes) {
					if (chatBox.Speaker != null) {
						chatBox.Speaker = null;
					}
					chatBox.TimeLeft = 0f;
					chatBox.SetVisible (false);
					chatBoxPool.AddLast (chatBox);
				}
				
				activeChatBoxes.Clear ();
			}
		}
		
		private IEnumerator CManageChatBox (LinkedListNode<ChatBox> chatBoxNode, string text, float duration) {
			ChatBox chatBox = chatBoxNode.Value;
			chatBox.SetVisible (showChat);
			chatBox.Text = text;
			chatBox.TimeLeft = duration;
			
			if (duration > 0f) {
				// TimeLeft is reduced by frame time after each yielded frame; setting it to 0 from
				// CloseChat or ShowChat ends the loop on the next frame.
				while (chatBox.TimeLeft > 0f) {
					yield return null;
					chatBox.TimeLeft -= Time.deltaTime;
				}
				chatBox.SetVisible (false);
			} else {
				// While chat is switched off, a box that still has its speaker waits, hidden.
				while (chatBox.Visible || (!showChat && chatBox.Speaker != null)) yield return null;
			}
			
			// The box is unlinked by its node before its speaker is cleared, so GetChatBox cannot
			// find a pooled box.
			activeChatBoxes.Remove (chatBoxNode);
			chatBox.Speaker = null;
			chatBoxPool.AddLast (chatBox);
			
			
		}
		
		private void OnDisable () {
		    Recycle ();
		}
	}
}
