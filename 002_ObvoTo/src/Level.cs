/// <summary>
/// Scene build indices, compared with Application.loadedLevel. 0 is the patcher's scene and 1 the
/// one it loads; the battle scenes start at 15, where LoadingGate starts showing ads.
/// </summary>
public enum Level {
	PersonalInfo = 3,
	GachaShop = 4,
	SR_Egg_Park = 15,
}
