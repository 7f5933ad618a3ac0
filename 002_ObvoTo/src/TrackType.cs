/// <summary>
/// What an off-screen marker points at; the value indexes the marker sprites, and 2 and 3 are enemies.
/// </summary>
public enum TrackType {
	Ammo,
	Weapon,
	Enemy,
	Boss,
}
