/*
 * Reveals dialog text in a UI Text one character at a time on a coroutine, waiting about textDelay
 * seconds between characters. ShowText cancels any reveal still running before starting the new
 * one, so only the latest string is typed out.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Text;

namespace ObvoTo.UI
{
    public class TextHelper : MonoBehaviour
    {
        private bool skip = false;

        private Text titleText;

        [SerializeField, Tooltip("Text object for displaying dialog text")]
        private Text displayText;

        [SerializeField, Tooltip("Delay between character in second")]
        private float textDelay = 0.02f;

        private IEnumerator showTextRoutine;

        private void Update()
        {
        }

        public void ShowText(string text)
        {
            // Stops the earlier reveal so two coroutines never write into displayText at once.
            if (showTextRoutine != null)
                StopCoroutine(showTextRoutine);

            showTextRoutine = CShowText(text);
            StartCoroutine(showTextRoutine);
        }

        private IEnumerator CShowText(string text)
        {
            StringBuilder displayedText = new StringBuilder(text.Length);
            foreach(char c in text)
            {
                // When skip is set, the whole string is shown at once and the coroutine ends. The
                // flag is also checked inside the wait loop, so a skip takes effect without
                // waiting out the current delay.
                if (this.skip)
                {
                    this.displayText.text = text;
                    yield break;
                }

                displayedText.Append(c);
                this.displayText.text = displayedText.ToString();

                // Adds up frame time until textDelay has passed. If UIHelper.DeltaTime reports
                // about 0.0167 s per frame, then with the default 0.02 s each character stays for
                // two frames.
                float t = 0f;
                while (t < this.textDelay && !this.skip)
                {
                    yield return null;
                    t += UIHelper.DeltaTime;
                }
            }
            showTextRoutine = null;
        }
    } // end class
}
