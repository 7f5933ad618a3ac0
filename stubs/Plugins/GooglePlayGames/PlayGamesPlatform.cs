// Stand-in for the Google Play Games plugin (PlayGamesPlatform) that AchievementManager and AchievementMenu activate.
// There is no account here: sign-in goes through UnityEngine.Social, which refuses, so nothing is shown.
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("PlayGamesPlatform: not signed in, achievements UI not shown");
        }
    }
}
