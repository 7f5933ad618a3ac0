using UnityEngine;
using System.Collections;

public abstract class EnemySummoner : Enemy {
    internal const int MAX_SLAVES = 5; // this should match the MAX_SLAVES from the GameManager

    protected Enemy[] enemySlaves;
    private EnemySummonState summonState;
    private SummonerFleeState fleeState;
    protected Vector3 summonPos;
    protected abstract bool SummonAllowed { get; }

    public Enemy[] EnemySlaves {
        get { return enemySlaves; }
    }

    public EnemySummonState SummonState {
        get {
            if (summonState == null)
                summonState = new EnemySummonState(this);

            return summonState;
        }
        
        protected set {
            summonState = value;
        }
    }

    public SummonerFleeState FleeState {
        get {
            if (fleeState == null)
                fleeState = new SummonerFleeState(this);

            return fleeState;
        }
    }

    internal Vector3 SummonPos { get { return summonPos; } set { summonPos = value; } }
    internal bool IsSummoning { get; private set; }
    public int SummonDelay { get; protected set; } // in second

    protected override void Awake() {
        // Slot i holds the slave spawned into it, or null when the slot is free.
        enemySlaves = new Enemy[MAX_SLAVES];

        // force the chase state to summon state
        if (chaseState == null)
            chaseState = SummonState;

        if (wanderState == null)
            wanderState = SummonState;

        base.Awake();
    }

    protected override void OnPreSpawn () {
        // Slaves appear at the summoner's own spawn point unless SummonPos is changed.
        summonPos = SpawnPosition;
    }

    internal void Summon() {
        // IsSummoning keeps summons from overlapping.
        if (!IsSummoning && SummonAllowed) {
            StartCoroutine(StartSummon());
        }
    }

	/// <summary>
	/// Finds an index to the slave collection which it's not containing
	/// any reference to a spawned slave. When there's nothing can be
	/// found, this method will returns -1.
	/// </summary>
	protected int FindEmptySpace() {
		for (int i = 0; i < MAX_SLAVES; ++i) {
            if (enemySlaves[i] == null)
                return i;
        }
        // every slot still holds a reference to a slave
        return -1;
	}

    private IEnumerator StartSummon() {
        IsSummoning = true;
        // The summoner cannot be hurt until SummonSlave has fully finished.
        Invincible = true;
        yield return StartCoroutine(SummonSlave());
        Invincible = false;
        IsSummoning = false;
    }
    
    protected abstract IEnumerator SummonSlave();
}
