/*
 * Plays the run animation and, each tick, switches the bot to its combo state on attack input or,
 * failing that, to jump-up on jump input.
 */
using UnityEngine;

/// <summary>
/// Singleton for controlling bot's run behavior.
/// </summary>
public class BotRunState : State<RangerBot>
{
	private BotRunState() {}
	
	public static readonly BotRunState Instance = new BotRunState();
	
	public void Enter(RangerBot bot) 
	{
		bot.BotAnimation.Play("Run");			
	}	
	public void Execute(RangerBot bot) 
	{
		if(bot.Controller.Attack)
		{
			bot.GetFSM().ChangeState(bot.ComboState);
		}
		else if(bot.Controller.Jump)
		{
			bot.GetFSM().ChangeState(BotJumpUpStateAI.Instance);
		}
	}	
	public void Exit(RangerBot bot) 
	{
		bot.BotAnimation.Stop();
		
		// Only x and z are cleared, so any vertical speed is kept.
		Vector3 currentVelociy = bot.Velocity;
		currentVelociy.x = 0;
		currentVelociy.z = 0;
		bot.Velocity = currentVelociy;
	}
}
