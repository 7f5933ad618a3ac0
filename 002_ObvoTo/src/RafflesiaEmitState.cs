/*
 * Emits poison gas one to three times, since integer Random.Range(1, 4) excludes 4, waiting the
 * delay each emission returns, then flees; exit resets the count and reports completion.
 */
using UnityEngine;

public class RafflesiaEmitState : State<Enemy>
{
	private BoredRafflesia rafflesia;
	private int emitCount;
	private float delay;

	public RafflesiaEmitState(BoredRafflesia e)
	{
		rafflesia = e;
	}
	
	public void Enter(Enemy enemy)
	{
		emitCount = UnityEngine.Random.Range(1, 4);
		delay = 0f;
	}
	
	public void Execute(Enemy enemy)
	{
		if (delay > 0f)
		{
			delay -= Time.deltaTime;
		}
		else if (emitCount > 0)
		{
			delay = rafflesia.EmitPoisonGas();
			--emitCount;
		}
		else
		{
			rafflesia.GetFSM().ChangeState(rafflesia.FleeState);
		}
	}
	
	public void Exit(Enemy enemy)
	{
		emitCount = 0;
		rafflesia.OnPoisonGasFinished();
	}
}
