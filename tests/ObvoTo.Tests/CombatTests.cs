using System;

/// <summary>
/// Combat in the first Park level (clear the waves, Tako): the enemies the waves spawn run their state machine,
/// Tako's combo hits one down through its Damager and the enemy's Damageable, and ItemManager's items are collected.
/// </summary>
public class CombatTests : LevelScene
{
    GameManager gm;
    OwnRanger ranger;

    [Fact]
    public void WaveEnemyRunsItsStatesAndReverts()
    {
        // Out of the ground, into wandering, then after the ranger in sight; a busy spell (a victory, a boss's pause) reverts.
        Enemy e = FirstEnemy();
        StateMachine<Enemy> fsm = e.GetFSM();
        Assert.Same(EnemySpawnState.Instance, fsm.CurrentState);
        Assert.Null(fsm.PreviousState);
        Assert.True(e.Invincible);

        EngineLoop.Run(120, () => fsm.CurrentState == e.ChaseState);
        Assert.Same(e.ChaseState, fsm.CurrentState);
        Assert.Same(e.WanderState, fsm.PreviousState);
        Assert.True(e.Agent.enabled && e.collider.enabled);

        fsm.ChangeState(EnemyBusyState.Instance);
        Assert.False(e.Agent.enabled);
        fsm.RevertState();
        Assert.Same(e.ChaseState, fsm.CurrentState);
        Assert.Same(EnemyBusyState.Instance, fsm.PreviousState);
        Assert.True(e.Agent.enabled);
        AssertOnlyJoystickErrors();
    }

    [Fact]
    public void RangerComboHitsAnEnemyDownToOneDeath()
    {
        Enemy e = FirstEnemy();
        EngineLoop.Run(300, () => gm.EnemyCount == gm.MaxEnemyCount);
        EngineLoop.Run(60, () => !e.Invincible);
        int enemies = gm.EnemyCount, exp = ranger.Experience, afterDeath = 0;
        bool touching = false;
        // The attack button held down: each combo's damage window touches the enemy once, as its collider enters it,
        // and a touch outside it does nothing; a hit that leaves health plays the hit reaction, and the hits after the
        // killing one deal nothing.
        for (int f = 0; f < 900 && afterDeath < 2; f++)
        {
            ranger.Controller.Attack = true;
            EngineLoop.Frame();
            Collider[] cols = ranger.CurrentCombo.colliders;
            Collider open = Array.Find(cols, c => c.enabled);
            int hp = e.Health;
            if (open == null)
            {
                touching = false;
                if (cols.Length > 0) cols[0].gameObject.SendMessage("OnTriggerEnter", e.collider);
                Assert.Equal(hp, e.Health);
            }
            else if (!touching)
            {
                touching = true;
                open.gameObject.SendMessage("OnTriggerEnter", e.collider);
                if (hp == 0) { Assert.Equal(0, e.Health); afterDeath++; continue; }
                Assert.True(e.Health < hp, ranger.CurrentCombo.name);
                bool knockback = ranger.CurrentCombo.attackType == AttackType.Knockback;
                if (e.Health > 0) Assert.Same(knockback ? e.KnockbackState : e.HitState, e.GetFSM().CurrentState);
            }
        }
        Assert.Equal(0, e.Health);
        Assert.IsType<EnemyDieState>(e.GetFSM().CurrentState);
        Assert.True(e.KilledByRanger);

        EngineLoop.Run(30);
        Assert.False(e.gameObject.activeSelf);
        Assert.Equal(enemies - 1, gm.EnemyCount);
        Assert.Equal(exp + e.Experience, ranger.Experience);
        AssertOnlyJoystickErrors();
    }

    [Fact]
    public void ItemManagerSpawnsAnItemTheRangerCollectsOnce()
    {
        Level();
        int got = 0;
        Gameplay.GetItem += item => got++;
        Collectible coin = ItemManager.Instance.SpawnItem(ItemType.Coin, ranger.Position + new Vector3(0, 0, 4))[0];
        Assert.True(coin.Visible);

        EngineLoop.Run(60);
        Assert.Equal(1, got);
        Assert.True(coin.Collected);
        Assert.False(coin.gameObject.activeSelf);

        Assert.Same(coin, ItemManager.Instance.SpawnItem(ItemType.Coin, new Vector3(20, 0, 20))[0]);
        Assert.True(coin.Visible);
        AssertOnlyJoystickErrors();
    }

    Enemy FirstEnemy()
    {
        Level();
        EngineLoop.Run(200, () => gm.EnemyCount > 0);
        return gm.GetActiveEnemies()[0];
    }

    /// <summary>Nothing throws but a joystick's Start, if its knob image (an inspector field) is missing.</summary>
    static void AssertOnlyJoystickErrors()
    {
        Assert.All(EngineLoop.errors, e => Assert.Contains("Joystick.Start", e.StackTrace));
    }

    /// <summary>The first Park level with Tako, its enemies spawning near; Tako's combo clips get a length, as their
    /// assets have, so the combos' damage windows open.</summary>
    void Level()
    {
        GameManager.SetNormalGame(StageType.Park, 0); // one wave: two groups of three Boredom1, six at most
        gm = base.Level(RangerType.Tako, new Vector3(0, 0, 6));
        ranger = gm.Character;
        for (int i = 0; i < 5; i++) ranger.RangerAnimation["Combo" + i].length = 0.4f;
    }
}
