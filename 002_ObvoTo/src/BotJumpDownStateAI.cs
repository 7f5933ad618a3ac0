using UnityEngine;

/// <summary>
/// Singleton used to control bot's behavior while it falls after a jump.
/// </summary>

public class BotJumpDownStateAI : State<RangerBot>
{
	private BotJumpDownStateAI() {}
	
	public static readonly BotJumpDownStateAI Instance = new BotJumpDownStateAI();
	
	public void Enter(RangerBot bot) 
	{
		Debug.Log ("Entering Jump Down...");
		bot.BotAnimation.Play("JumpDown");
	}	
	public void Execute(RangerBot bot) 
	{
		// Stays in this state until grounded, and keeps steering and moving the body while still
		// airborne.
		if(bot.IsGrounded)
		{
			bot.GetFSM().ChangeState(BotRunState.Instance);
		}
		else
		{
				bot.MoveLookAt();
				bot.RigidMovePosition();
		}
	}	
	public void Exit(RangerBot bot) 
	{
		bot.BotAnimation.Stop();	
		
	}
}
