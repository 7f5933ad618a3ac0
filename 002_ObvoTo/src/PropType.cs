/// <summary>
/// Destructible props.
/// </summary>
public enum PropType {
	WoodenBox,
	TrashContainer,
}
