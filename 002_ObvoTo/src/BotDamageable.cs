/// <summary>
/// Overrides Damageable's four reaction hooks with empty bodies, so hits, knockbacks, knock-dashes
/// and deaths run no bot-specific reaction here.
/// </summary>
internal class BotDamageable : Damageable {
    protected override void DoKnockback(GameEntity hitter, bool stun, float force)
    {
        
    }

    protected override void DoHit(GameEntity hitter)
    {
        
    }

    protected override void DoDie(GameEntity hitter)
    {
        
    }

    protected override void DoKnockDash(GameEntity hitter)
    {
        
    }
}
