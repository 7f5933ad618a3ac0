using UnityEngine;

/// <summary>
/// Singleton used to control bot's behavior while it jumps up.
/// </summary>

public class BotJumpUpStateAI : State<RangerBot>
{
	private BotJumpUpStateAI() {}
	
	public static readonly BotJumpUpStateAI Instance = new BotJumpUpStateAI();
	
	public void Enter(RangerBot bot) 
	{
		Debug.Log ("Bot Entering Jump Up...");
		bot.BotAnimation.Play("JumpUp");
		bot.Jump();
	}	
	public void Execute(RangerBot bot) 
	{
			bot.MoveLookAt();
			bot.RigidMovePosition();
		
		// A negative vertical velocity means the peak has passed, so the falling state takes over
		// from here.
		if(bot.Velocity.y<0)
		{
			bot.GetFSM().ChangeState(BotJumpDownStateAI.Instance);
		}
	}	
	public void Exit(RangerBot bot) 
	{
		bot.BotAnimation.Stop();
	}
}
