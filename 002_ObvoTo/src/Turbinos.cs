/// <summary>
/// Spin speed of the Deep Sea turbines, set by the Deep Sea boss.
/// </summary>
public static class Turbinos {
	public static float Speed { get; set; }
}
