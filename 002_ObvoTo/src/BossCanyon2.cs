/*
 * A boss whose only attack is a ranged sting from a separate stinger object spawned at the
 * target's ground position. The stinger chases the target for five seconds, flickering faster and
 * faster, then stings with a knockback combo through BossCanyon2Damager. When that damager's
 * collider has been disabled by a non-player hit, boss and stinger are stunned. The stinger then
 * becomes punchable and WorldPosition points at it. StopRange clears the stinger's state when the
 * attack is cut short.
 */
using UnityEngine;
using System.Collections;

public class BossCanyon2 : EnemyBoss
{
    /// <summary>
    /// Integer constant, so RANGE_COOLDOWN / 2 is 5 and the tracking phase lasts five seconds.
    /// </summary>
    private const int RANGE_COOLDOWN = 10;
    private const float RANGE_DISTANCE = 4000;
    /// <summary>
    /// Forward offset used for DamageablePosition.
    /// </summary>
    const float headDistance = 3.5f;

    const int EXP = 250;

    const float HP_MOD = 10;
    const float ATK_MOD = 1.8f;
    const float DEF_MOD = 4;
    const float SPD_MOD = 0.8f;

    /// <summary>
    /// How long each flicker hides the stinger.
    /// </summary>
    const float hideDur = 0.05f; //seconds
    const float minVisibleTime = 0.1f;
    /// <summary>
    /// Multiplies the full offset to the target, so each frame closes a share of the gap: 10 units
    /// away at dt 0.02 moves 0.2.
    /// </summary>
    const float stingerSpeed = 1.0f;
    const float stingSpeed = 0.5f;

    private Combo rangeAttack;

    private GameObject stingerObj;
    private Transform stingerTransform;
    private Rigidbody stingerBody;
    private Animation stingerAnim;
    private BossPart stinger;
    private GameObject groundStingerObj, attackStingerObj;
    private Collider stingerDamager;
    private AudioClip stingSFX;

    internal override Transform Parent
    {
        set
        {
            base.Parent = value;
            // The stinger is reparented too so it follows the boss's parent.
            stingerTransform.parent = value;
        }
    }

    internal override Vector3 DamageablePosition
    {
        get { return Position + Forward * headDistance; }
    }

    public override Vector3 WorldPosition
    {
        get
        {
            // While stunned and punchable, the stinger's ground position is reported. Otherwise
            // the boss position shifted back on z by HP_MOD (10 units) is used.
            if (stinger.enabled)
            {
                Vector3 pos = stinger.Position;
                pos.y = 0;

                return pos;
            }

            Vector3 position = Position;
            position.z -= HP_MOD;

            return position;
        }
    }

    internal bool IsPunchable
    {
        get { return stinger.enabled; }
    }

    internal GameEntity Stinger
    {
        get
        {
            return stinger;
        }
    }

    protected override void Awake()
    {
        status = Enemy.GetStatus(HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD);

        Experience = EXP;
        name = "Loopion";
        Type = EnemyType.BossCanyon;

        sqSightRadius = RANGE_DISTANCE;

        rangeSqDistance = sqSightRadius;
        // Sets the range cooldown to HP_MOD, that is 10.
        rangeCooldown = HP_MOD;
        rangeAutoTarget = false;

        wanderState = new BossIdleState(this);
        chaseState = wanderState;

        base.Awake();

        // Created after base.Awake and linked back to this boss. It stays inactive until a range
        // attack.
        stingerObj = (GameObject)Instantiate(Resources.Load("Prefabs/Enemy/Boss/BossCanyonStinger"));
        stingerTransform = stingerObj.transform;
        stingerBody = stingerObj.rigidbody;
        stinger = stingerObj.GetComponent<BossPart>();
        stinger.LinkedBoss = this;

        groundStingerObj = stingerTransform.Find("GroundStinger").gameObject;
        attackStingerObj = stingerTransform.Find("Stinger").gameObject;
        // Collider on the stinger tip; RangeAttack later reads its enabled flag to tell a
        // completed sting from a blocked one.
        stingerDamager = attackStingerObj.transform.Find("ArmaTail/Tail1/Tail2/Tail3/Tail4/Tail5/Tail6/Tail7/Stinger_0").collider;
        stingerAnim = attackStingerObj.animation;

        stingerObj.SetActive(false);

        rangeAttack = new Combo("Sting", 5 * status.attack, AttackType.Knockback, (Collider)null, 0, 100, string.Empty);

        //soundeffect
        stingSFX = SoundManager.LoadSFX("Gameplay/kalajengking");
    }

    protected override void OnPostSpawn()
    {
        base.OnPostSpawn();

        //add sound
        SoundManager.PlayVA(SoundManager.LoadVA("Boredom King/ketawa"));
    }

    internal override Combo[] GetCombos()
    {
        return null;
    }

    internal override void PlayIdle()
    {
        // Idle and hit animations depend on whether the stinger is out; DieTimeScale is passed as
        // the cross-fade time.
        if (stingerObj.activeSelf) enemyAnimation.CrossFade("Stun", DieTimeScale);
        else base.PlayIdle();
    }

    internal override void PlayHit()
    {
        if (stingerObj.activeSelf) enemyAnimation.Play("Hit");
        else enemyAnimation.CrossFade("Idle", DieTimeScale);
    }

    /// <summary>
    /// Hides the stinger for hideDur, producing one flicker.
    /// </summary>
    private IEnumerator CHideTarget()
    {
        stingerObj.SetActive(false);
        yield return new WaitForSeconds(hideDur);
        stingerObj.SetActive(true);
    }

    protected override IEnumerator RangeAttack()
    {
        enemyAnimation.CrossFade("Idle");

        stingerBody.isKinematic = true;
        stingerObj.SetActive(true);
        groundStingerObj.SetActive(true);
        attackStingerObj.SetActive(false);
        stinger.enabled = false;
        GameEntity target = Target;

        Vector3 pos = target.Position;
        pos.y = 0;
        stingerTransform.position = pos;

        // Flicker times shrink by SPD_MOD down to minVisibleTime. Flickers come at 1, 1.8, 2.44,
        // 2.952 s and so on, with gaps of 0.8, 0.64 and 0.512 s until they stay at 0.1 s.
        float hideTime = 1;
        float incHideTime = hideTime;

        float t = 0;

        while (t < RANGE_COOLDOWN / 2)
        {
            yield return null;

            float dt = Time.deltaTime;
            t += dt;

            if (t >= hideTime)
            {
                StartCoroutine(CHideTarget());

                if (incHideTime > minVisibleTime)
                {
                    incHideTime *= SPD_MOD;

                    if (incHideTime < minVisibleTime)
                        incHideTime = minVisibleTime;
                }

                hideTime += incHideTime;
            }

            Vector3 dir = target.Position - stingerTransform.position;
            dir.y = 0;

            // A zero offset is skipped so the stinger keeps its last facing.
            if (dir != Vector3.zero) stingerTransform.right = dir;

            stingerTransform.position += dir * stingerSpeed * dt;
        }

        enemyAnimation.CrossFade(rangeAttack.name);

        yield return new WaitForSeconds(0.14f);

        // A flicker may still have the stinger hidden when tracking ends.
        if (!stingerObj.activeSelf) stingerObj.SetActive(true);

        //start stinging
        groundStingerObj.SetActive(false);
        // Attacking and CurrentCombo are what BossCanyon2Damager reads to apply the sting.
        stinger.Attacking = true;
        stinger.CurrentCombo = rangeAttack;

        //begin stinging
        attackStingerObj.SetActive(true);
        if (!stingerDamager.enabled) stingerDamager.enabled = true;

        SoundManager.PlaySFX(stingSFX);
        stingerAnim.Play("Enter");

        yield return new WaitForSeconds(stingerAnim["Enter"].length);

        stinger.CurrentCombo = Combo.None;
        stinger.Attacking = false;

        // Still enabled means the sting finished without a non-player hit; otherwise the else
        // branch stuns both for HP_MOD seconds.
        if (stingerDamager.enabled)
        {
            stingerDamager.enabled = false;
            enemyAnimation.CrossFade("PullSting");
        }
        else //blocked by defending character
        {
            // Enabling the part makes IsPunchable true and switches WorldPosition to the stinger.
            stinger.enabled = true;

            ParticleSystem bossStunFX = Singleton<ParticleManager>.Instance.PlayLoopFX(ParticleManager.FXType.StunFX, Position + new Vector3(0.26f, 3, -4));
            ParticleSystem stingerStunFX = Singleton<ParticleManager>.Instance.PlayLoopFX(ParticleManager.FXType.StunFX, stinger.Position + new Vector3(0.26f, 3, -0.5f));

            stingerAnim.CrossFade("Stun");

            yield return new WaitForSeconds(HP_MOD);

            bossStunFX.Stop(); bossStunFX.Clear();
            stingerStunFX.Stop(); stingerStunFX.Clear();

            // Punchability ends before the stinger withdraws.
            stinger.enabled = false;

            AnimationState animState = stingerAnim["PreExit"];
            stingerAnim.CrossFade("PreExit");

            yield return new WaitForSeconds(animState.length);

            enemyAnimation.CrossFade("PullStingFromTako");
        }

        yield return new WaitForSeconds(0.1f);

        pos = stingerTransform.position;
        AnimationState state = stingerAnim["Exit"];
        stingerAnim.CrossFade("Exit");

        yield return new WaitForSeconds(state.length);

        if (stingerObj.activeSelf) stingerObj.SetActive(false);
    }

    public override void StopRange()
    {
        // Deactivates the stinger and clears its punchable and attacking state, so an interrupted
        // attack leaves nothing out.
        base.StopRange();

        if (stingerObj.activeSelf) stingerObj.SetActive(false);
        if (stinger.enabled) stinger.enabled = false;
        if (stinger.Attacking) stinger.Attacking = false;
    }

    protected override IEnumerator Die()
    {
        SoundManager.PlayVA(SoundManager.LoadVA("Boredom King/mati"));
        // The death voice plays before the base death sequence, which is awaited.
        yield return StartCoroutine(base.Die());
    }
}

internal class BossCanyon2Damageable : BossIdleDamageable
{
    private AudioClip hitVA;

    protected override void Start()
    {
        base.Start();

        // The hit voice is loaded once so each DoHit only plays it.
        hitVA = SoundManager.LoadVA("Boredom King/kena pukul");
    }

    protected override void DoHit(GameEntity hitter)
    {
        SoundManager.PlayVA(hitVA);
        base.DoHit(hitter);
    }
}

internal class BossCanyon2Damager : EnemyDamager
{
    const int sureKillPow = 100000;

    protected override bool OnTriggerEnter(Collider other)
    {
        bool hit = false;

        if (entity != null)
        {
            GameObject otherObj = other.gameObject;
            bool attacking = entity.Attacking;

            if (attacking)
            {
                Damageable dmgable = otherObj.GetComponent<Damageable>();

                // Stinger parts are excluded so the sting never hits a StingerDamageable.
                if (dmgable != null && !(dmgable is StingerDamageable))
                {
                    Combo c = entity.CurrentCombo;
                    int hitResult = c.ApplyTo(entity, dmgable);

                    // A non-negative ApplyTo result counts as a hit and triggers the effect below.
                    if (hitResult >= 0) hit = true;

                    // On any non-player hit the collider is disabled, which RangeAttack reads as
                    // blocked. An enemy hit also costs this entity a tenth of that enemy's maxHP
                    // (integer division: 450 gives 45) and deals sureKillPow to the enemy.
                    if (!other.CompareTag("Player"))
                    {
                        if (other.CompareTag("Enemy"))
                        {
                            Damageable dmg = entity.GetComponent<Damageable>();
                            dmg.ApplyDamage(entity, otherObj.GetComponent<GameEntity>().Stat.maxHP / 10, AttackType.Normal);
    
                            dmgable.ApplyDamage(entity, sureKillPow, AttackType.Normal);
                        }
    
                        this.collider.enabled = false;
                    }
                }
            }
        }

        if (hit)
        {
            SoundManager.PlaySFX("EComboHit");
            Vector3 pos = other.transform.position;
            pos.y += 2;
            // Effect placed 2 up and 1.5 toward -z from the hit object.
            pos.z -= 1.5f;
            Singleton<ParticleManager>.Instance.PlayFX(ParticleManager.FXType.BoredomHitFX, pos);
        }

        return hit;
    }
}
