/// <summary>
/// Laser gun tiers, lowest first. The name is the gun's prefab folder.
/// </summary>
public enum GunType {
	Gun1,
	Gun2,
	Gun3,
	Gun4,
	Gun5,
}
