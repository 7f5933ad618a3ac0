using UnityEngine;
using System.Collections.Generic;

public class EnemyLooter : EnemyRunner {
    protected LooterLootState lootState;
    /// <summary>
    /// List of spawned items that's in line of sight, which this bored
    /// is going to loot them.
    /// </summary>
    private List<Collectible> targetList;

    public LooterLootState LootState {
        get { return lootState; }
    }

    /// <summary>
    /// The most recently added item is the target. This is null when nothing is tracked.
    /// </summary>
    internal Collectible TargetItem {
        get {
            int count = targetList.Count;
            if (count > 0) {
                return targetList[count - 1];
            }
            else {
                return null;
            }
        }
    }

	private void Start() {
        targetList = new List<Collectible>();

        // We register OnItemSpawned() to ItemManager OnItemSpawned delegate method every time this enemy
        // gets initialized.
        ItemManager.OnItemSpawned += new System.Action<Collectible>(OnItemSpawned);
    }

    private void OnItemSpawned(Collectible item) {
        if (IsItemToCollect(item.Type)) {
            targetList.Add(item);
        }
    }

	private void Update() {
        // we remove the collected or lost (fallen) targeted item
        targetList.RemoveAll(c => c.Collected || c.Position.y < -1f);
	}

    private bool IsItemToCollect(ItemType t) {
        // These are inclusive ranges of ItemType values, 4 to 8 and 12 to 19, so reordering that
        // enum changes what gets looted.
        return ((int) t >= 4 && (int) t <= 8) // it is a crystal
               || (int) t >= 12 && (int) t <= 19; // it is an equipment
    }

    private void OnTriggerEnter(Collider col) {
        GameObject go = col.gameObject;
        Collectible collectObj = go.GetComponent<Collectible>();

        if (collectObj != null) {
            if (IsItemToCollect(collectObj.Type)) {
                // Marking it collected also lets Update drop it from targetList on the next frame.
                collectObj.Collected = true;
                GameManager.Instance.RecycleItem(collectObj);
            }
        }
    }

    /// <summary>
    /// This mirrors OnTriggerEnter so items are taken whether their collider is a trigger or solid.
    /// </summary>
    private void OnCollisionEnter(Collision col) {
        GameObject go = col.gameObject;
        Collectible collectObj = go.GetComponent<Collectible>();

        if (collectObj != null) {
            if (IsItemToCollect(collectObj.Type)) {
                collectObj.Collected = true;
                GameManager.Instance.RecycleItem(collectObj);
            }
        }
    }
}
