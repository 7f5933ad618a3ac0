/*
 * Drives a breakable box in a boss stage. Start loads one of two destruction particle prefabs,
 * chosen by ironBox, and health is reset to maxHP each time the object is enabled. Hits do
 * nothing. When destroyed, the box plays its "BoxDestroyed" clip, fires the particle effect 0.3 s
 * into it, and waits for the clip to end. It then calls the registered handler and deactivates
 * itself, and OnDisable restores scale and collider so the box can be enabled again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

class BossPark2Box : Destructible
{
    public override PropType Type
    {
        get
        {
            return PropType.WoodenBox;
        }
    }

    /// <summary>
    /// Only sets the cap. Current health takes the new value at the next OnEnable.
    /// </summary>
    public int MaxHealth
    {
        set
        {
            maxHP = value;
            status.maxHP = maxHP;
        }
    }

    UnityAction onBoxDestroyed;
    [SerializeField]
    bool ironBox;
    ParticleSystem destroyedFX;
    int maxHP = 300;

    void Start()
    {
        status.maxHP = maxHP;
        Id = -1;
        Health = maxHP;
        GameObject fx;
        if (ironBox)
            fx = ParticleManager.CreateParticle("BossPark2IronBoxDestroyedFX");
        else
            fx = ParticleManager.CreateParticle("BossPark2BoxDestroyedFX");
        destroyedFX = fx.particleSystem;
    }

    protected void OnEnable()
    {
        Health = maxHP;
    }

    /// <summary>
    /// Replaces any earlier handler, so only one listener is kept.
    /// </summary>
    public void SetOnBoxDestroyedHandler(UnityAction handler)
    {
        onBoxDestroyed = handler;
    }

    public override void DoHit()
    { }

    protected override void StartDestroyed()
    {
        StartCoroutine(CStartDestroyed());
    }

    IEnumerator CStartDestroyed()
    {
        collider.enabled = false;
        anim.Play("BoxDestroyed");
        var state = anim["BoxDestroyed"];
        // Polls each frame until the clip passes 0.3 s, so the particles appear partway through
        // the break animation.
        while (state.time < 0.3f)
            yield return null;
        destroyedFX.transform.position = Position;
        ParticleManager.PlayFX(destroyedFX);

        while (anim.isPlaying)
            yield return null;
        anim.Stop();

        if (onBoxDestroyed != null)
            onBoxDestroyed();
        gameObject.SetActive(false);
    }

    protected void OnDisable()
    {
        entityTransform.localScale = Vector3.one;
        collider.enabled = true;
    }
}
