/*
 * Advances a legacy particle emitter by unscaled time each frame while this component is enabled.
 * Emit switches emission and updating together, while Pause and Resume switch only the updating.
 */
using UnityEngine;

public class UnscaledParticleEmitter : MonoBehaviour 
{
	private ParticleEmitter emitter;

	public bool Emit
	{
		set 
		{
			emitter.emit = value;
			enabled = value;
		}
	}

	void Awake()
	{
		emitter = particleEmitter;
		enabled = false;
	}

	public void Pause()
	{
		enabled = false;
	}

	public void Resume()
	{
		enabled = true;
	}
	
	void Update () 
	{
		float dt = Time.unscaledDeltaTime;
		emitter.Simulate(dt);
		
		Particle[] particles = emitter.particles;
		for (int i = 0; i < particles.Length; i++) 
		{
			Particle particle = particles[i];
			particle.position += particle.velocity * dt;
			particle.energy -= dt;
		}
		
		emitter.particles = particles;
	}
}
