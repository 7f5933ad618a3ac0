/*
 * Adds hit feedback to the base damager for bots. When the base trigger handling reports a hit, it
 * plays a hit effect and a sound near what was struck.
 */
using UnityEngine;

class BotDamager : Damager {
    protected RangerBot bot;
    private ParticleManager particleManager;

    protected override void Start() {
        base.Start();
		bot = (RangerBot)entity;
        particleManager = ParticleManager.Instance;
	}

    protected override bool OnTriggerEnter(Collider other) {
        bool result = base.OnTriggerEnter(other);
        if (result) {
            Vector3 pos;
            // For a boss, DamageablePosition is used; for other targets, the collider's transform
            // position.
            EnemyBoss boss = other.GetComponent<EnemyBoss>();
            if (boss == null) {
                pos = other.transform.position;
            } else {
                pos = boss.DamageablePosition;
            }
            // The effect is raised 2 units and moved 1 unit back on z.
            pos.y += 2;
            pos.z--;

            particleManager.PlayFX(ParticleManager.FXType.RangerHitFX, pos);
            SoundManager.PlaySFX("RComboHit", 1.0f);
        }
        return result;
    }
}
