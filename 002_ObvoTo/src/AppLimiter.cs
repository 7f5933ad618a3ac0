/*
 * Caps total play time across sessions at 48 hours. Elapsed seconds are loaded from PlayerPrefs in
 * Start, counted up by a coroutine while the game runs, and saved when the application quits.
 * Below the cap the coroutine first routes to the main menu or the tutorial and then keeps
 * counting. Once the cap is reached it closes any visible windows, shows a thank-you message and
 * quits after that message is gone.
 */
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Events;

class AppLimiter : MonoBehaviour
{
    const string key = "TIME";
    /// <summary>
    /// 48 * 60 * 60 = 172800 seconds.
    /// </summary>
    const int limitSeconds = 48 * 60 * 60;
    int time;

    void Start()
    {
        DontDestroyOnLoad(gameObject);
        time = PlayerPrefs.GetInt(key, 0);
        StartCoroutine(CheckPlayTime());
    }

    IEnumerator CheckPlayTime()
    {
        if (time < limitSeconds)
        {
            if(GameSettings.TutorialFinished)
            {
                Application.LoadLevel("MainMenu");
            }
            else
            {
                GameManager.Tutorial = true;
                LoadingGate.Load("Tutorial");
            }

            yield return new WaitForSeconds(1);

            Stopwatch stopwatch = Stopwatch.StartNew();
            while (time < limitSeconds)
            {
                while (stopwatch.ElapsedMilliseconds < 1000)
                {
                    yield return null;
                }
                // Adds whole seconds only: 1016 ms elapsed adds 1, and the 16 ms remainder is
                // discarded when the stopwatch restarts.
                time += (int)(stopwatch.ElapsedMilliseconds / 1000);
                stopwatch.Reset();
                stopwatch.Start();
            }
        }
        else
        {
            yield return null;
        }

        if(UIManager.AnyVisibleWindow)
        {
            UIManager.HidePopup();
            UIManager.HideWindow();
        }

		UIManager.ShowMessage("Thank You!",
             "Your playtime has exceeded the maximum allowed time. " +
             "Kindly wait for the upcoming release to play the full version.", null);

        yield return null;

        // Wait for popup hides
        while (UIManager.AnyVisibleWindow)
        {
            yield return null;
        }

        Application.Quit();
    }

    void OnApplicationQuit()
    {
        PlayerPrefs.SetInt(key, time);
    }
}
