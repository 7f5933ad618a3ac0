using UnityEngine;

/// <summary>
/// Anything that gets a marker at the screen edge while it is out of view.
/// </summary>
public interface ITrackable {
	TrackType TrackType { get; }
	bool Tracked { get; set; }
	bool Visible { get; }
	Vector3 WorldPosition { get; }
	Vector3 ViewportPosition { get; set; }
}
