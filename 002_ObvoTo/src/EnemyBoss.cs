/*
 * Base class for bosses. After spawn it holds the boss busy, idle and invincible for half a
 * second, then restores the earlier state and calls OnDelayBossFinished. Its death plays in slow
 * motion with the camera on the boss and ends with a type-specific effect.
 */
using UnityEngine;
using System.Collections;

public abstract class EnemyBoss : EnemyRange
{
	protected const float DieTimeScale = 0.2f;

	public override TrackType TrackType
	{
		get { return TrackType.Boss; }
	}

	internal virtual Vector3 DamageablePosition
	{
		get { return Position; }
	}

	/// <summary>
	/// Static, so the setting applies to every boss at once.
	/// </summary>
	public static bool IsSecondBoss 
	{
		protected get;
		set;
	}

	protected override void OnPostSpawn()
	{
		base.OnPostSpawn();
		StartCoroutine(DelayBoss());
	}

	protected override IEnumerator Die()
	{
		Time.timeScale = DieTimeScale;

		CameraControl cam = gameManager.MainCamera;
		cam.Set(new Vector3(0, 6f, -8f));
		cam.SetTarget(entityTransform);

		float len = enemyAnimation["Die"].length;
		enemyAnimation.Play("Die");

		float t = 0f;

		do
		{
			yield return null;
			t += Time.deltaTime;
			// Re-applies slow motion if normal speed was restored mid-clip. t sums scaled
			// deltaTime, so the clip length is measured in game time.
			if (Time.timeScale == 1.0f)
			{
				Time.timeScale = DieTimeScale;
			}
		}while (t < len);

		Vector3 pos = Position;
		GameObject deadFXObj = CreateDeadFX(Type);
		deadFXObj.transform.position = pos;

		cam.Reset();

		Time.timeScale = 1.0f;
	}

	protected static GameObject CreateDeadFX(EnemyType bossType)
	{
		// The prefab path is the EnemyType name followed by "DeadFX".
		return (GameObject) Instantiate(Resources.Load("Prefabs/Particle/Enemy/"+bossType+"DeadFX"));
	}

	private IEnumerator DelayBoss()
	{
		stateMachine.ChangeState(EnemyBusyState.Instance);
		PlayIdle();
		bool preInvincible = Invincible;
		Invincible = true;
		yield return new WaitForSeconds(0.5f);
		
		// Puts back the invincibility held before the delay if it differs now.
		if (preInvincible != Invincible)
		{
			Invincible = preInvincible;			
		}
		
		stateMachine.RevertState();

		OnDelayBossFinished();
	}

	protected virtual void OnDelayBossFinished()
	{

	}
}
