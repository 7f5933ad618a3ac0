/*
 * Controller for a ranger without local input: PollInput does nothing, so Movement and the action
 * flags change only when other code sets them. Otherwise it matches the manual controller: it
 * moves by the ranger's Velocity each frame and clears Attack, Jump and Dash after each state
 * machine step. Defend is not cleared here.
 */
using UnityEngine;

class RangerControllerOpponent : RangerController
{
    OwnRanger ranger;
    CharacterController controller;

    #region Constructor
    public RangerControllerOpponent(OwnRanger ranger)
        : base(ranger.GetFSM())
	{
        this.ranger = ranger;
        controller = ranger.GetComponent<CharacterController>();
    }
    #endregion

    protected override void PollInput()
    {}

    #region Controller - Character Update
    protected override void UpdateController()
    {
        Vector3 motion = ranger.Velocity;
        if (motion != Vector3.zero && controller.enabled)
        {
            controller.Move(motion * Time.deltaTime);
        }
    }
    #endregion

    public override void Start() {
        Resume();

		ranger.BodyCollider = false;
        
        if (!ranger.Busy)
        {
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
    }
}
