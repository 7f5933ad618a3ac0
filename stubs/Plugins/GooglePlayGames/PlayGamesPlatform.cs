// Stand-in for the Google Play Games plugin (PlayGamesPlatform) that AchievementManager and AchievementMenu activate.
// There is no account here: sign-in goes through UnityEngine.Social, which refuses, so nothing is shown.
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform instance;

        public static PlayGamesPlatform Instance
        {
            get { return instance ?? Activate(); }
        }

        public static PlayGamesPlatform Activate()
        {
            return instance ?? (instance = new PlayGamesPlatform());
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("PlayGamesPlatform: not signed in, achievements UI not shown");
        }
    }
}
