/*
 * A boss that takes real damage only from the player's ranger in ranger mode. Every other hit
 * scores zero and plays an endure animation. The Health setter keeps any surviving value at or
 * above minHP, so only a blow that reaches zero ends the fight. Stomp is driven externally through
 * Stomp(): it makes the boss invincible, plays the stomp animations, shakes the camera, shows
 * BoomFX and pushes the ranger. On death, time is slowed while the boss spins and sinks, and
 * fireworks repeat at random spots near where it died.
 */
using UnityEngine;
using System.Collections;

public class BoredomKing : EnemyBoss
{
    const int EXP = 0;

    const float HP_MOD = 3.5f;
    const float ATK_MOD = 5.0f;
    const float DEF_MOD = 0.8f;
    const float SPD_MOD = 0.0f;

    public override int Health
    {
        get { return base.Health; }
        protected set
        {
            // Floor for non-lethal values. With minHP 50, a set to 20 becomes 50, while 0 or -5
            // pass through unchanged, so only a lethal blow gets below minHP.
            if (value > 0 && value < minHP) value = minHP;
            base.Health = value;
        }
    }

    /// <summary>
    /// endureTime is the countdown read by the running CPlayEndure loop; endure marks that such a
    /// loop is already running.
    /// </summary>
    private float endureTime;
    private bool endure;
    private int minHP;

    private GameObject boomObject;

    private AudioClip boomSFX;

    protected override void Awake()
    {
        status = Enemy.GetStatus(HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD);

        Experience = EXP;
        Type = EnemyType.BoredomKing;

        sqSightRadius = 1600f;

        spawnState = new BoredomKingSpawnState();

        wanderState = new BoredomKingIdleState(1);
        // Chase and wander share one idle state instance, so the boss has no separate chase
        // behaviour.
        chaseState = wanderState;

        base.Awake();

        // Truncated fraction of max HP; for example a factor of 0.1 with maxHP 1000 gives a floor
        // of 100.
        minHP = (int)(DefaultKnockbackForce * status.maxHP);

        boomObject = entityTransform.Find("BoomFX").gameObject;
        // The boom effect stays hidden until CShowBoomFX turns it on during a stomp.
        boomObject.SetActive(false);

        boomSFX = SoundManager.LoadSFX("Gameplay/ledakan 2");
    }

    protected override void OnPostSpawn()
    {
        // Records the spawn position and starts the intro; base.OnPostSpawn is not called.
        SpawnPosition = Position;

        StartCoroutine(CDelayBoss());
    }

    private IEnumerator CDelayBoss()
    {
        // The boss is held in a busy state and made invincible for the whole PostSpawn animation.
        // RevertState then returns to whatever state preceded it.
        stateMachine.ChangeState(EnemyBusyState.Instance);

        bool preInvincible = Invincible;
        Invincible = true;

        SoundManager.PlayVA(SoundManager.LoadVA("Boredom King/ketawa"));
        enemyAnimation.CrossFade("PostSpawn");

        yield return new WaitForSeconds(enemyAnimation["PostSpawn"].length);

        // Restores the invincibility the boss had before the intro.
        if (preInvincible != Invincible) Invincible = preInvincible;
        stateMachine.RevertState();

        OnDelayBossFinished();
    }

    internal void PlayEndure()
    {
        StartCoroutine(CPlayEndure());
    }

    private IEnumerator CPlayEndure()
    {
        // Reset on every call, even while enduring. A second hit during the endure therefore
        // restarts the running loop's countdown at full length instead of starting another loop.
        endureTime = enemyAnimation["Endure"].length;

        if (!endure)
        {
            enemyAnimation.CrossFade("Endure");
            endure = true;

            while (endureTime > 0)
            {
                yield return null;
                endureTime -= Time.deltaTime;

                // If another animation replaced Endure, the loop ends early without calling
                // PlayIdle.
                if (!enemyAnimation.IsPlaying("Endure"))
                {
                    endureTime = 0;
                    endure = false;

                    yield break;
                }
            }

            PlayIdle();

            endure = false;
        }
    }

    internal override Combo[] GetCombos()
    {
        return null;
    }

    private IEnumerator CPushRanger()
    {
        OwnRanger r = gameManager.Character;

        // Damage is applied whether or not the ranger defends; only the push is skipped when
        // defending.
        r.GetComponent<Damageable>().ApplyDamage(this, status.attack, AttackType.None);

        if (!r.IsDefend)
        {
            Vector3 bossPos = Position;
            Vector3 rpos = r.Position;
            Vector3 dir = rpos - bossPos;
            // Setting y to -1 before normalizing angles the push into the ground. The horizontal
            // part is then snapped to one axis. With the boss at the origin and the ranger at
            // (3,0,1), dir normalizes to about (0.90,-0.30,0.30) and becomes (1,-0.30,0).
            dir.y = -1;
            dir.Normalize();

            if (Mathf.Abs(dir.x) > Mathf.Abs(dir.z))
            {
                dir.x = dir.x > 0 ? 1 : -1;
                dir.z = 0;
            }
            else
            {
                dir.x = 0;
                dir.z = dir.z > 0 ? 1 : -1;
            }

            r.GetFSM().ChangeState(RangerLongKnockbackState.Instance);
            r.RangerAnimation.Play("Die");

            r.Busy = true;
            r.Invincible = true;

            r.Velocity = Vector3.zero;

            float t = 0;
            CharacterController controller = r.CharController;
            bool pushed = true;

            // The push lasts at most one second at 12 units per second (about 12 units). It stops
            // early when the controller reports a side collision.
            while (t < 1 && pushed)
            {
                yield return null;

                float dt = Time.deltaTime;
                t += dt;

                float dist = 12 * dt;

                if ((controller.Move(dir * dist) & CollisionFlags.Sides) != 0) pushed = false;
            }

            // Flags set for the push are cleared and the ranger returns to its idle state.
            r.Invincible = false;
            r.Busy = false;
            r.GetFSM().ChangeState(r.IdleState);
        }
    }

    private IEnumerator CStomp()
    {
        // Invincible from lift-off until 0.15 s after impact.
        Invincible = true;

        enemyAnimation.CrossFade("StompUp");
        enemyAnimation.CrossFadeQueued("Hover");

        yield return new WaitForSeconds(enemyAnimation["StompUp"].length);
        // The queued Hover is waited for separately, so the drop starts after both clip lengths.
        yield return new WaitForSeconds(enemyAnimation["Hover"].length);

        SoundManager.PlayVA(SoundManager.LoadVA("Boredom King/special move"));
        enemyAnimation.CrossFade("StompDown");

        yield return new WaitForSeconds(0.3f);

        SoundManager.PlaySFX(boomSFX);
        gameManager.MainCamera.Shake();

        // Effect and push run alongside; the stomp does not wait for them.
        StartCoroutine(CShowBoomFX());
        StartCoroutine(CPushRanger());

        yield return new WaitForSeconds(0.15f);

        PlayIdle();

        Invincible = false;
    }

    private IEnumerator CShowBoomFX()
    {
        boomObject.SetActive(true);
        yield return new WaitForSeconds(1);
        boomObject.SetActive(false);
    }

    internal void Stomp()
    {
        StartCoroutine(CStomp());
    }

    protected override IEnumerator RangeAttack()
    {
        yield break;
    }

    protected override IEnumerator Die()
    {
        // Slows time for the death sequence; the loops below reapply it if anything resets
        // timeScale to 1.
        Time.timeScale = DieTimeScale;
        CameraControl cam = gameManager.MainCamera;
        cam.Set(new Vector3(0, 7, -10));
        cam.SetTarget(entityTransform);

        Vector3 deadPos = Position;

        // The fireworks loop runs through gameManager rather than this component's StartCoroutine.
        gameManager.StartGameCoroutine(CShowDefeatedFX(deadPos));

        float len = enemyAnimation["Die"].length;
        enemyAnimation.Play("Die");

        SoundManager.PlayVA(SoundManager.LoadVA("Boredom King/mati"));

        // Spins 0.4 degrees per frame around y, so the spin speed follows frame rate.
        Vector3 eulerRot = new Vector3(0, 0.4f, 0);
        float t = 0;

        // t uses scaled deltaTime, so under the slowed time scale the loop lasts the Die clip's
        // length in game time.
        do
        {
            yield return null;

            t += Time.deltaTime;

            if (Time.timeScale == 1) Time.timeScale = DieTimeScale;

            entityTransform.Rotate(eulerRot);

        } while (t < len);

        Vector3 pos = Position;
        enemyAnimation.Play("DieLoop");
        t = 0;

        while (t < 1)
        {
            yield return null;

            t += Time.deltaTime;

            // Sinks 12 units below the death height over one second of scaled time.
            pos.y = deadPos.y - t * 12;
            Position = pos;

            if (Time.timeScale == 1) Time.timeScale = DieTimeScale;

            entityTransform.Rotate(eulerRot);
        }

        GameObject deadFXObj = CreateDeadFX(Type);
        deadFXObj.transform.position = deadPos;

        cam.Reset();
        // Restores normal speed after placing the dead effect and resetting the camera.
        Time.timeScale = 1;
    }

    /// <summary>
    /// Two effect instances alternate at random offsets within 8 units in x and 4 in z. The waits
    /// run from DefaultKnockbackForce to 1 s, and each round waits for fx1 to finish. The loop
    /// repeats while the boss is Active.
    /// </summary>
    IEnumerator CShowDefeatedFX(Vector3 deadPos)
    {
        AudioClip fireworkSFX = SoundManager.LoadSFX("Gameplay/LedakanPendek");

        Transform fxTransform1 = CreateDefeatedFX().transform;
        ParticleSystem fx1 = fxTransform1.particleSystem;

        Transform fxTransform2 = CreateDefeatedFX().transform;
        ParticleSystem fx2 = fxTransform2.particleSystem;

        do
        {
            fxTransform1.position = deadPos + new Vector3(Random.Range(-8f, 8f), 0, Random.Range(-4f, 4f));
            ParticleManager.PlayFX(fx1);
            SoundManager.PlaySFX(fireworkSFX);

            yield return new WaitForSeconds(Random.Range(DefaultKnockbackForce, 1.0f));

            // fx2 is stopped and cleared before moving so old particles do not stay at its
            // previous spot.
            fx2.Stop();
            fx2.Clear();

            fxTransform2.position = deadPos + new Vector3(Random.Range(-8f, 8f), 0, Random.Range(-4f, 4f));
            ParticleManager.PlayFX(fx2);
            SoundManager.PlaySFX(fireworkSFX);

            while (fx1.isPlaying) yield return null;
        }
        while (Active);
    }

    GameObject CreateDefeatedFX()
    {
        return ParticleManager.CreateParticle("Enemy/BoredomKingDefeatedFX");
    }
}

internal class BoredomKingDamageable : EnemyDamageable
{
    BoredomKing boss;

    protected override void Start()
    {
        base.Start();

        // The cast assumes this component sits on a BoredomKing.
        boss = (BoredomKing)entity;
    }

    protected override void DoKnockback(GameEntity hitter, bool stun, float force)
    {
        //disable knockback
    }

    protected override void DoHit(GameEntity hitter)
    {
        // Every hit clears Hitter and forces the hit state; knockback is ignored above.
        boss.Hitter = null;
        boss.GetFSM().ChangeState(boss.HitState);
    }

    protected override void DoDie(GameEntity killer)
    {
        StartCoroutine(CDie(killer));
    }

    /// <summary>
    /// The Hit animation plays for 0.6 s before the die state. A null killer still counts as killed
    /// by the ranger.
    /// </summary>
    private IEnumerator CDie(GameEntity killer)
    {
        boss.EnemyAnimation.Play("Hit");

        yield return new WaitForSeconds(0.6f);

        boss.KilledByRanger = killer == null || killer.CompareTag("Player");

        boss.Hitter = null;
        boss.GetFSM().ChangeState(new EnemyDieState());
    }

    protected override int CalculateFinalDamage(GameEntity hitter, int damage, int critRate)
    {
        OwnRanger ranger = hitter as OwnRanger; //if bot --> false
        // Only the ranger in ranger mode gets the normal damage calculation. Everything else gets
        // zero, an endure animation and a displayed 0.
        if (ranger != null && ranger.RangerMode)
        {
            SoundManager.PlayVA(SoundManager.LoadVA("Boredom King/kena pukul"));
            return base.CalculateFinalDamage(hitter, damage, critRate);
        }
        else
        {
            boss.PlayEndure();
            GameManager.Instance.PlayGUI.ShowDamage(enemy.ChatTransform, 0, false);
            return 0;
        }
    }
}
