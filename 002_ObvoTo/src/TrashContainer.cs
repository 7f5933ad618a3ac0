/*
 * Destructible trash container with 500 HP. Each hit replays a short Hit animation. On destruction
 * it plays Destroyed and rolls twice, once for a boredom enemy and once for an item, both spawned
 * 3 units in front of it.
 */
using UnityEngine;
using System;
using System.Collections;

class TrashContainer : Destructible
{
    const int BOREDOM_CHANCE = 20;
    const int EMPTY_CHANCE = 10;
    const int COIN_CHANCE = 5;
    const int CRYSTAL_CHANCE = 35;
    const int BALL_CHANCE = 50;
    
    public override PropType Type { get { return PropType.TrashContainer; } }

    protected override void Awake()
	{
        status.maxHP = 500;

	    base.Awake();
	}

    public override void DoHit()
    {
        StartCoroutine(PlayHit());
    }

    IEnumerator PlayHit()
    {
        AnimationState hitState = anim["Hit"];
        // A hit while any animation is playing only rewinds the Hit state and leaves the running
        // coroutine to finish the playback.
        if (anim.isPlaying)
        {
            hitState.time = 0;
            yield break;
        }
        
        float dur = hitState.length * 2;
        anim.Play("Hit");
        
        while(hitState.time < dur)
        {
            yield return null;
        }
        anim.Stop();
    }

    protected override void StartDestroyed()
    {
        anim.Play("Destroyed");
        collider.enabled = true;

        // Item spawn
        Vector3 spawnPos = Position + Forward * 3.0f;
        // First roll: below 20 spawns Boredom1, independent of the item roll.
        int chance, rnd = UnityEngine.Random.Range(0, 100);
        chance = BOREDOM_CHANCE;
        if (rnd < chance)
        {
            GameManager.Instance.SpawnEnemy(EnemyType.Boredom1, spawnPos, true, true);
        }
        rnd = UnityEngine.Random.Range(0, 100);
        // Second roll: 0-9 gives nothing, 10-14 a coin, 15-49 crystals of colour 1 to 5 with a
        // count of 2 to 4, and 50-99 four to six of Ball1 + 1 or Ball1 + 2. The bands total 100,
        // so any roll that is not empty drops something.
        chance = EMPTY_CHANCE;
        if (rnd >= chance)
        {
            spawnPos.y += 2.5f;
            chance += COIN_CHANCE;
            if (rnd < chance)
            {
                ItemManager.Instance.SpawnItem(ItemType.Coin, spawnPos, 1);
            }
            else
            {
                chance += CRYSTAL_CHANCE;
                if (rnd < chance)
                {
                    ItemManager.Instance.SpawnItem((CrystalColor)UnityEngine.Random.Range(1, 6), spawnPos, UnityEngine.Random.Range(2, 5));
                }
                else
                {
                    chance += BALL_CHANCE; 
                    if (rnd < chance)
                    {
                        ItemManager.Instance.SpawnItem((ItemType)((int)ItemType.Ball1 + 1 + UnityEngine.Random.Range(0, 2)), spawnPos, UnityEngine.Random.Range(4, 7));
                    }
                }
            }
        }
    }
}
