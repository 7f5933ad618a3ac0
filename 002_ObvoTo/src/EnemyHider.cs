/*
 * Makes a runner that leaves after a delay. OnPostSpawn resets the exit state's once flag and
 * starts DoExit. DoExit waits timeWait seconds, which a subclass sets, then switches the state
 * machine to the exit state.
 */
using UnityEngine;
using System.Collections;

public class EnemyHider : EnemyRunner {
    protected HiderExitState exitState;
    protected float timeWait;

    public HiderExitState ExitState {
        get { return exitState; }
    }

	protected override void Awake() {
        base.Awake();
        exitState = new HiderExitState(this);
	}

    protected override void OnPostSpawn() {
        base.OnPostSpawn();
        // Reset on each spawn so the exit can run again after a respawn.
        exitState.once = false;
        StartCoroutine(DoExit());
    }

    protected IEnumerator DoExit() {
        yield return new WaitForSeconds(timeWait);
        GetFSM().ChangeState(exitState);
    }
}
