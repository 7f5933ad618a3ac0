/*
 * Controls a particle system whose particles deal damage. Awake caches the transform and system
 * and takes the nearest GameEntity in the parents as Owner. Callers set position, direction and
 * speed, then Emit pushes n particles out. Each particle collision applies Power as normal damage
 * from Owner to the Damageable on the object hit.
 */
using UnityEngine;

public class ParticleController : MonoBehaviour {

    public GameEntity Owner { get; set; }
    /// <summary>
    /// Write-only, and read solely when a particle collides.
    /// </summary>
    public int Power { private get; set; }

    public Vector3 Position { set { particleTransform.position = value; } }
    public Vector3 EulerAngles
    {
        get
        {
            return particleTransform.eulerAngles;
        }
        set
        {
            particleTransform.eulerAngles = value;
        }
    }

    public float Speed
    {
        set
        {
            particle.startSpeed = value;
        }
    }

    public Vector3 Forward { set { particleTransform.forward = value; } }

    private Transform particleTransform;
    private ParticleSystem particle;

    void Awake()
    {
        particleTransform = transform;
        particle = particleSystem;
        Owner = GetComponentInParent<GameEntity>();
    }

    public void Emit(int n = 1)
    {
        // Advances the system by a tiny step before emitting, the same pattern
        // ParticleManager.PlayFX uses before Play.
        particle.Simulate(0.0001f);
        particle.Emit(n);
    }

    void OnParticleCollision(GameObject other)
    {
        var hitter = other.GetComponent<Damageable>();
        hitter.ApplyDamage(Owner, Power, AttackType.Normal, 0, false, 0);
    }
}
