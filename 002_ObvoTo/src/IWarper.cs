/// <summary>
/// A ranger whose combo warps it to its target; told when the warp starts and ends.
/// </summary>
public interface IWarper {
	void OnWarpStart();
	void OnWarpEnd();
}
