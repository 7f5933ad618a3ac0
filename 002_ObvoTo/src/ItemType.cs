/// <summary>
/// Every item kind. The numbers are data (level codes, saved storage, Bluetooth messages) and
/// fixed numbers in the code read them: Ammo to Crystal are 4 to 8 and the foods 12 to 19 in the
/// order of UIManager's item textures. The other names on a food's or a ball's number are older
/// names of it, kept for the range checks and offsets that use them. ToString gives the item's
/// own name only with the names of one number in the order written here, since .NET finds a name
/// by halving the sorted list.
/// </summary>
public enum ItemType {
	Coin = 0,
	Energy = 1,
	Health = 2,
	Special = 3,
	Ammo = 4,
	// HP balls, small to large
	NormalBall = 5, Ball1 = 5, HealBall1 = 5, Food1 = 5, AmmoPack = 5, SBall = 5,
	MBall = 6,
	Food3 = 7, LBall = 7, SpecialBar = 7,
	Crystal = 8,
	// three weapons from Pistol; 10 has no name of its own
	Pistol = 9,
	Bazooka = 11,
	// foods: HP from Strawberry to Peach, Ranger Points from Candy to Lollipop
	HealBox1 = 12, HealthPotion = 12, HealthSmall = 12, Life = 12, Strawberry = 12, RANGER_1 = 12, Weapon_Gasoline = 12,
	Carrot = 13,
	Banana = 14,
	Melon = 15,
	HealthLarge = 16, RANGER_5 = 16, Peach = 16,
	Candy = 17,
	IceCream = 18,
	Lollipop = 19, RANGER_8 = 19, Accel = 19, Weapon_Screw = 19, YellowCandy = 19,
	// mystery boxes
	Box = 20, MysteryBox = 20,
	SilverMysteryBox = 21,
	GoldenMysteryBox = 22,
	Spiky = 23,
	SpikyGirl = 24,
	SpikyMonkey = 25,
}
