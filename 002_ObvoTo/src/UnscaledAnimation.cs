/*
 * Plays a legacy Animation clip against real time, so it keeps advancing while Time.timeScale is
 * slowed or zero. Play starts a coroutine that each frame adds unscaled delta time and writes it
 * into the clip's state time. Pause and Resume only toggle that counting.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Animation that does not affected by Time.timeScale
/// </summary>
public class UnscaledAnimation : MonoBehaviour
{
	/////////////////
	#region Fields

	Animation anim;
	float time;
	bool isRunning;
	IEnumerator playRoutine;

	#endregion
	#region MonoBehaviour

	void Awake()
	{
		anim = GetComponent<Animation>();
	}

	#endregion
	#region Customs

	public void Play(string name)
	{
		Stop();
		if (playRoutine != null)
		{
			StopCoroutine(playRoutine);
		}
		time = 0;
		isRunning = true;
		playRoutine = CPlay(name);
		StartCoroutine(playRoutine);
	}

	public void Stop()
	{
		isRunning = false;
		if (anim.isPlaying) 
		{
			anim.Stop();
		}
	}

	public void Pause()
	{
		isRunning = false;
	}

	public void Resume()
	{
		isRunning = true;
	}

	#endregion
	#region Coroutine

	IEnumerator CPlay(string name)
	{
		AnimationState state = anim[name];
		anim.Play(name);
		// The loop ends once the Animation stops, either through Stop or when the clip finishes.
		while (anim.isPlaying)
		{
			if (isRunning)
			{
				time += Time.unscaledDeltaTime;
				state.time = time;
			}
			yield return null;
		}
	}

	#endregion
}
