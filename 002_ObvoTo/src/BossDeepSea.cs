/*
 * A melee boss with four chained combos and a ranged vacuum attack. During the vacuum it is
 * invincible and, for five seconds, pulls the player's ranger and the active bot toward where the
 * pull began. It then fires a one-second knockback bomb. Turbinos speed follows each phase, and
 * the next range cooldown is drawn at random.
 */
using UnityEngine;
using System.Collections;

public class BossDeepSea : EnemyBoss
{
    private const float RANGE_DISTANCE = 2500;
    private const float RANGE_COOLDOWN_MIN = 10;

    private const float RANGE_COOLDOWN_MAX = 20;

    private const float VACUUM_SPEED = 12;
    private const float VACUUM_DURATION = 5;

    private const int EXP = 500;

    private const float HP_MOD = 20;
    private const float ATK_MOD = 2;
    private const float DEF_MOD = 7;
    private const float SPD_MOD = 1.25f;

    private Combo[] chainCombos;
    private Combo specialCombo;
    private Combo vacuumBombCombo;

    private ParticleEmitter waterVacuumFX;

    private GameObject vacuumBomb;
    private ParticleSystem vacuumBlastFX;
    private ParticleSystem vacuumDomeFX;

    protected override void Awake()
    {
        status = Enemy.GetStatus(HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD);

        Experience = EXP;
        name = "Propelloop";
        Type = EnemyType.BossDeepSea;

        sqSightRadius = 4000f;
        meleeSqDistance = 16f;
        attackDelay = 1.6f;
        rangeSqDistance = RANGE_DISTANCE;
        rangeDelay = 0.5f;
        rangeCooldown = RANGE_COOLDOWN_MIN;

        base.Awake();

        // Each Find follows a fixed bone path; a renamed bone makes the chain throw a null
        // reference.
        Transform hips = entityTransform.Find("BosLaut").Find("Base").Find("Body0").Find("Body1");

        Collider weaponR = hips.Find("SholdR").Find("ArmR").Find("HandR1").Find("HandR2").Find("HandR3").Find("HandR4").Find("HandR5")
            .Find("WeaponR").Find("WeaponR1").GetChild(0).collider;
        Collider weaponL = hips.Find("SholdL").Find("ArmL").Find("HandL1").Find("HandL2").Find("HandL3").Find("HandL4").Find("HandL5")
            .Find("WeaponL").Find("EAttackTrigger").collider;

        // Combo2 strikes with both weapons; Combo3 deals 1.5 times attack, truncated; Special
        // deals double with knockback.
        chainCombos = new Combo[] {
            new Combo("Combo1", status.attack, AttackType.Normal, weaponL, 0.5f, 0.7f, string.Empty),
            new Combo("Combo2", status.attack, AttackType.Normal, new Collider[]{weaponL, weaponR}, 0.25f, 0.7f, string.Empty),
            new Combo("Combo3", (int)(status.attack*1.5f), AttackType.Normal, weaponL, 0.54f, 0.71f, string.Empty),
            new Combo("Special", status.attack*2, AttackType.Knockback, weaponL, 1.12f, 1.3f, string.Empty)};

        //vfx
        waterVacuumFX = entityTransform.Find("WaterVacuumFX").GetComponent<ParticleEmitter>();
        waterVacuumFX.emit = false;

        Transform vacuumBombTransform = entityTransform.Find("VacuumBomb");
        vacuumBomb = vacuumBombTransform.gameObject;
        vacuumBlastFX = vacuumBombTransform.Find("blast").particleSystem;
        vacuumDomeFX = vacuumBombTransform.Find("dome").particleSystem;
        vacuumBomb.SetActive(false);

        vacuumBombCombo = new Combo("Push", status.attack * 5, AttackType.Knockback, (Collider)null, 0, 100, string.Empty);
    }

    internal override Combo[] GetCombos()
    {
        return chainCombos;
    }

    protected override IEnumerator RangeAttack()
    {
        Invincible = true;

        Turbinos.Speed = 2f;
        AnimationState pushAnim = enemyAnimation["Push"];
        enemyAnimation.Play("Push");

        while (enemyAnimation.IsPlaying("Push") && pushAnim.time < pushAnim.length) yield return null;

        Turbinos.Speed = 4f;
        enemyAnimation.Play("HoldPush");
        waterVacuumFX.emit = true;
        // The pull is awaited, so water emission covers exactly the pull.
        yield return StartCoroutine(StartPull());
        waterVacuumFX.emit = false;

        enemyAnimation.Play(vacuumBombCombo.name);
        // Attacking and CurrentCombo stay set only while the bomb is active for one second.
        Attacking = true;
        CurrentCombo = vacuumBombCombo;
        vacuumBomb.SetActive(true);

        ParticleManager.PlayFX(vacuumBlastFX);
        ParticleManager.PlayFX(vacuumDomeFX);

        yield return new WaitForSeconds(1);

        vacuumDomeFX.Stop();
        vacuumBlastFX.Stop();
        vacuumBomb.SetActive(false);
        
        Attacking = false;
        CurrentCombo = Combo.None;

        Turbinos.Speed = 1f;

        Invincible = false;
        // Both bounds are floats, so the float overload gives any cooldown from 10 to 21 seconds.
        rangeCooldown = Random.Range(RANGE_COOLDOWN_MIN, RANGE_COOLDOWN_MAX + 1);
    }

    private IEnumerator StartPull()
    {
        // The pull point is fixed where the pull began.
        Vector3 bossPos = Position;
        float dur = 5;

        while (dur > 0)
        {
            yield return null;

            float dt = Time.deltaTime;
            dur -= dt;

            float dist = VACUUM_SPEED * dt;
            OwnRanger r = gameManager.Character;

            // Skipped while the ranger is starting ranger mode or dead. The ranger moves through
            // its CharacterController, the bot through its Rigidbody, both at 12 units per second.
            if (!r.IsStartingRangerMode && r.Health > 0)
            {
                Vector3 rpos = r.Position;
                Vector3 dir = bossPos - rpos;
                dir.y = 0;
                // At the exact same spot the vector normalizes to zero and nothing moves.
                dir.Normalize();
                r.CharController.Move(dir * dist);
            }

            RangerBot b = gameManager.ActiveBot;
            if (b != null && b.enabled && b.Health > 0)
            {
                Vector3 botPos = b.Position;
                Vector3 dir = bossPos - botPos;
                dir.y = 0;
                dir.Normalize();
                botPos += dir * dist;
                b.Rigid.MovePosition(botPos);
            }
        }
    }

    protected override IEnumerator Die()
    {
        Vector3 pos = Position;
        Turbinos.Speed = 0.5f;

        float len = enemyAnimation["Die"].length;

        enemyAnimation.Play("Die");
        yield return new WaitForSeconds(len);

        Turbinos.Speed = 0f;
        // The dead effect appears where the boss stood when Die began.
        Singleton<ParticleManager>.Instance.PlayFX(ParticleManager.FXType.BoredomDeadFX, pos);
    }
}
