/*
 * Makes a candle enemy that becomes a berserk charger when Lit is called. StartLit swaps its
 * texture and fire effect and turns its attack collider on permanently with a knockback combo. It
 * also replaces the chase state with CandleBerserkState and saves the old one. Collisions with
 * Finish-tagged borders reverse one axis of its facing while berserk. The enter and borderObj
 * fields remember a border it is already touching, so the candle can still bounce if it lights up
 * while touching one. OnPreSpawn undoes all of this so each spawn starts normal.
 */
using UnityEngine;
using System.Collections;

public class BoredCandle : Enemy {
    private const int EXP = 35;
    private const float HP_MOD = 3f;
    private const float ATK_MOD = 1f;
    private const float DEF_MOD = 1.5f;
    private const float SPD_MOD = 1f;

    private Combo[] chainCombos;
    private Combo normalCombo;
    private Combo berserkCombo;

    private Material bodyMat;
    private Texture normalTex;
    private Texture litTex;

    /// <summary>
    /// Holds the chase state replaced by the berserk state so OnPreSpawn can put it back.
    /// </summary>
    private State<Enemy> oldChaseState;
    private ParticleSystem fireParticle;

    // some temporary bool and object to keep track whether this enemy hit a boundary
    // when the enemy is berserk.
    private bool enter;
    private GameObject borderObj;

    /// <summary>
    /// Set by Lit and cleared only in OnPreSpawn, so a candle lights at most once per spawn.
    /// </summary>
    internal bool IsLit { get; private set; }
    private bool Berserk { get; set; }

    protected override void Awake() {
        status = Enemy.GetStatus(HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD);
        Experience = EXP;
        Type = EnemyType.BoredCandle;
        KnockDashType = Enemy.KnockDash.Moderate;
        sqSightRadius = 400f;
        meleeSqDistance = 12f;

        base.Awake();

        Transform attackTransform = entityTransform.Find("ArmaDeLilin").Find(
            "Base").Find("Body0").Find("Body2");

        Collider attackCol = attackTransform.Find("EAttackTrigger").collider;

        // Both combos use the same collider and timing; only the attack type differs, with
        // knockback when berserk.
        normalCombo = new Combo("Attack", status.attack, AttackType.Normal,
            attackCol, 0.167f, 0.3f);
        berserkCombo = new Combo("Attack", status.attack, AttackType.Knockback,
            attackCol, 0.167f, 0.3f);

        // Slot 0 is swapped between the normal and berserk combo, so GetCombos always reports the
        // current mode.
        chainCombos = new Combo[] {
            normalCombo
        };

        InitMaterial();

        fireParticle = attackTransform.Find("Body3").Find("Fire").particleSystem;

        AddDropItem(CrystalColor.Yellow, 10, 20);
        AddDropItem(CrystalColor.Green, 5, 40);
        AddDropItem(CrystalColor.Blue, 2, 30);
        AddDropItem(ItemType.Coin, 1, 1);
        SetDropBall(0, 3, 1);
    }

    private void InitMaterial() {
        bodyMat = entityTransform.Find("DeLilin").renderer.material;
        normalTex = GameUtil.LoadTexture("Enemy/DeLilin3");
        litTex = GameUtil.LoadTexture("Enemy/DeLilin2");
    }

    internal override Combo[] GetCombos() {
        return chainCombos;
    }

    /// <summary>
    /// Resets texture and lit state on every spawn, and fully reverses berserk mode if the previous
    /// spawn ended berserk.
    /// </summary>
    protected override void OnPreSpawn() {
        bodyMat.mainTexture = normalTex;
        IsLit = false;

        // check whether it's berserk, reset it to normal
        if (Berserk) {
            Berserk = false;
            // Without this the candle would keep CandleBerserkState after respawning.
            chaseState = oldChaseState;
            Attacking = false;

            Collider[] cols = berserkCombo.colliders;
            for (int i = 0; i < cols.Length; ++i) {
                cols[i].enabled = false;
            }

            chainCombos[0] = normalCombo;

            // Clear removes the flames already alive, which Stop alone leaves to burn out.
            fireParticle.Clear();
            fireParticle.Stop();
        }
    }

    protected override IEnumerator Die() {
        bodyMat.mainTexture = normalTex;
        fireParticle.Stop();

        yield return StartCoroutine(base.Die());
        // Adds half a second after the base death sequence.
        yield return new WaitForSeconds(0.5f);
    }

    internal void Lit() {
        if (!IsLit) {
            IsLit = true;
            StartCoroutine(StartLit());
        }
    }

    private IEnumerator StartLit() {
        // The busy state and invincibility last for the Lit animation, so nothing interrupts the
        // change.
        GetFSM().ChangeState(EnemyBusyState.Instance);
        Invincible = true;
        enemyAnimation.Play("Lit");
        while (enemyAnimation.isPlaying) {
            yield return null;
        }
        bodyMat.mainTexture = litTex;
        fireParticle.Play();
        Invincible = false;

        Berserk = true;

        // activates the attack collider in the weapon
        Attacking = true;
        // The colliders stay enabled for the whole berserk phase, so contact deals damage until
        // OnPreSpawn turns them off.
        Collider[] cols = berserkCombo.colliders;
        for (int i = 0; i < cols.Length; ++i) {
            cols[i].enabled = true;
        }
        chainCombos[0] = berserkCombo;
        CurrentCombo = berserkCombo;

        // bah.. this is ugly...
        // when we just get lit and stay inside a trigger area... we need to change the
        // forward dir a little bit
        if (enter) {
            ChangeBerserkDirection(borderObj);
        }

        // change it's chase state
        oldChaseState = chaseState;
        chaseState = CandleBerserkState.Instance;
        GetFSM().ChangeState(chaseState);
    }

    private bool IsChangeDir(GameObject o) {
        return o.CompareTag("Finish");
    }

    private void ChangeBerserkDirection(GameObject o) {
        if (Berserk) {
            // get current forward
            Vector3 forward = Forward;
            Vector3 oForward = o.transform.forward;

            // only change one axis, assuming the border is always rectangular
            if (oForward == Vector3.left || oForward == Vector3.right) {
                forward.x = -forward.x;
            } else {
                forward.z = -forward.z;
            }

            Forward = forward;
        }
    }

    private void OnCollisionEnter(Collision c) {
        GameObject o = c.gameObject;

        // The border is recorded even when the candle is not berserk, so StartLit can bounce off a
        // border it is already touching.
        if (IsChangeDir(o)) {
            ChangeBerserkDirection(o);
            enter = true;
            borderObj = o;
        }
    }

    private void OnCollisionExit(Collision c) {
        GameObject o = c.gameObject;

        if (IsChangeDir(o)) {
            enter = false;
            borderObj = null;
        }
    }
}
