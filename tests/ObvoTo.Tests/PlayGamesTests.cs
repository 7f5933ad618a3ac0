/// <summary>
/// Google Play Games achievements (J26), whose sign-in is refused here.
/// </summary>
public class PlayGamesTests : EngineTest
{
    [Fact]
    public void RefusedSignInLeavesPlayServiceOffWhileALocalAchievementStillUnlocks()
    {
        PersonalManager pm = PersonalManager.Instance;
        pm.AskPlayService = true;
        // Coins spent unlock "Premium Squad", checked in the shop scene.
        pm.AddCoin(1);
        pm.UseCoins(1);
        var manager = new GameObject().AddComponent<AchievementManager>();
        Assert.False(pm.AskPlayService);

        string unlocked = null;
        manager.OnNewAchievement += info => unlocked = info.title;
        Application.LoadLevel((int)Level.GachaShop);
        EngineLoop.Run(3);
        Assert.Equal("Premium Squad", unlocked);
        Assert.Equal(0, pm.GetAchievementStates()[16]);
        Assert.False(pm.AskPlayService);
        Assert.Empty(EngineLoop.errors);
    }
}
