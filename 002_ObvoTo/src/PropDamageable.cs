/*
 * Maps damage events onto destructible props. Knockback counts as a hit and knock-dash is ignored.
 * On death the collider is disabled, GameManager is told the prop's Id, and then the prop's DoDie
 * runs.
 */
using UnityEngine;

class PropDamageable : Damageable
{
    Destructible prop;

    protected override void Start()
    {
        base.Start();
        // The entity must be a Destructible, or this cast throws.
        prop = (Destructible)entity;
    }

    protected override void DoKnockback(GameEntity hitter, bool stun, float force)
    {
        DoHit(hitter);
    }

    protected override void DoHit(GameEntity hitter)
    {
        prop.DoHit();
    }

    protected override void DoDie(GameEntity hitter)
    {
        collider.enabled = false;

        GameManager.Instance.NotifyPropDestroyed(prop.Id);

        prop.DoDie();
    }

    protected override void DoKnockDash(GameEntity hitter)
    { }
}
