/// <summary>
/// Shared singleton idle state. It plays Idle on entry and stops the animation on exit. Each tick,
/// an Attack request moves the bot into its own combo state; otherwise a Jump request while
/// grounded moves it into the jump-up state.
/// </summary>
public class BotIdleState : State<RangerBot> {

    private BotIdleState() {
        
    }

    public static readonly BotIdleState Instance = new BotIdleState();

    public void Enter(RangerBot bot) {
        bot.BotAnimation.Play("Idle");
    }

    public void Execute(RangerBot bot) {

        if (bot.Controller.Attack) {
            bot.GetFSM().ChangeState(bot.ComboState);
        } else {
            if (bot.IsGrounded && bot.Controller.Jump) {
                bot.GetFSM().ChangeState(BotJumpUpStateAI.Instance);
            }
        }
    }

    public void Exit(RangerBot bot) {
        bot.BotAnimation.Stop();
    }
}
