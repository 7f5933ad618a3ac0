/*
 * Abstract driver for a ranger: it holds the ranger's state machine and the input fields that
 * states read. Update polls input first and then applies movement, in that order. FixedUpdate,
 * Start, Resume and Stop are left to the subclasses.
 */
using UnityEngine;

using ObvoTo;
using ObvoTo.UI;

public abstract class RangerController
{
    protected StateMachine<OwnRanger> stateMachine;
    private Vector3 movement = Vector3.zero;

    public RangerController(StateMachine<OwnRanger> fsm) {
        stateMachine = fsm;
    }

    // 이 Controller에서 정의되는 프로퍼티
    #region Controll Properties
    public virtual Vector3 Movement
    {
        get { return movement; }
        set
        {
            movement = value;
            // Keeps Movement on the horizontal plane. Any vertical part set by a caller or a
            // subclass is dropped.
            movement.y = 0f;
        }
    }
    public virtual bool Attack { get; set; }
    public virtual bool Jump { get; set; }
    public virtual bool Dash { get; set; }
    public virtual bool Defend { get; set; }
    #endregion
	
	#region Function
    public void Update()
    {
        PollInput();

        UpdateController();
    }
    #endregion
    
    // 자식 클래스에 의해 오버라이드되는 함수
    #region Virtual Function
    abstract public void FixedUpdate();

    abstract protected void PollInput();

    abstract protected void UpdateController();
    #endregion

    abstract public void Start();
    abstract public void Resume();
    abstract public void Stop();
}
