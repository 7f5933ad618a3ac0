/*
 * Plays each game mode end to end. A test sets the GameManager statics a menu would set, builds
 * the level, then drives frames with EngineLoop.Run, whose optional predicate stops the run and
 * whose returned frame count some tests bound. Several predicates also act (killing, damaging,
 * clicking), so the action and the stop condition share one lambda and rely on &&
 * short-circuiting. Results are read from pm, the saved player data, after some extra frames once
 * play has stopped.
 */
using System.Collections.Generic;
using Object = UnityEngine.Object;

/// <summary>
/// The game modes as a level scene's GameManager builds them from the statics the menu sets, up to
/// the result PersonalManager saves.
/// </summary>
public class GameModeTests : LevelScene
{
    [Fact]
    public void ClearWaveLevelIsWonWhenItsLastWaveIsCleared()
    {
        GameManager.SetNormalGame(StageType.Park, 1); // "0#W|A#2": two waves of Boredom1 and 2, no time limit
        GameManager gm = Level();
        var playingAtWave = new List<bool>();
        // Records Playing at each wave start; two entries, both true, show the second wave still
        // began during play rather than after a result.
        gm.AddWaveStartedListener(w => playingAtWave.Add(gm.Playing));
        // Kill runs every frame as the left operand; !gm.Playing is only tested on frames where
        // Kill returns true.
        EngineLoop.Run(3000, () => Kill(gm, 99) && !gm.Playing);
        EngineLoop.Run(200);
        Assert.Equal(new[] { true, true }, playingAtWave);
        Assert.True(pm.IsAlmanacUnlocked(EnemyType.Boredom1) && pm.IsAlmanacUnlocked(EnemyType.Boredom2));
        Assert.True(pm.IsLevelCompleted(StageType.Park, 1));
        Assert.Equal(3, pm.GetStageInfo(StageType.Park).starCollected);
        Assert.Equal(200, pm.GetLevelBestScore(StageType.Park, 1)); // no damage 100 + no crystal 0 + in time 100
    }

    [Fact]
    public void CollectingLevelIsWonByItsQuestItems()
    {
        GameManager.SetNormalGame(StageType.Park, 19); // "1#C|AG#8@30": 30 crystals within 120 s
        GameManager gm = Level();
        EngineLoop.Run(60);
        // 29 crystals at the ranger's feet, one short of the 30 the quest needs, so the level must
        // still be playing.
        ItemManager.Instance.SpawnItem(CrystalColor.Red, gm.Character.Position, 29);
        EngineLoop.Run(5);
        Assert.True(gm.Playing);
        ItemManager.Instance.SpawnItem(CrystalColor.Red, gm.Character.Position);
        EngineLoop.Run(200);
        Assert.False(gm.Playing);
        Assert.Equal(203, pm.GetLevelBestScore(StageType.Park, 19)); // 30 crystals + Towa's 5% bonus score 3
    }

    [Fact]
    public void CollectingFromBoxesLevelIsWonByBreakingItsQuestBoxes()
    {
        GameManager.SetNormalGame(StageType.Park, 4); // "0#CB|AG#8@20": 20 crystals, a fifth from each quest box broken
        // The box prefab is registered with its components before Level, so the level can
        // instantiate it.
        Add(Prefab("Prefabs/Prop/QuestWoodenBox"), ".", typeof(Animation), typeof(Rigidbody), typeof(BoxCollider), typeof(PropDamageable), typeof(QuestWoodenBox));
        GameManager gm = Level();
        Scene("QuestSpawn", "1", "2", "3", "4", "5").tag = "QuestSpawn"; // the scene's box markers
        // Waits until five live boxes exist, one per marker.
        EngineLoop.Run(300, () => QuestBoxes().Length == 5);
        EngineLoop.Run(5);
        foreach (QuestWoodenBox box in QuestBoxes())
        {
            box.Position = new Vector3(1, 0, 1); // landed beside the ranger, as gravity would drop it
            // 1000 damage breaks each box; broken boxes drop out of QuestBoxes, as the Empty check
            // below confirms.
            box.GetComponent<Damageable>().ApplyDamage(gm.Character, 1000, AttackType.Normal);
        }
        EngineLoop.Run(300, () => !gm.Playing);
        Assert.Empty(QuestBoxes());
        Assert.False(gm.Playing);
        EngineLoop.Run(200);
        Assert.True(pm.IsLevelCompleted(StageType.Park, 4));
    }

    [Fact]
    public void AFishTheAnemoneSummonedCountsOneKillAndFreesItsSlot()
    {
        GameManager.SetNormalGame(StageType.DeepSea, 3); // "1#K|AG#50": an anemone and endless fish, 50 kills within 75 s
        Enemy("BoredAnemon", typeof(BoredAnemon), typeof(EnemyDamageable));
        Resources.Load<Animation>("Prefabs/Enemy/BoredAnemon")["Summon"].length = 1.5f; // as its clip has it
        Enemy("BoredFish", typeof(BoredFish), typeof(EnemyDamageable), "ArmaDeIkan/Base/Body1/Neck/Head/EAttackTrigger", typeof(BoxCollider));
        Enemy("BoredClam", typeof(BoredClam), typeof(EnemyDamageable), "ArmaDeKerang/Body/EAttackTrigger", typeof(BoxCollider));
        GameManager gm = Level();
        BoredAnemon anemone = null;
        // The assignment inside the predicate keeps the anemone found, for use after the run; it
        // stops once the anemone has summoned its first fish.
        EngineLoop.Run(900, () => (anemone = gm.GetActiveEnemies().OfType<BoredAnemon>().FirstOrDefault()) != null && anemone.EnemySlaves[0] != null);
        Enemy fish = anemone.EnemySlaves[0];
        // The blow below is dealt only after the fish's invincibility has ended.
        EngineLoop.Run(60, () => !fish.Invincible);
        fish.GetComponent<Damageable>().ApplyDamage(gm.Character, 100000, AttackType.Normal);
        EngineLoop.Run(300, () => !fish.gameObject.activeSelf);
        EngineLoop.Run(5);
        // 1/50 shows the summoned fish counted as exactly one kill.
        Assert.Equal("- Kill 50 Boredoms (1/50)", Text(gm.PlayGUI, "HUD/MissionPanel/Text"));
        Assert.DoesNotContain(fish, anemone.EnemySlaves);
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void TimedLevelIsLostWhenTimeRunsOutAndTheContinueCostsFiveCoins()
    {
        GameManager.SetNormalGame(StageType.Park, 19);
        GameManager gm = Level();
        int frames = EngineLoop.Run(5000, () => !gm.Playing);
        // 120*30 = 3600 to 127*30 = 3810 frames, the 120 s limit at 30 frames a second plus a few
        // seconds of slack.
        Assert.InRange(frames, 120 * 30, 127 * 30);
        EngineLoop.Run(60);
        var lose = Object.FindObjectOfType<LoseWindow>();
        Assert.Contains("extra 30 Seconds", lose.transform.Find("Content/Text").GetComponent<Text>().text);
        Button retry = lose.transform.Find("Content/RetryButton").GetComponent<Button>();
        retry.onClick.Invoke();
        // Without coins, the retry only shows a message and play stays stopped.
        EngineLoop.Run(30);
        Assert.Equal("You don't have enough coins.", Object.FindObjectOfType<MessageWindow>().transform.Find("Content/MessageText").GetComponent<Text>().text);
        Assert.False(gm.Playing);

        // Exactly the five the continue costs, so coins end at 0. The resumed run must last 840 to
        // 960 frames, about the 30 extra seconds.
        pm.AddCoin(5);
        retry.onClick.Invoke();
        EngineLoop.Run(30);
        Assert.Equal(0, pm.Coins);
        Assert.True(gm.Playing);
        Assert.InRange(EngineLoop.Run(5000, () => !gm.Playing), 28 * 30, 32 * 30);
    }

    [Fact]
    public void BossLevelIsWonWhenTheBossDies()
    {
        GameManager.SetBossGame(StageType.Canyon, false);
        GameManager gm = Level();
        // The special, tapped as soon as the HUD is up: its blow comes before the first wave has spawned the boss.
        OwnRanger ranger = gm.Character;
        EngineLoop.Run(2);
        ranger.SpecialPoint = ranger.Stat.maxSP;
        Control(gm, "HenshinButton").onClick.Invoke();
        EngineLoop.Run(60, () => ranger.RangerMode && !ranger.IsStartingRangerMode);
        Control(gm, "HenshinButton").onClick.Invoke();
        EngineLoop.Run(90, () => ranger.SpecialPoint == 0);
        // The special's blow lands while no BossCanyon2 exists yet, and ends with SP spent and
        // time scale back at 1.
        Assert.Null(Object.FindObjectOfType<BossCanyon2>());
        Assert.Equal((0, 1f), (ranger.SpecialPoint, Time.timeScale));
        Assert.Empty(EngineLoop.errors);
        EngineLoop.Run(3000, () =>
        {
            var boss = Object.FindObjectOfType<BossCanyon2>();
            // Each frame, the boss is hit as soon as it exists and can take damage.
            if (boss != null && !boss.Invincible) boss.GetComponent<Damageable>().ApplyDamage(gm.Character, 100000, AttackType.Normal);
            return !gm.Playing;
        });
        EngineLoop.Run(200);
        Assert.True(pm.IsAlmanacUnlocked(EnemyType.BossCanyon));
        // The score is saved under the true flag, and the false entry stays 0.
        Assert.Equal(200, pm.GetBossBestScore(StageType.Canyon, true));
        Assert.Equal(0, pm.GetBossBestScore(StageType.Canyon, false));
    }

    [Fact]
    public void TrainingGroundRewardsEachKillTierPassedWhenTheRangerFalls()
    {
        pm.TutorialTrainingGround = true;
        GameManager.TrainingGround = true;
        GameManager gm = Level();
        int strawberries = Held(ItemType.Strawberry), candies = Held(ItemType.Candy), carrots = Held(ItemType.Carrot);
        EngineLoop.Run(9000, () => Kill(gm, 26) && kills == 26);
        EngineLoop.Run(30);
        // A null attacker is passed; the blow only has to bring the ranger down.
        gm.Character.GetComponent<Damageable>().ApplyDamage(null, 100000, AttackType.Normal);
        // Flips mouse button 0 each frame; the assignment yields the new value, so !gm.Playing is
        // checked only on frames where the button went down.
        EngineLoop.Run(3000, () => (Input.mouseButtonsDown[0] = !Input.mouseButtonsDown[0]) && !gm.Playing);
        int seconds = (int)Time.time;
        EngineLoop.Run(200);
        Assert.Equal(new[] { strawberries + 1, candies + 1, carrots }, new[] { Held(ItemType.Strawberry), Held(ItemType.Candy), Held(ItemType.Carrot) });
        // For example, with 100 seconds played the score must lie in 26+90-3 = 113 to 26+100 =
        // 126.
        Assert.InRange(pm.HighScoreTrainingGround, 26 + seconds * 9 / 10 - 3, 26 + seconds); // kills + seconds played
    }

    static QuestWoodenBox[] QuestBoxes()
    {
        // Only objects active in the hierarchy count, which leaves out the prefab held under the
        // inactive Assets holder and any box deactivated when broken.
        return GameObject.AllLive.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<QuestWoodenBox>()).Where(b => b != null).ToArray();
    }

    /// <summary>How many of the item the player holds, in the inventory and in storage.</summary>
    static int Held(ItemType type)
    {
        // Stacks of the same type are summed across inventory and storage, so a reward counts
        // wherever it lands.
        return Inventory.Instance.GetItems().Concat(pm.GetStorageItems()).Where(i => i.Type == type).Sum(i => i.Quantity);
    }
}
