/*
 * Wooden box variant whose drops depend on quest setup. Static state set through SetQuestItem or
 * SetBoredom applies to every box. SetDropItem, SetDropCrystal or SetSpawnBoredom give a single
 * box a fixed outcome, which OnDisable clears again. TryDropItem checks the per-box setting first.
 * With no quest items set it uses the base table; otherwise it uses a table that withholds quest
 * items and can spawn boredom enemies instead.
 */
using UnityEngine;

/// <summary>
/// A wooden box that may drop specific item or spawn boredom on destroyed.
/// </summary>
class QuestWoodenBox : WoodenBox {
    const int COIN_CHANCE = 1;
	const int HEALINGITEM_CHANCE = 10;
	const int CRYSTAL_CHANCE = 20;
	const int BALL_CHANCE = 35;

	bool dropSpecificItem;
    ItemType dropItemType;
    CrystalColor crystalColor;
    int dropCount;

    /// <summary>
    /// Shared by all boxes; read only when a box marked by SetSpawnBoredom is destroyed.
    /// </summary>
    static EnemyType boredomType;
    static ItemType[] questItemTypes = null;

	public static void SetQuestItem (ItemType[] itemTypes)
	{
        questItemTypes = itemTypes;
	}

	public static void SetBoredom (EnemyType t)
	{
        // Clearing the quest list sends boxes without a per-box setting back to the base drop
        // table.
        questItemTypes = null;
		boredomType = t;
	}

    /// <summary>
    /// Tells the box to drop certain item.
    /// </summary>
    /// <param name="itemType">Item type to drop.</param>
    /// <param name="n">Amount of item.</param>
    public void SetDropItem(ItemType itemType, int n)
    {
        dropItemType = itemType;
        dropCount = n;
        dropSpecificItem = true;
    }

    /// <summary>
    /// Tells the box to drop certain crystals.
    /// </summary>
    /// <param name="color">Color of crystals to drop.</param>
    /// <param name="n">Amount of crystals.</param>
    public void SetDropCrystal(CrystalColor color, int n)
    {
        crystalColor = color;
        SetDropItem(ItemType.Crystal, n);
    }

    /// <summary>
    /// Tells the box to spawn "Boredom".
    /// </summary>
    public void SetSpawnBoredom()
    {
        // A negative count marks the boredom case in TryDropItem; a count of 0 with
        // dropSpecificItem set drops nothing.
        dropCount = -1;
        dropSpecificItem = true;
    }

    /// <summary>
    /// Every per-box outcome returns false, even when something spawns; the other paths report
    /// whether their table produced a drop.
    /// </summary>
    protected override bool TryDropItem ()
	{
        if (dropSpecificItem)
        {
            // Specific item
            if (dropCount > 0)
            {
                if (dropItemType == ItemType.Crystal)
                {
                    ItemManager.Instance.SpawnItem(crystalColor, Position, dropCount);
                }
                else
                {
                    ItemManager.Instance.SpawnItem(dropItemType, Position, dropCount);
                }
            }
            // Boredom
            else if(dropCount < 0)
            {
                GameManager gm = GameManager.Instance;
                // Integer math lowers the chance as enemies fill up: with 5 of 20 enemies, 80 -
                // 400 / 20 = 60, so the chance is 60%; at the maximum it is 0.
                int chance = 80 - gm.EnemyCount * 80 / gm.MaxEnemyCount;
                if (Random.Range(0, 100) < chance)
                {
                    gm.SpawnEnemy(boredomType, Position, false);
                }
            }
        }
        else if (questItemTypes == null || questItemTypes.Length == 0)
        {
            // Random item
            if (base.TryDropItem())
            {
                return true;
            }
        }
        else
        {
            int rnd = Random.Range(0, 100);
            
            // Cumulative thresholds on one roll: coin below 1, heal below 11, crystal below 31,
            // ball below 66. A band withheld as a quest item falls through to the next check, so
            // rnd 0 with Coin as a quest item yields a heal item.
            int chance = COIN_CHANCE;
            bool drop = !IsQuestItem(ItemType.Coin) && rnd < chance;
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
                    // 75% heal ball, otherwise heal box; the offset Range(0, 1 + Stage) runs from
                    // 0 to Stage inclusive, for example 0 to 2 at stage 2.
                    bool healBall = Random.Range(0, 100) < 75;
                    ItemType item = healBall ? 
                        ItemType.HealBall1 + Random.Range(0, 1 + (int)GameManager.Stage) : 
                        ItemType.HealBox1 + Random.Range(0, 1 + (int)GameManager.Stage);
                    ItemManager.Instance.SpawnItem(item, Position, 1);
                }
                else
                {
                    chance += CRYSTAL_CHANCE;
                    drop = !IsQuestItem (ItemType.Crystal) && rnd < chance;
                    if (drop)
                    {
                        // Colour 0 to Stage + 1 and a count of 1 to 3, because the int Range max
                        // is exclusive.
                        ItemManager.Instance.SpawnItem((CrystalColor)Random.Range(0, 2 + (int)GameManager.Stage),
                            Position, Random.Range(1, 4));
                    }
                    else
                    {
                        chance += BALL_CHANCE;
                        StageType stage = GameManager.Stage;
                        // The ball type is picked before the quest check so that this exact type
                        // is tested. Stage / 2 uses integer division, and for stages 0 and 1
                        // Range(0, 0) returns 0, which gives Ball1.
                        ItemType ballItem = ItemType.Ball1 + Random.Range(0, (int)stage / 2);
                        drop = !IsQuestItem (ballItem) && rnd < chance;
                        if (drop)
                        {
                            ItemManager.Instance.SpawnItem(ballItem, Position, Random.Range(3, 6));
                        }
                        else
                        {
                            // Reached when no table item dropped: 0 and 1 pick a general boredom,
                            // 2 and 3 pick one for the current stage, and 4 spawns nothing.
                            rnd = Random.Range(0, 5);
                            if (rnd < 4)
                            {
                                EnemyType boredom;
                                if (rnd < 2)
                                {
                                    boredom = (EnemyType)Random.Range((int)EnemyType.Boredom1, (int)EnemyType.Boredom4 + 1);
                                }
                                else
                                {
                                    EnemyType begin, end;
                                    switch (stage)
                                    {
                                        case StageType.Canyon:
                                            begin = EnemyType.BoredPorcupine;
                                            end = EnemyType.BoredCactus;
                                            break;
                                        case StageType.DeepSea:
                                            begin = EnemyType.BoredFish;
                                            end = EnemyType.BoredClam;
                                            break;
                                        case StageType.Jungle:
                                            begin = EnemyType.BoredLadybug;
                                            end = EnemyType.BoredRafflesia;
                                            break;
                                        case StageType.Landfill:
                                            begin = EnemyType.BoredCandle;
                                            end = EnemyType.BoredTrash;
                                            break;
                                        default:
                                            begin = EnemyType.BoredCat;
                                            end = EnemyType.BoredNeon;
                                            break;
                                    }
                                    // The + 1 makes end inclusive, since int Random.Range excludes
                                    // its max.
                                    boredom = (EnemyType)Random.Range((int)begin, (int)end + 1);
                                }
                                // These three types are never spawned from a box; a roll that
                                // picks one yields nothing.
                                if (boredom != EnemyType.BoredHive &&
                                    boredom != EnemyType.BoredIron &&
                                    boredom != EnemyType.BoredPlug)
                                {
                                    GameManager.Instance.SpawnEnemy(boredom, Position, false);
                                }
                            }
                        }
                    }
                }
            }
            // A boredom spawn still returns false, because drop is false on that path.
            return drop;
        }
        return false;
	}

    /// <summary>
    /// Needs questItemTypes to be non-null; TryDropItem calls this only after checking that.
    /// </summary>
    private bool IsQuestItem (ItemType itemType)
    {
        for (int i = 0; i < questItemTypes.Length; i++)
        {
            if(itemType == questItemTypes[i])
            {
                return true;
            }
        }
        return false;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Resetting the flag returns a reused box to table-driven drops; the stored type and count
        // stay but are ignored until set again.
        if (dropSpecificItem)
        {
            dropSpecificItem = false;
        }
    }
}
