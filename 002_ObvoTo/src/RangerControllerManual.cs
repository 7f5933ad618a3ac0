/*
 * Player-driven controller. Each Update turns the tagged joystick into Movement and then moves the
 * CharacterController by the ranger's Velocity. FixedUpdate advances the state machine and then
 * clears Attack, Jump, Dash and Defend, so a press lasts for one physics step. The Movement and
 * Attack setters notify the GameManager.
 */
using ObvoTo;
using ObvoTo.UI;
using UnityEngine;

class RangerControllerManual : RangerController
{
    GameManager gameManager;
    Joystick moveJoystick;

    OwnRanger ranger;
    CharacterController controller;
	
	private bool hold = false;
	
	#region Constructor
    public RangerControllerManual(OwnRanger ranger) : base(ranger.GetFSM())
	{
        // Requires an object tagged "GameController" with a Joystick component to exist when the
        // controller is built.
        moveJoystick = GameObject.FindWithTag("GameController").GetComponent<Joystick>();
		gameManager = GameManager.Instance;
        
        controller = ranger.GetComponent<CharacterController>();
        this.ranger = ranger;
    }
    #endregion

    protected override void PollInput()
    {     
        PollJoystickInput();
    }

    #region Controller - Character Update
    protected override void UpdateController()
    {
        Vector3 motion = ranger.Velocity;
        if (motion != Vector3.zero && controller.enabled)
        {
            // Velocity is per second, so it is scaled by the frame time. While Stop has disabled
            // the controller, no movement is applied.
            controller.Move(motion * Time.deltaTime);
        }
    }
    #endregion

    #region Joystick Input
    void PollJoystickInput()
    {
        Vector2 direction = moveJoystick.Direction;
        Movement = new Vector3(direction.x, 0f, direction.y);
    }
    #endregion
    
    public override void Start() {
        Resume();

		ranger.BodyCollider = false;

        if (!ranger.Busy)
        {
            // Idle is entered only when the ranger is not busy, so Start does not cut off an
            // action already running.
            stateMachine.ChangeState(ranger.IdleState);
        }
    }

    public override void Resume() {
		controller.enabled = true;
    }

    public override void Stop() {
		controller.enabled = false;
    }

    public override void FixedUpdate()
    {
        stateMachine.Update();
    
        Attack = false;
        Jump = false;
        Dash = false;
		Defend = false;
    }

    #region Additional Properties
    public override Vector3 Movement
    {
        get { return base.Movement; }
        set
        {
            // OnMove fires only when the value changes, so holding the joystick still does not
            // notify every frame.
            if (Movement != value)
            {
                base.Movement = value;
                gameManager.OnMove();
            }
        }
    }

    public override bool Attack
    {
        get { return base.Attack; }
        set
        {
            base.Attack = value;
            // Only a true value notifies. The reset to false in FixedUpdate stays silent.
            if (value) {
                gameManager.OnAttack();
            }
        }
    }
	#endregion
}
