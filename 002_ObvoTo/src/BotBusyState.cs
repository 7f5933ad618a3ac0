/// <summary>
/// Do-nothing singleton state; while a bot is in it, RangerBot.Busy reports true and the auto
/// controller pauses.
/// </summary>
public class BotBusyState : State<RangerBot>
{
    private BotBusyState() { }

    public static readonly BotBusyState Instance = new BotBusyState();

    public void Enter(RangerBot bot) { }

    public void Execute(RangerBot bot) { }

    public void Exit(RangerBot bot) { }
}
