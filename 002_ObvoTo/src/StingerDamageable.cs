/*
 * Hit reaction for a stinger part. A hit, or a knockback treated as one, plays a voice line,
 * restarts the boss's Hit-then-Stun sequence and plays the stinger's Hit clip followed by Stunned,
 * but only while the BossPart component is enabled.
 */
using UnityEngine;
using System.Collections;

class StingerDamageable : BossPartDamageable
{
	private BossPart stinger;
	private Animation stingerAnim, bossAnim;

	private AudioClip hitVA;

	protected override void Start()
	{
		base.Start();

		bossAnim = boss.animation;
		stinger = GetComponent<BossPart>();
		stingerAnim = transform.Find("Stinger").animation;
		
		hitVA = SoundManager.LoadVA("Boredom King/kena pukul");
	}

	protected override void DoHit(GameEntity hitter)
	{
		if (stinger.enabled)
		{
			// Stops the running sequence so it restarts from Hit.
			if (bossAnim.IsPlaying("Hit"))
			{
				StopCoroutine("BossHit");
			}

			SoundManager.PlayVA(hitVA);

			StartCoroutine("BossHit");

			stingerAnim.CrossFade("Hit", 0.2f);
			stingerAnim.CrossFadeQueued("Stunned", 0.2f);
		}
	}

	private IEnumerator BossHit()
	{
		bossAnim.Play("Hit");

		yield return new WaitForSeconds(bossAnim["Hit"].length);

		bossAnim.CrossFade("Stun", 0.2f);
	}

	protected override void DoKnockback(GameEntity hitter, bool stun, float force)
	{
		DoHit(hitter);
	}
}
