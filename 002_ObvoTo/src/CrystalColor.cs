/// <summary>
/// Crystal colors from the most common to the rarest.
/// </summary>
public enum CrystalColor {
	Red,
	Orange,
	Yellow,
	Green,
	Blue,
	Purple,
}
