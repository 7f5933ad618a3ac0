using UnityEngine;

/// <summary>
/// Anything that shows a health bar over itself while it is near the camera.
/// </summary>
public interface IHealthTrackable {
	TrackType TrackType { get; }
	bool HealthTracked { get; set; }
	Vector3 HealthPosition { get; }
}
