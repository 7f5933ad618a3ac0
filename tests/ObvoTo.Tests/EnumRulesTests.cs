/// <summary>
/// The orders and names of the game's enums that its casts, offsets and resource paths rely on.
/// </summary>
public class EnumRulesTests
{
    [Fact]
    public void EachStageHasItsBossAfterZackAndItemsKeepTheirOwnNames()
    {
        // Each boss follows Zack in StageType order, so Zack plus a stage's number gives that
        // stage's boss.
        Assert.Equal(EnemyType.BossPark, EnemyType.Zack + (int)StageType.Park);
        Assert.Equal(EnemyType.BossCanyon, EnemyType.Zack + (int)StageType.Canyon);
        Assert.Equal(EnemyType.BossDeepSea, EnemyType.Zack + (int)StageType.DeepSea);
        Assert.Equal(EnemyType.BossJungle, EnemyType.Zack + (int)StageType.Jungle);
        Assert.Equal(EnemyType.BossLandfill, EnemyType.Zack + (int)StageType.Landfill);
        // Each name on the left shares its value with the expected name, and ToString must return
        // the expected one.
        Assert.Equal("SBall", ItemType.NormalBall.ToString());
        Assert.Equal("Strawberry", ItemType.RANGER_1.ToString());
        Assert.Equal("Peach", ItemType.HealthLarge.ToString());
        Assert.Equal("Lollipop", ItemType.Weapon_Screw.ToString());
        Assert.Equal("MysteryBox", ItemType.Box.ToString());
        // Strawberry through YellowCandy form one run; the +1 counts both ends, giving eight.
        Assert.Equal(8, ItemType.YellowCandy - ItemType.Strawberry + 1);
    }
}
