/// <summary>
/// Gift states as saved. A special gift ready to open is Claimable; today's unopened daily gift is
/// Notified. A battle reward goes from -1 (not won) to 0 (claimable) once enough friends are beaten.
/// </summary>
public enum GiftState {
	Claimable = -1,
	Notified = 0,
}
