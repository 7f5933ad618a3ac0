using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns the pickups, reusing recycled ones: one pool per prefab (Prefabs/Item/[ItemType], or
/// Prefabs/Item/Crystal[CrystalColor] for crystals), an item's name being its prefab's.
/// </summary>
public class ItemManager : Singleton<ItemManager> {
	public static event Action<Collectible> OnItemSpawned;

	private Dictionary<string, ObjectPool<Collectible>> pools = new Dictionary<string, ObjectPool<Collectible>>();
	private Transform managerTransform;

	void Awake() {
		instance = this;
		managerTransform = transform;
	}

	/// <summary>
	/// Spawns count items of the type popping out from pos.
	/// </summary>
	public Collectible[] SpawnItem(ItemType type, Vector3 pos, int count = 1) {
		return SpawnItem(type.ToString(), pos, count);
	}

	/// <summary>
	/// Spawns count crystals of the color popping out from pos.
	/// </summary>
	public Collectible[] SpawnItem(CrystalColor color, Vector3 pos, int count = 1) {
		return SpawnItem("Crystal" + color, pos, count);
	}

	private Collectible[] SpawnItem(string prefabName, Vector3 pos, int count) {
		Collectible[] items = new Collectible[count];
		for(int i = 0; i < count; i++) {
			Collectible item = GetPool(prefabName).Get();
			if(item == null) {
				GameObject obj = (GameObject)Instantiate(Resources.Load("Prefabs/Item/" + prefabName));
				obj.name = prefabName;
				obj.transform.parent = managerTransform;
				item = obj.GetComponent<Collectible>();
			}
			item.Spawn(pos, true);
			items[i] = item;

			if(OnItemSpawned != null) {
				OnItemSpawned(item);
			}
		}
		return items;
	}

	/// <summary>
	/// Takes the item off the field (or off the ranger holding it) and keeps it for the next spawn.
	/// </summary>
	public void RecycleItem(Collectible item) {
		item.gameObject.SetActive(false);
		item.transform.parent = managerTransform;
		GetPool(item.name).Add(item);
	}

	private ObjectPool<Collectible> GetPool(string prefabName) {
		ObjectPool<Collectible> pool;
		if(!pools.TryGetValue(prefabName, out pool)) {
			pool = new ObjectPool<Collectible>();
			pools[prefabName] = pool;
		}
		return pool;
	}
}
