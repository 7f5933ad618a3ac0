/// <summary>
/// Index into a stage's boss states.
/// </summary>
public enum BossType {
	Normal,
}
