/*
 * Breakable box with 50 HP. When destroyed it turns off collision and physics, plays its break
 * animation and sound, and starts a particle effect 0.3 s in. Once the animation ends it rolls for
 * an item and deactivates itself. OnEnable and OnDisable restore health, scale, collider and
 * rigidbody, so a deactivated box can be reactivated in its initial state. Boxes falling below y =
 * -10 are deactivated without a drop. TryDropItem is virtual so subclasses can replace the drop
 * table.
 */
using UnityEngine;
using System.Collections;

class WoodenBox : Destructible
{ 
    const int COIN_CHANCE = 1;
    const int HEALINGITEM_CHANCE = 10;
    const int CRYSTAL_CHANCE = 35;
    const int BALL_CHANCE = 47;

    public override PropType Type { get { return PropType.WoodenBox; } }

    protected override void Awake()
	{
        status.maxHP = 50;

		base.Awake();
	}

	protected void OnEnable()
	{
		Health = status.maxHP;
	}

    protected override void StartDestroyed()
    {
        StartCoroutine(CStartDestroyed());
    }

	public override void DoHit()
	{
	}

    IEnumerator CStartDestroyed()
    {
        collider.enabled = false;
        rigidbody.isKinematic = true;

        anim.Play("BoxDestroyed");
        SoundManager.PlaySFX("BoxAncur", 1f);

        AnimationState destroyedState = anim["BoxDestroyed"];
        while (destroyedState.time < 0.3f)
        {
            yield return null;
        }

        ParticleManager.Instance.PlayFX(ParticleManager.FXType.BoxDestroyedFX, Position);

        while (anim.isPlaying)
        {
            yield return null;
        }
        anim.Stop();

        // The drop happens after the animation ends and before deactivation, whose OnDisable
        // restores the box for reuse.
        TryDropItem();
		gameObject.SetActive(false);
    }

    protected virtual bool TryDropItem()
    {
        // One roll against cumulative thresholds: 0 gives a coin, 1-10 a heal item (40% ball,
        // otherwise box), 11-45 crystals, 46-92 three to five balls, and 93-99 nothing. The result
        // says whether anything dropped.
        int rnd = Random.Range(0, 100);

        int chance = COIN_CHANCE;
        bool drop = rnd < chance;
        if (drop)
        {
            ItemManager.Instance.SpawnItem(ItemType.Coin, Position, 1);
        }
        else
        {
            chance += HEALINGITEM_CHANCE;
            drop = rnd < chance;
            if (drop)
            {
                bool healBall = Random.Range(0, 100) < 40;
                ItemType item = healBall ?
                    ItemType.HealBall1 + Random.Range(0, 1 + (int)GameManager.Stage) :
                    ItemType.HealBox1 + Random.Range(0, 1 + (int)GameManager.Stage);
                ItemManager.Instance.SpawnItem(item, Position, 1);
            }
            else
            {
                chance += CRYSTAL_CHANCE;
                drop = rnd < chance;
                if (drop)
                {
                    ItemManager.Instance.SpawnItem((CrystalColor)Random.Range(0, 2 + (int)GameManager.Stage),
                        Position, Random.Range(1, 4));
                }
                else
                {
                    chance += BALL_CHANCE;
                    drop = rnd < chance;
                    if (drop)
                    {
                        ItemManager.Instance.SpawnItem(
							ItemType.Ball1 + Random.Range(0, (int)GameManager.Stage/2),
							Position, Random.Range(3, 6));
                    }
                }
            }
        }
        return drop;
    }

    protected virtual void OnDisable()
    {
		entityTransform.localScale = Vector3.one;
        collider.enabled = true;
        rigidbody.isKinematic = false;
	}

    void FixedUpdate()
    {
        if(Position.y < -10)
        {
            collider.enabled = false;
            rigidbody.isKinematic = true;
            gameObject.SetActive(false);
        }
    }
}
