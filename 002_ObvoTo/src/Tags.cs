/// <summary>
/// Tag names of the scene objects.
/// </summary>
public static class Tags {
	public const string PLAYER = "Player";
	public const string ENEMY = "Enemy";
	public const string FINISH = "Finish";
}
