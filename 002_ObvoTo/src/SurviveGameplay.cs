/// <summary>
/// Survival mode: running out the timer counts as a win, with no mission text.
/// </summary>
class SurviveGameplay : TimeTrialGameplay
{
	public SurviveGameplay(GameLevel lv) : base(lv)
	{

	}

	protected override void OnTimeTrialEnd ()
	{
		OnWin();
	}

	protected override string GetMissionText()
	{
		return string.Empty;
	}
}
