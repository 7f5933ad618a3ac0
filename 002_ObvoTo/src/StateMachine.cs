/// <summary>
/// Finite state machine of an owner. The initial state is only set, not entered: owners change into their
/// first state when they spawn.
/// </summary>
public class StateMachine<T> {
	private T owner;
	private State<T> globalState;

	public StateMachine(T owner, State<T> initialState) : this(owner, initialState, null) {
	}

	/// <param name='globalState'>
	/// Runs before the current state on every update; may be null.
	/// </param>
	public StateMachine(T owner, State<T> initialState, State<T> globalState) {
		this.owner = owner;
		CurrentState = initialState;
		this.globalState = globalState;
	}

	public State<T> CurrentState { get; private set; }

	public State<T> PreviousState { get; set; }

	/// <summary>
	/// Exits the current state and enters the new one, even when it is the same state.
	/// </summary>
	public void ChangeState(State<T> newState) {
		PreviousState = CurrentState;
		CurrentState.Exit(owner);
		CurrentState = newState;
		CurrentState.Enter(owner);
	}

	/// <summary>
	/// Changes back to the previous state, which then becomes the previous one in turn.
	/// </summary>
	public void RevertState() {
		ChangeState(PreviousState);
	}

	public void Update() {
		if(globalState != null) {
			globalState.Execute(owner);
		}
		CurrentState.Execute(owner);
	}
}
