/// <summary>
/// The goal of the level being played.
/// </summary>
public enum GameMode {
	ClearWave,
	Kill,
	Collecting,
	Boss,
	Tutorial,
	Versus,
}
