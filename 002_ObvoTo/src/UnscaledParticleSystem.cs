/*
 * Replays a ParticleSystem against real time so it still runs while Time.timeScale is slowed or
 * zero. Play starts a coroutine that accumulates unscaled delta time and re-simulates the system
 * from the start up to that time each frame. Pause and Resume gate the accumulation, and both Stop
 * and disabling halt and clear the particles.
 */
using UnityEngine;
using System.Collections;

public class UnscaledParticleSystem : MonoBehaviour 
{
	#region Fields

	ParticleSystem particleSys;
	float time;
	bool isRunning;
	bool isPlaying;

	#endregion


	#region Properties

	public bool IsPlaying 
	{
		get { return isPlaying; }
	}

	#endregion


	#region MonoBehaviour

	void Awake()
	{
		particleSys = particleSystem;
	}

	void OnEnable()
	{
		// Reset the elapsed time when the component is enabled
		time = 0;
	}

	void OnDisable()
	{
		isPlaying = false;
		particleSys.Stop();
		particleSys.Clear();
	}

	#endregion


	#region Method

	public void Play()
	{
		if (time > 0)
		{
			time = 0;
		}
		isRunning = true;
		StopAllCoroutines();
		StartCoroutine(CPlay());
	}
	
	public void Stop()
	{
		StopAllCoroutines();
		isRunning = false;
		isPlaying = false;
		particleSys.Stop();
		particleSys.Clear();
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


	#region CoRoutine

	IEnumerator CPlay() 
	{
		// Set it playing
		isPlaying = true;

		while (enabled)
		{
			yield return null;
			if (isRunning)
			{
				time += Time.unscaledDeltaTime;
				// Lerp clamps t to 0..1, so currTime is the elapsed time capped at the duration:
				// with a 2 s duration, 3 s elapsed gives 2.
				var t = time / particleSys.duration; // inter t from 0 to 1
				var currTime = Mathf.Lerp(0, particleSys.duration, t); // interpolate
				particleSys.Simulate(currTime, true);
				
				if (particleSys.time >= particleSys.duration)
				{
					particleSys.Stop();
					particleSys.Clear();
					break;
				}
			}
		}

		isPlaying = false;
	}

	#endregion
}
