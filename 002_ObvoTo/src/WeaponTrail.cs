using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Trail left by a swung weapon: Iterate samples where the weapon is, UpdateTrail drops the samples older
/// than time and eases time toward the fade time. Drawing the trail mesh is the engine's part.
/// </summary>
public class WeaponTrail : MonoBehaviour {
	/// <summary>
	/// How long, in seconds, a sample stays in the trail; 0 is no trail.
	/// </summary>
	public float time;
	private float fadeTime, fadeSpeed;
	private Transform trailTransform;
	private List<Vector3> points = new List<Vector3>();
	private List<float> pointTimes = new List<float>();

	void Awake() {
		trailTransform = transform;
	}

	/// <param name='fadeTime'>
	/// The time the trail length eases to, at fadeSpeed per second.
	/// </param>
	public void SetTime(float trailTime, float fadeTime, float fadeSpeed) {
		time = trailTime;
		this.fadeTime = fadeTime;
		this.fadeSpeed = fadeSpeed;
		if(time <= 0f) {
			ClearTrail();
		}
	}

	public void Iterate(float iterateTime) {
		points.Add(trailTransform.position);
		pointTimes.Add(iterateTime);
	}

	public void UpdateTrail(float currentTime, float deltaTime) {
		time = Mathf.Lerp(time, fadeTime, deltaTime * fadeSpeed);
		int old = 0;
		while(old < pointTimes.Count && currentTime - pointTimes[old] > time) {
			old++;
		}
		points.RemoveRange(0, old);
		pointTimes.RemoveRange(0, old);
	}

	public void ClearTrail() {
		points.Clear();
		pointTimes.Clear();
	}
}
