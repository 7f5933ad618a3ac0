/// <summary>
/// The stages, in the order they unlock; the value indexes the level tables and the training maps.
/// </summary>
public enum StageType {
	Park,
	Canyon,
	DeepSea,
	Jungle,
	Landfill,
	BattleLab,
}
