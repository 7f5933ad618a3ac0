/// <summary>
/// The rangers. The value indexes the per-ranger tables and equals the ranger's GameIAP.Durable.
/// </summary>
public enum RangerType {
	Tako,
	Pinat,
	Tarra,
	Jasteen,
	Towa,
}
