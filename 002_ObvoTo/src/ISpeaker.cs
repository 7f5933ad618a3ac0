using UnityEngine;

/// <summary>
/// Anything a chat box can follow.
/// </summary>
public interface ISpeaker {
	Transform ChatTransform { get; }
}
