/*
 * Base for bots that fight alongside the character. Awake sets up components and a state machine
 * starting in idle, and Start attaches an auto controller and a combo state. FixedUpdate refreshes
 * grounding and the target before ticking the controller. Spawn starts a coroutine that raises the
 * bot out of the ground, drains its health at a steady pace so it lasts about botTime seconds,
 * sinks it back and reports its end to GameManager. Subclasses supply stats, combos and optionally
 * their own SpawnOut.
 */
using System.Collections;
using UnityEngine;

public abstract class RangerBot : GameEntity {
    /// <summary>
    /// Squared distance (20 units) from the character beyond which BotControllerAuto drops a target
    /// and follows.
    /// </summary>
    public const float MAX_SQDISTANCE = 400;
    /// <summary>
    /// Passed as the search range to GetClosestEnemy; BotControllerAuto compares it with squared
    /// distances (15 units).
    /// </summary>
    public const float SIGHT_RANGE = 225;
    /// <summary>
    /// Squared distance (about 13 units) used for stopping the follow and for borrowing the
    /// character's target.
    /// </summary>
    public const float RANGER_DISTANCE = 170;
    private const int BASE_HP = 200;
    private const int BASE_ATK = 12;
    private const int BASE_DEF = 3;
    private const float BASE_SPD = 8f;
    private const int MUL_HP = 20;
    private const int MUL_ATK = 1;
    private const float MUL_DEF = 0.5f;
    private const float MUL_SPD = 1;
    /// <summary>
    /// Layer mask for the ground capsule check in FixedUpdate.
    /// </summary>
    private static readonly int groundedMask = -3586;

    /// <summary>
    /// Compared against target.sqDistance; subclasses set it after base.Awake.
    /// </summary>
    protected float meleeDistance = -1;
    protected float height;
    protected float jumpSpeed = 16;
    /// <summary>
    /// Added to vertical velocity on each Move call while not resting on ground.
    /// </summary>
    protected float jumpDeceleration = -1;
    private NavMeshAgent agent;
    private Rigidbody rigid;
    protected Animation botAnimation;

    private BotControllerAuto autoController;
    private BotController botController;

    protected bool isGrounded;

    protected Vector3 velocity;

    private GameManager gameManager;

    private StateMachine<RangerBot> stateMachine;

    protected Transform magicCircleTransform;
    protected ParticleSystem magicCircleFX;

    protected Transform magicCircleSubTransform;
    protected ParticleSystem magicCircleSubFX;

    private Vector3 spawnPos;

    public float MeleeDistance {
        get {
            return meleeDistance;
        }
    }

    internal TargetInfo Target { get; private set; }

    public NavMeshAgent Agent {
        get {
            return agent;
        }
    }

    public Rigidbody Rigid {
        get {
            return rigid;
        }
    }

    public Animation BotAnimation {
        get {
            return botAnimation;
        }
    }

    public BotController Controller {
        get {
            return botController;
        }
    }

    public BotComboState ComboState { get; private set; }
    
    public abstract Combo[] GetCombos();

    /// <summary>
    /// While this is true, BotControllerAuto makes no decisions; it is true in BotBusyState or
    /// whenever the bot is airborne.
    /// </summary>
    public bool Busy {
        get {
            State<RangerBot> state = stateMachine.CurrentState;
            return state == BotBusyState.Instance || !isGrounded;
        }
    }

    public Vector3 Velocity {
        get {
            return velocity;
        }
        set {
            velocity = value;
        }
    }

    public int SpawnCount { get; private set; }

    protected override void Awake() {
        base.Awake();
        botAnimation = GetComponent<Animation>();

        agent = GetComponent<NavMeshAgent>();
        rigid = GetComponent<Rigidbody>();

        // Starts at -10 downward, the same value Move uses to hold a grounded bot down.
        velocity = new Vector3(0, -10, 0);

        State<RangerBot> state = BotIdleState.Instance;
        stateMachine = new StateMachine<RangerBot>(this, state);

        InitParticleFX();
    }

    private void InitParticleFX() {
        magicCircleTransform = entityTransform.Find("xMagicCircleFX");
        // Detached from the bot so the effects stay where StartBot places them while the bot
        // moves.
        magicCircleTransform.parent = null;
        magicCircleFX = magicCircleTransform.GetComponent<ParticleSystem>();

        magicCircleSubTransform = entityTransform.Find("xMagicCircleSubFX");
        magicCircleSubTransform.parent = null;
        magicCircleSubFX = magicCircleSubTransform.GetComponent<ParticleSystem>();

    }

    protected virtual void Start() {
        gameManager = GameManager.Instance;
        // Both objects are created here, after Awake has assigned the Agent and state machine that
        // BotControllerAuto's constructor reads.
        ComboState = new BotComboState(this);

        autoController = new BotControllerAuto(this);
        botController = autoController;

        botController.Start();
    }
	
    private void FixedUpdate() {
        Vector3 top = Position;
        Vector3 topHalf = top;
        topHalf.y += 0.5f;
        // Capsule from Position up 0.5 units with radius 0.5.
        isGrounded = Physics.CheckCapsule(topHalf, top, 0.5f, groundedMask);

        Target = gameManager.GetClosestEnemy(this, SIGHT_RANGE);

        // With no enemy in sight, the character's own target is borrowed if that target's
        // sqDistance is under RANGER_DISTANCE.
        if (Target.entity == null) {
            OwnRanger ranger = gameManager.Character;
            if (ranger != null) {
                TargetInfo rangerTarget = ranger.Target;
                if (rangerTarget.entity != null && rangerTarget.sqDistance < RANGER_DISTANCE) {
                    Target = rangerTarget;
                }
            }
        }

        // Runs after grounding and Target are refreshed, so the state machine ticks on this step's
        // values.
        botController.FixedUpdate();
    }

    private void Update() {
		// Controller decisions stop once health is gone.
		if (health > 0)
			botController.Update();
	}

    /// <summary>
    /// Turns to face the movement only when there is movement, so a stopped bot keeps its heading.
    /// </summary>
    public bool MoveLookAt() {
        Vector3 move = botController.Movement;
        bool result = Move(move);
        if (result) {
            LookAt(move);
        }
        return result;
    }

    public bool MoveLookAt(Vector3 targetDir) {
        bool result = Move(botController.Movement);
        if (result) {
            LookAt(targetDir);
        }
        return result;
    }

    public bool Move(Vector3 movement) {
        bool result = movement != Vector3.zero;
        if (result) {
            movement.Normalize();
            float speed = status.speed;
            velocity.x = movement.x * speed;
            velocity.z = movement.z * speed;
        } else {
            velocity.x = 0;
            velocity.z = 0;
        }

        // Falling onto ground holds y at -10. Otherwise each call adds jumpDeceleration, so after
        // Jump sets y to 16 the bot rises for 16 calls before y reaches 0 and it starts to fall.
        if (velocity.y < 0 && IsGrounded) {
            velocity.y = -10;
        } else {
            velocity.y += jumpDeceleration;
        }

        return result;
    }

    public void Jump() {
        velocity.y = jumpSpeed;
    }

    public StateMachine<RangerBot> GetFSM() {
        return stateMachine;
    }

    public bool IsGrounded {
        get {
            return isGrounded;
        }
    }

    public Vector3 Destination {
        set {
            agent.destination = value;
        }
    }

    public void RigidMovePosition() {
		rigid.MovePosition(Position + Velocity * Time.deltaTime);
	}

    public void Spawn(Vector3 pos, float botTime) {

        gameObject.SetActive(true);

        spawnPos = pos;
		Agent.Warp(spawnPos);

		Health = status.maxHP;

        SoundManager.PlaySFX("BotSpawned", 1.0f);
        StartCoroutine(StartBot(botTime));

        SpawnCount++;
    }

    private IEnumerator StartBot(float botTime) {
        // With the component disabled, Update and FixedUpdate stop, and the agent is off during
        // the rise.
        enabled = false;
        Agent.enabled = false;

        magicCircleTransform.position = Position;
        ParticleManager.PlayFX(magicCircleFX);

        magicCircleSubTransform.position = Position;
        ParticleManager.PlayFX(magicCircleSubFX);

        // The rise starts 5 units below the spawn point.
        Vector3 pos = spawnPos;
        pos.y -= 5; //spawn ditengah tanah
        Position = pos;

        float elapsedTime = 0f;
        float mod = 1f / botAnimation["SpawnIn"].length;
        botAnimation.Play("SpawnIn");
        while (botAnimation.isPlaying) {
            yield return null;
            elapsedTime += Time.deltaTime;
            float r = elapsedTime * mod;
            // Eases upward from the current height toward spawnPos.y while SpawnIn plays.
            pos.y = Mathf.Lerp(pos.y, spawnPos.y, r);
            Position = pos;
        }

        stateMachine.ChangeState(BotIdleState.Instance);
        enabled = true;
		Agent.enabled = true;

        int reduction = MUL_HP;
        // Health drops by 20 per tick, and hpDelay = 20 / ceil(maxHP / botTime). For example,
        // maxHP 2600 and botTime 30 give ceil(86.67) = 87, so hpDelay is about 0.23 s. That drains
        // about 87 HP per second, and the bot lasts close to 30 s.
        float hpDelay = reduction / Mathf.Ceil(status.maxHP / botTime);

        float lastTime = Time.realtimeSinceStartup;
        float delay = hpDelay;
        // The loop also ends early if damage from elsewhere takes health to 0 or below; the first
        // 20 is taken before the first wait.
        while (health > 0) {
            health -= reduction;
            yield return new WaitForSeconds(delay);

            float currTime = Time.realtimeSinceStartup;
            float diff = (currTime - lastTime);
            // Compensates for drift: if a 0.23 s wait actually took 0.25 s, the next wait is 0.21
            // s, and it is never negative.
            delay = hpDelay - (diff - hpDelay);
            if (delay < 0) {
                delay = 0;
            }
            lastTime = currTime;
        }

        // Clamped in case the last tick or a hit left health below zero.
        health = 0;

        enabled = false;
        Agent.enabled = false;

		float yDead = Position.y;
		float targetY = yDead - height;

        yield return StartCoroutine(SpawnOut(targetY));

        // Restores the height the bot died at once the sink has finished.
        pos.y = yDead;
        Position = pos;

		// Spawn warps the agent before StartBot turns it off, so the agent is re-enabled here
		// before the object is deactivated.
		Agent.enabled = true;
        gameManager.NotifyBotDead(this);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Default despawn: lowers the bot toward targetY over the SpawnOut clip, easing the same way
    /// as the spawn rise.
    /// </summary>
    protected virtual IEnumerator SpawnOut(float targetY) {
        Vector3 pos = Position;
        float elapsedTime = 0f;
        float mod = 1f / botAnimation["SpawnOut"].length;
        botAnimation.Play("SpawnOut");
        while (botAnimation.isPlaying) {
            yield return null;
            elapsedTime += Time.deltaTime;
            float r = elapsedTime * mod;
            pos.y = Mathf.Lerp(pos.y, targetY, r);
            Position = pos;
        }
    }

    /// <summary>
    /// For example, offsets with maxHP 3, attack 2, defense 2 and speed 4 give maxHP (200+3*20)*10
    /// = 2600, attack (12+2)*10 = 140, defense (int)((3+2*0.5)*10) = 40 and speed 8+4 = 12.
    /// </summary>
    protected static Status GetStatus(Status offset) {
        return new Status() {
            maxHP = (BASE_HP + offset.maxHP * MUL_HP) * 10,
            attack = (BASE_ATK + (offset.attack * MUL_ATK)) * 10,
            defense = (int)((BASE_DEF + (offset.defense * MUL_DEF)) * 10),
            speed = (BASE_SPD + (offset.speed * MUL_SPD))
        };
    }
}
