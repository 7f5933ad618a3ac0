/// <summary>
/// A state of an owner's StateMachine: Enter when the machine changes to it, Execute on every update while it is
/// current, Exit when the machine leaves it.
/// </summary>
public interface State<T> {
	void Enter(T entity);
	void Execute(T entity);
	void Exit(T entity);
}
