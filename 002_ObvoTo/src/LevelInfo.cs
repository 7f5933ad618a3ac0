/// <summary>
/// Pairs a level's default ranger with its mission text, both fixed at construction.
/// </summary>
internal struct LevelInfo {
    public readonly RangerType DefaultRanger;
    public readonly string Mission;
    
    public LevelInfo(RangerType defaultRanger, string mission) {
        DefaultRanger = defaultRanger;
        Mission = mission;
    }
}
