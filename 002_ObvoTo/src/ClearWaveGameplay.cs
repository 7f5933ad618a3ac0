/// <summary>
/// Runs the level's waves in order through Gameplay (each start raises WaveStarted) and wins once
/// the last wave is cleared.
/// </summary>
class ClearWaveGameplay : Gameplay
{
	private int wavesCleared;

	public ClearWaveGameplay(GameLevel lv) : base(lv)
	{
	}

	public override bool LastEnemy
	{
		get {
			return IsWaveSpawned && ActiveEnemyCount == 1 && wave >= level.WaveCount;
		}
	}

	/// <summary>
	/// Runs each time a wave is cleared; after the last one it wins and starts no further wave.
	/// </summary>
	protected override bool OnWaveEnd() {
		wavesCleared = wave;
		UpdateMissionText();
		if (base.OnWaveEnd()) {
			return true;
		}
		OnWin();
		return false;
	}

	protected override string GetMissionText() {
		return "- Clear all " + level.WaveCount + " waves (" + wavesCleared + "/" + level.WaveCount + ")";
	}
}
