/*
 * Adds a hit sound and a hit effect to every trigger contact the base Damager reports as dealing
 * damage, and passes that result on unchanged.
 */
using UnityEngine;

internal class EnemyDamager : Damager {
	protected override bool OnTriggerEnter(Collider other) {
        bool damage = base.OnTriggerEnter(other);

        // we check whether the attack succeed and it does damage
        if (damage) {
            SoundManager.PlaySFX("EComboHit", 1f);
            Vector3 fxPos = other.transform.position;
            // Places the effect 2 units above and 1.5 units toward -z from the struck object.
            fxPos.y += 2f;
            fxPos.z -= 1.5f;
            Singleton<ParticleManager>.Instance.PlayFX(
                ParticleManager.FXType.BoredomHitFX, fxPos);
        }

        return damage;
    }
}
