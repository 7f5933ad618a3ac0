using UnityEngine;
using System.Collections;

//status used for initializing and re-setting purpose e.g: item do decay/boost cetrain stat, ranger level up
public struct Status {
	#region static
	//nothing to see here
	#endregion

	#region events
	//nothing to see here
	#endregion
	
	#region non static variables
	[System.Xml.Serialization.XmlAttributeAttribute("MaxHP")]	public int maxHP;
	[System.Xml.Serialization.XmlAttributeAttribute("MaxSP")]	public int maxSP;
	[System.Xml.Serialization.XmlAttributeAttribute("Attack")]	public int attack;
	[System.Xml.Serialization.XmlAttributeAttribute("Defense")]	public int defense;
	[System.Xml.Serialization.XmlAttributeAttribute("Speed")]	public float speed; 
	#endregion
	
	#region non static methods
	
	/// <summary>
	/// Initializes a new instance of the <see cref="Status"/> struct.
	/// </summary>
	/// <param name='mHP'>
	/// max hp.
	/// </param>
	/// <param name='mSP'>
	/// max sp.
	/// </param>
	/// <param name='atk'>
	/// Atk.
	/// </param>
	/// <param name='def'>
	/// Def.
	/// </param>
	/// <param name='spd'>
	/// Spd.
	/// </param>
	public Status(int mHP, int mSP, int atk, int def, float spd) {
		maxHP = mHP;
		maxSP = mSP;
		attack = atk;
		defense = def;
		speed = spd;
	}
	#endregion
}

/// <summary>
/// Game entity is base abstract entity for all derived type in the game
/// either ranger, monster(s), or boss.
/// This entity will be handled by the Game Manager.
/// </summary>
public abstract class GameEntity : MonoBehaviour {
	#region static variables
	protected const int GLOBAL_MOD = 10;//to prevent ranger's and monsters' combo stat from going too much above level 100
	#endregion
	
	#region static methods
	//nothing to see here
	#endregion
	
	#region events
	//nothing to see here
	#endregion
	
	#region non static variables
	protected GameObject entityObject;
	protected Transform entityTransform;
	protected Status status;
	protected int health;
	private IEnumerator lookRoutine;
	#endregion
	
	#region not static methods
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected virtual void Awake() {
		entityObject = gameObject;
		entityTransform = GetComponent<Transform>();

		// The setter clamps against status.maxHP, so status must be filled in before this runs.
		// With a zeroed status, health becomes 0.
		Health = status.maxHP;
		Attacking = false;
		CurrentCombo = Combo.None;//save some memory for frequent updates
	}
	
	internal virtual Transform Parent {
		set { entityTransform.parent = value; }
	}
	
	/// <summary>
	/// Gets the status.
	/// </summary>
	/// <value>
	/// The status.
	/// </value>
	public Status Stat { get { return status; } }

	/// <summary>
	/// Gets or sets the health.
	/// </summary>
	/// <value>
	/// The health.
	/// </value>
	public virtual int Health {
		get { return health; }
		protected set {
			// Keeps health within 0..maxHP. For example, with maxHP 1000 and health 900, adding
			// 200 gives 1000, and adding -1200 gives 0.
			if(value > status.maxHP) {
				health = status.maxHP;
			} else if(value < 0) {
				health = 0;
			} else {
				health = value;
			}
		}
	}

	internal bool Invincible { get; set; }

	#region combo property
	
	/// <summary>
	/// Gets a value indicating whether this instance is attacking.
	/// </summary>
	/// <value>
	/// <c>true</c>
	/// if this instance is attacking; otherwise, <c>false</c>.
	/// </value>
	internal bool Attacking { get; set; }
	
	/// <summary>
	/// Gets the current combo.
	/// </summary>
	/// <value>
	/// The current combo.
	/// </value>
	internal Combo CurrentCombo { get; set; }
	#endregion
	
	#region position property
	/// <summary>
	/// Gets or sets the position.
	/// </summary>
	/// <value>
	/// The position.
	/// </value>
	public virtual Vector3 Position {
		get { return entityTransform.position; }
		internal set { entityTransform.position = value; }
	}
	
	/// <summary>
	/// Gets the right.
	/// </summary>
	/// <value>
	/// The right.
	/// </value>
	internal Vector3 Right { get { return entityTransform.right; } }
	
	/// <summary>
	/// Gets or sets the forward vector
	/// </summary>
	/// <value>
	/// The forward.
	/// </value>
	internal Vector3 Forward {
		get { return entityTransform.forward; }
		set { entityTransform.forward = value; }
	}
	
	/// <summary>
	/// Looks at another entity.
	/// mostly used by enemy
	/// </summary>
	/// <param name='target'>
	/// Target.
	/// </param>
	internal void LookAt(GameEntity target) {
		if(target == null) {
			return;
		}

		Vector3 dir = target.Position - Position;
		LookAt(dir);
	}
	
	/// <summary>
	/// Looks at a certain direction.
	/// </summary>
	/// <param name='dir'>
	/// Dir.
	/// </param>
	internal void LookAt(Vector3 dir) {
		// A zero direction would give no facing, so the current one is kept.
		if(dir == Vector3.zero) {
			return;
		}

		// Flattened so the entity turns only around the vertical axis.
		dir.y = 0.0f;
		Forward = dir;
	}
	#endregion
	
	/// <summary>
	/// Adds the health, useful when an entity gets healed or damaged
	/// say 200 potion, add 200. say 300 damage, add -300
	/// </summary>
	/// <param name='hp'>
	/// hp to be added/decreased from health
	/// </param>
	internal void AddHealth(int hp) {
		// At 0 health AddHealth does nothing, so a heal cannot bring a dead entity back.
		// Subclasses setting Health directly skip this check.
		if(health > 0) {//don't add if dying now
			Health += hp;
		}
	}
	
	/// <summary>
	/// Looks to certain direction continuously for a certain duration.
	/// mostly used by descendant of enemy/boss, calling only once upon
	/// set in idle state by passing estimated player position
	/// </summary>
	/// <param name='dir'>
	/// Dir.
	/// </param>
	/// <param name='dur'>
	/// Dur.
	/// </param>
	internal void LookTo(Vector3 dir, float dur = 0.1f) {
		// Only one turn runs at a time. A new call drops the old one midway and starts from the
		// current rotation.
		if(lookRoutine != null) {
			StopCoroutine(lookRoutine);
		}
		lookRoutine = CLookTo(dir, dur);
		StartCoroutine(lookRoutine);
	}
	
	private IEnumerator CLookTo(Vector3 dir, float dur) {
		Quaternion fromRot = entityTransform.rotation;
		// Unlike LookAt, dir is not flattened here, so this turn can tilt the entity.
		Quaternion toRot = Quaternion.LookRotation(dir);
		float t = 0.0f;
		// dur must be above zero. With dur 0.1, mod is 10, so after 0.05 s r is 0.5.
		// Quaternion.Lerp clamps r, so the last frame's overshoot lands exactly on toRot.
		float mod = 1.0f / dur;

		while(t < dur) {
			yield return null;
			float dt = Time.deltaTime;
			t += dt;
			float r = t * mod;
			entityTransform.rotation = Quaternion.Lerp(fromRot, toRot, r);
		}
		// Cleared so IsLookTo turns false once the turn is done.
		lookRoutine = null;
	}
	
	internal bool IsLookTo { get { return lookRoutine != null; } }
	internal bool Active { get { return entityObject.activeSelf; } }
	#endregion
}
