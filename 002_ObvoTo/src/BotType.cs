/// <summary>
/// The ranger's animal bot, one per ranger in RangerType order.
/// </summary>
public enum BotType {
	Dolphin,
	Grasshopper,
	Bird,
	Dog,
	Frog,
}
