/*
 * Counts a level's time down one second per step from the first wave, updating the GUI, and calls
 * the subclass's OnTimeTrialEnd at zero. Waves keep cycling. Resuming with time left resumes
 * normally; with time spent, it grants 30 more seconds instead.
 */
using System.Collections;
using UnityEngine;

abstract class TimeTrialGameplay : Gameplay
{
	int time;

	public TimeTrialGameplay(GameLevel lv) : base(lv)
	{
		time = lv.Time;

		if(time > 0)
		{
			playGUI.ShowTimer();
			playGUI.UpdateTimer(time);

			WaveStarted += HandleOnWaveStarted;
		}
	}

	public override bool LastEnemy
	{
		get
		{
			return false;
		}
	}
	
	void HandleOnWaveStarted (int wave)
	{
		// Unsubscribing makes only the first wave start the timer.
		WaveStarted -= HandleOnWaveStarted;
		StartCoroutine(StartTimer());
	}

	IEnumerator StartTimer()
	{
		while(time > 0)
		{
			yield return new WaitForSeconds(1f);
			time--;
			OnTimerChanged();
		}

		OnTimeTrialEnd();
	}

	void OnTimerChanged()
	{
		playGUI.UpdateTimer(time);
	}

	protected abstract void OnTimeTrialEnd();

	protected override bool OnWaveEnd()
	{
		Debug.Log("Wave End");

		if(wave >= 5)
		{
			// From wave 5 onward the next wave is random.
			wave = Random.Range(0, level.WaveCount);
		}
		else if(wave == level.WaveCount)
		{
			wave = 0;
		}

		Debug.Log("next wave= " + wave);
		return true;
	}
	
	protected override void Resume()
	{
		bool trialMode = level.Time > 0;

		if(!trialMode || time > 0)
		{
			base.Resume();
		}
		else
		{
			time = 30;
			playGUI.UpdateTimer(time);
		}

		if(trialMode)
			StartCoroutine(StartTimer());
	}
}
