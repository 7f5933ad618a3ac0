/*
 * A separately hittable piece of a boss. Its collider follows the component's enabled state,
 * Position ignores height, and a linked boss is passed on to the BossPartDamageable fetched in
 * Awake.
 */
using UnityEngine;

public class BossPart : GameEntity
{
	private EnemyBoss linkedBoss;
	private BossPartDamageable damageable;

	public EnemyBoss LinkedBoss
	{
		set
		{
			linkedBoss = value;
			// Needs Awake to have run first, since damageable is fetched there.
			damageable.LinkedBoss = linkedBoss;
		}
	}

	public override Vector3 Position
	{
		get
		{
			Vector3 position = entityTransform.position;
			position.y = 0;
			return position;
		}
		internal set
		{
			entityTransform.position = value;
		}
	}

	private void OnEnable()
	{
		collider.enabled = true;
	}

	private void OnDisable()
	{
		collider.enabled = false;
	}

	protected override void Awake ()
	{
		base.Awake();
		damageable = GetComponent<BossPartDamageable>();
	}
}
