/*
 * Damages players and bots that are hit by the trail's particles, with a fixed power and no
 * hitter. It then removes every particle that has stopped moving.
 */
using UnityEngine;

public class FireTrail : MonoBehaviour {
    private const int POWER = 15;
    
    private ParticleSystem trail;

	private void Awake() {
        trail = particleSystem;
	}
    
    private void OnParticleCollision(GameObject other) {
        if (other.CompareTag("Player") || other.CompareTag("Bot")) {
            Damageable damageable = other.GetComponent<Damageable>();
            // The hitter is null, and each tagged object must carry a Damageable or this call
            // throws.
            damageable.ApplyDamage(null, POWER, AttackType.Normal, 0, false, 0f);

            // make particle disappear
            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[trail.particleCount];
            // Particles with zero velocity get zero lifetime, so writing the array back removes
            // them while moving particles stay.
            int num = trail.GetParticles(particles);
            for (int i = 0; i < num; ++i) {
                if (particles[i].velocity == Vector3.zero) {
                    particles[i].lifetime = 0;
                }
            }
            trail.SetParticles(particles, num);
        }
    }
}
