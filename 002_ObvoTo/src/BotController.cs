/*
 * Base for whatever drives a bot. Subclasses fill Movement, Attack and Jump from UpdateController
 * each frame. FixedUpdate then ticks the bot's state machine, which reads these values, and
 * afterwards clears the one-shot Attack and Jump flags.
 */
using UnityEngine;

public abstract class BotController {
    protected StateMachine<RangerBot> stateMachine;

    protected Vector3 movement;
    protected bool doAttack;
    protected bool doJump;

    protected abstract void UpdateController();

    public abstract void Start();

    public abstract void Stop();

    public BotController(StateMachine<RangerBot> fsm) {
        stateMachine = fsm;
    }

    public Vector3 Movement {
		get {
			return movement;
		} set {
			movement = value;
			// The vertical part is dropped so movement stays on the ground plane.
			movement.y = 0;
		}
	}
	
	public bool Attack {
		get {
			return doAttack;
		} set {
			doAttack = value;
		}
	}

	public bool Jump {
		get {
			return doJump;
		}
        set {
			doJump = value;
		}
	}

	public void Update() {
        UpdateController();
    }

    public virtual void FixedUpdate()
    {
        stateMachine.Update();

        doAttack = false;
        doJump = false;
    }
}
