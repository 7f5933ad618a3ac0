/*
 * Base for breakable props. The Animation component is cached before base Awake runs, and DoDie
 * zeroes health, then hands off to the subclass's StartDestroyed.
 */
using UnityEngine;

abstract class Destructible : GameEntity
{
    protected Animation anim;

    public int Id { get; set; }
    public abstract PropType Type { get; }

    protected override void Awake()
    {
        anim = GetComponent<Animation>();
        base.Awake();
    }

    public void DoDie()
    {
        Health = 0;
        StartDestroyed();
    }
    public abstract void DoHit();
    protected abstract void StartDestroyed();
}
