/// <summary>
/// Energy regenerating (J22): EnergyManager over AndroidEnergyApp and the energy app's Java side, as the
/// EnergyPanel shows it.
/// </summary>
public class EnergyTests : EngineTest
{
    [Fact]
    public void SpentEnergyComesBackOneEachDelayUpToThePool()
    {
        GameObject panel = Panel();
        Assert.Equal(("5", "00:00"), Shown(panel));

        // Spent as the level selection's Go spends it.
        PersonalManager pm = PersonalManager.Instance;
        for (int i = 0; i < 2; i++) Spend();
        Assert.Equal(("3", "10:00"), Shown(panel));
        EngineLoop.Run(59);
        Assert.Equal(("3", "00:10"), Shown(panel));
        EngineLoop.Frame();
        Assert.Equal(("4", "10:00"), Shown(panel));
        EngineLoop.Run(120);
        Assert.Equal(("5", "00:00"), Shown(panel));
        Assert.Equal(5, pm.Energy);
        Assert.Equal(0, EnergyManager.Seconds);
        Assert.Empty(EngineLoop.errors);

        // Closed at 2, the last increment saved 25 minutes before: the two regained meanwhile show at the start.
        for (int i = 0; i < 3; i++) Spend();
        pm.Save();
        Restart();
        PlayerPrefs.SetString("UnityEnergyApp.lastIncrementTime", (System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 25 * 60000).ToString());
        panel = Panel();
        Assert.Equal(("4", "05:00"), Shown(panel));
        Assert.Equal(4, PersonalManager.Instance.Energy);
    }

    [Fact]
    public void EnergyOverThePoolStartsItsDelayOnlyOnceSpentBelowIt()
    {
        GameObject panel = Panel();
        // A won level's refund, as GameManager gives it.
        PersonalManager.Instance.AddEnergy(1);
        EnergyManager.IncrementEnergy(1);
        Assert.Equal(("6", "00:00"), Shown(panel));
        Spend();
        EngineLoop.Run(100);
        Assert.Equal(("5", "00:00"), Shown(panel));
        Spend();
        Assert.Equal(("4", "10:00"), Shown(panel));
        EngineLoop.Run(59);
        Assert.Equal(("4", "00:10"), Shown(panel));
        Assert.Empty(EngineLoop.errors);
    }

    /// <summary>Ten seconds a frame, so that the 600 s delay passes in 60 frames.</summary>
    static GameObject Panel()
    {
        EngineLoop.frameTime = 10f;
        var panel = new GameObject("EnergyPanel");
        foreach (string t in new[] { "Count", "Timer" }) new GameObject(t).AddComponent<Text>().transform.SetParent(panel.transform, false);
        new GameObject("AddButton").AddComponent<Button>().transform.SetParent(panel.transform, false);
        panel.AddComponent<EnergyPanel>();
        EngineLoop.Frame();
        return panel;
    }

    static void Spend()
    {
        PersonalManager.Instance.UseEnergy();
        EnergyManager.UseEnergy();
    }

    static (string, string) Shown(GameObject panel)
    {
        return (panel.transform.Find("Count").GetComponent<Text>().text, panel.transform.Find("Timer").GetComponent<Text>().text);
    }

    public override void Dispose()
    {
        EngineLoop.frameTime = 1f / 30f;
        base.Dispose();
    }
}
