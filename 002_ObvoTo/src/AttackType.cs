/// <summary>
/// How a hit moves its target.
/// </summary>
public enum AttackType {
	None,
	Normal,
	Knockback,
}
