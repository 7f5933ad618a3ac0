/*
 * Shows floating damage numbers under this canvas using a pool of DamageText objects. ShowDamage
 * takes a text from textPool, or instantiates one, adds it to activeTexts and starts a coroutine.
 * That coroutine shows the text and, once it is no longer Visible, moves it back to the pool.
 * Critical hits run the same coroutine inside one that applies a larger size and a highlight
 * color, then restores both afterwards. Disabling the component stops all coroutines and returns
 * every active text to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ObvoTo.UI {
    [RequireComponent(typeof(Canvas))]
    public class DamageGUI : MonoBehaviour {
        private Transform guiTransform;
        private LinkedList<DamageText> textPool;
        /// <summary>
        /// Texts currently on screen. The node returned by AddLast lets each coroutine remove its
        /// own entry directly.
        /// </summary>
        private LinkedList<DamageText> activeTexts;

        private const int focusSize = 40;
        private const int normalSize = 26;
        private const int critFocusSize = 50;
        private readonly Color critColor = new Color32(254, 184, 39, 255);

        private GameObject prefab;

        /// <summary>
        /// Applied to new texts and to all active ones, so toggling it also affects numbers already
        /// on screen.
        /// </summary>
        private bool showDamage = true;

        void Awake() {
            this.guiTransform = GetComponent<Transform>();
            this.textPool = new LinkedList<DamageText>();
            this.activeTexts = new LinkedList<DamageText>();
            this.prefab = Resources.Load<GameObject>("Prefabs/uGUI/DamageText");
        }

        public void ShowDamage(bool show) {
            showDamage = show;
            if (activeTexts.Count > 0) {
                foreach (DamageText text in activeTexts) {
                    text.ShowText = showDamage;
                }
            }
        }

        public void ShowDamage(Transform target, int damage, bool crit = false) {
            DamageText text = this.GetText();
            text.ShowText = showDamage;
            LinkedListNode<DamageText> textNode = this.activeTexts.AddLast(text);
            if (crit) {
                StartCoroutine(CShowCritDamage(textNode, target, damage));
            } else {
                StartCoroutine(CShowDamage(textNode, target, damage));
            }
        }

        private IEnumerator CShowDamage(LinkedListNode<DamageText> textNode, Transform target, int damage) {
            DamageText text = textNode.Value;
            text.Show(target, damage);
            // Waits one frame before polling Visible, so the text is not returned on the same
            // frame it was shown.
            yield return null;
            while (text.Visible) {
                yield return null;
            }
            this.activeTexts.Remove(textNode);
            this.textPool.AddLast(text);
        }

        private IEnumerator CShowCritDamage(LinkedListNode<DamageText> textNode, Transform target, int damage) {
            DamageText text = textNode.Value;
            int focus = text.FocusSize;
            Color color = text.TextColor;
            // The previous focus size and color are saved so the pooled text returns to the normal
            // style after the crit display.
            text.SetSize(critFocusSize, normalSize);
            text.TextColor = critColor;
            // Waits for the whole normal display, including the return to the pool, before
            // restoring the style.
            yield return StartCoroutine(CShowDamage(textNode, target, damage));
            text.TextColor = color;
            text.SetSize(focus, normalSize);
        }

        private DamageText GetText() {
            DamageText text;
            if (textPool.Count > 0) {
                text = textPool.First.Value;
                textPool.RemoveFirst();
            } else {
                GameObject go = (GameObject) Instantiate(prefab);
                text = go.GetComponent<DamageText>();
                text.SetSize(focusSize, normalSize);
                // Passing false keeps the prefab's local layout relative to the canvas instead of
                // its world position. The new text stays inactive until it is shown.
                go.transform.SetParent(this.guiTransform, false);
                go.SetActive(false);
            }
            return text;
        }

        private void Recycle() {
            if (activeTexts.Count > 0) {
                // Stopping the coroutines first keeps them from later removing or re-pooling texts
                // that are pooled here.
                StopAllCoroutines();
                foreach (DamageText text in activeTexts) {
                    text.Visible = false;
                    textPool.AddLast(text);
                }
                activeTexts.Clear();
            }
        }

        void OnDisable() {
            Recycle();
        }
    }
}
