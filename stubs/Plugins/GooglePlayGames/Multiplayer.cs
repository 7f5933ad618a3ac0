// Stand-in for the Google Play Games plugin's multiplayer types that the first-commit fragments
// (InvitationBox.cs, ITurnBasedMatchesClient.cs) name; no match or invitation ever arrives here.
namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Invitation
    {
    }

    public class TurnBasedMatch
    {
    }
}
