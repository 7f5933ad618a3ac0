/*
 * Sets up the Tarra ranger, who fights at range. In normal form it throws pooled balls of three
 * kinds, and in ranger form it shoots pooled arrows. Its special sends a single arrow straight up,
 * then drops a meteor on every active enemy and, in versus mode, on the closest opponent. Each
 * projectile is taken from its ObjectPool or created from a Resources prefab when the pool is
 * empty. A coroutine then watches it until it stops being visible or falling and puts it back in
 * the pool. Targeting searches within a sight range that depends on the form and falls back to
 * props.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Ranger Tarra
/// </summary>
public class RangerTarra : OwnRanger {
    /// <summary>
    /// Arrow transforms
    /// </summary>
    private Transform[] pArrowTransforms;

    /// <summary>
    /// Model arrow
    /// </summary>
    private GameObject modelArrowObj;

    /// <summary>
    /// Bonus attack bonus.
    /// </summary>
    private readonly int[] bonusAttacks = new int[3] { 0, 5, 10 };

    /// <summary>
    /// Special attack damage
    /// </summary>
    private int specialPower;

    /// <summary>
    /// Balls in play
    /// </summary>
    private ObjectPool<RangerBall>[] ballPool;

    /// <summary>
    /// Arrow pool
    /// </summary>
    private ObjectPool<PinkArrow> arrowPool;

    /// <summary>
    /// Meteor pool
    /// </summary>
    private ObjectPool<RangerMeteor> meteorPool;

    /// <summary>
    /// Pink Arrow
    /// </summary>
    private PinkArrow pinkArrow;

    /// <summary>
    /// Arrow special fx
    /// </summary>
    private GameObject modelArrowFX;

    /// <summary>
    /// Ball Textures
    /// </summary>
    private Texture[][] ballTextures;

    internal override float MeleeSqDistance {
        // With a custom weapon the melee range is a fixed 14 squared units, about 3.7 units.
        get { return IsUsingCustomWeapon ? 14 : base.MeleeSqDistance; }
    }

    protected override float SqSightRange {
        // Sight range reuses the melee squared distances set in Awake: 100 (10 units) in normal
        // form and 225 (15 units) in ranger mode.
        get { return rangerMode ? rangerMeleeSqDistance : meleeSqDistance; }
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake() {
        Type = RangerType.Tarra;
        Bot = BotType.Bird;

        base.Awake();

        // These are set after base.Awake, so they replace any values assigned there.
        meleeSqDistance = 100f;
        rangerMeleeSqDistance = 225f;
        startWeaponDamage = 0.3f;
        endWeaponDamage = 0.4f;

        // normal bonus ball
        normalCombos = new Combo[] { new Combo("Throw", normalStatus.attack, AttackType.None, (Collider)null, 0f, 100f, "combo sound1") };
        // One pool per ball type, indexed by the same ballId that CThrowBall picks and GetBall
        // uses.
        ballPool = new ObjectPool<RangerBall>[] { new ObjectPool<RangerBall>(), new ObjectPool<RangerBall>(), new ObjectPool<RangerBall>() };
        string ballBName = "Bola";
        string ballCName = "BolaStar";
        string ballDName = "BolaStrip";
        string prefix = "Character/Tarra/";
        string[] ballNames = new string[] { ballBName, ballCName, ballDName };
        ballTextures = new Texture[3][];
        // Loads three textures for each ball type under the prefix, for example
        // "Character/Tarra/BolaStar2".
        for (int i = 0; i < 3; i++) {
            string ballName = ballNames[i];

            Texture[] tmp = new Texture[3];
            for (int j = 0; j < 3; j++) {
                tmp[j] = GameUtil.LoadTexture(prefix + ballName + (j + 1));
            }

            ballTextures[i] = tmp;
        }

        // super combo
        superCombos = new Combo[] { new Combo("Shoot", rangerStatus.attack, AttackType.Normal, (Collider)null, 0f, 100f, "combo sound2") };
        // Meteor damage is five times the ranger attack and is given to each meteor when it is
        // created.
        specialPower = rangerStatus.attack * 5;

        Transform supr = superObj.transform;
        Transform armaPink = supr.Find("ArmaOwnPink/Base/Body3/Body2/Body1");
        modelArrowObj = armaPink.Find("SholdR/ArmR/HandR/WeaponR/PinkArrow").gameObject;
        // The held arrow and its effect stay hidden until the special or an arrow shot shows them.
        modelArrowObj.SetActive(false);

        modelArrowFX = modelArrowObj.transform.Find("SpecialFX").gameObject;
        modelArrowFX.SetActive(false);

        // This arrow is kept outside the pool and is used only for the upward shot in the special.
        pinkArrow = supr.Find("PinkArrow").GetComponent<PinkArrow>();
        pinkArrow.Visible = false;
        pinkArrow.Owner = this;

        // arrow pool
        arrowPool = new ObjectPool<PinkArrow>();

        // meteor pool
        meteorPool = new ObjectPool<RangerMeteor>();

        // trails
        Transform pink = armaPink.Find("SholdL/ArmL/HandL/WeaponL/WeaponPink");
        trails.Add(pink.Find("Trail1").GetComponent<WeaponTrail>());
        trails.Add(pink.Find("Trail2").GetComponent<WeaponTrail>());
    }

    /// <summary>
    /// Update target
    /// </summary>
    internal override void UpdateTarget() {
        if (!UsingGun) {
            float sqMeleeDist = SqSightRange;
            // Finds the closest enemy within the sight range of the current form.
            Target = gameManager.GetClosestEnemy(this, sqMeleeDist);

            if (Target.entity == null) {
                TargetInfo propTarget = gameManager.GetClosestProp(entityTransform.position, sqMeleeDist);

                if (propTarget.entity != null) {
                    float diffDist = Target.sqDistance - propTarget.sqDistance;

                    // The prop replaces the empty enemy result only when that result's sqDistance
                    // exceeds the prop's by more than 3.
                    if (diffDist > 3f) Target = propTarget;
                }
            }
        }
        else {
            base.UpdateTarget();
        }
    }

    protected override IEnumerator DoSpecial() {
        string specialName = "SpecialStart";
        rangerAnimation.Play(specialName);
        SoundManager.PlayVA("chargeSpecial");

        modelArrowObj.SetActive(true);
        modelArrowFX.SetActive(true);

        // The held arrow and effect stay visible for the start animation plus half a second before
        // the upward shot.
        yield return new WaitForSeconds(rangerAnimation[specialName].length + 0.5f);

        modelArrowObj.SetActive(false);
        modelArrowFX.SetActive(false);

        pinkArrow.Forward = Vector3.up;
        pinkArrow.Position = Position;
        pinkArrow.Shoot();

        yield return new WaitForSeconds(0.5f);

        SoundManager.PlayVA("specialmove");

        specialName = "SpecialEnd";
        rangerAnimation.Play(specialName);

        // Meteors drop half a second after the upward shot, as the end animation starts.
        DropMeteor();

        yield return new WaitForSeconds(rangerAnimation[specialName].length);

        // The state machine returns to idle once the end animation finishes; the last 2 second
        // wait only delays the end of the coroutine.
        stateMachine.ChangeState(IdleState);

        yield return new WaitForSeconds(2f);
    }

    /// <summary>
    /// Performs combo
    /// </summary>
    protected override void OnCombo(Combo c) {
        if (rangerMode) { 
            // StartCombo is started by method name, which Unity lets StopCoroutine end by that
            // same name.
            StartCoroutine("StartCombo", c);

            // shoot arrow
            StartCoroutine(CStartShootArrow());
        }
        else if(IsUsingCustomWeapon){
            // With a custom weapon the base combo behaviour runs, with no projectile.
            base.OnCombo(c);
        }
        else {
            StartCoroutine("StartCombo", c);
            StartCoroutine(CThrowBall());
        }
    }

    /// <summary>
    /// Start shooting arrow.
    /// </summary>
    private IEnumerator CStartShootArrow() {
        string name = superCombos[0].name;

        modelArrowObj.SetActive(true);
        // The held arrow shows for 0.13 seconds; the shot fires only if the Shoot animation is
        // still playing, so an interrupted combo shoots nothing.
        yield return new WaitForSeconds(0.13f);
        modelArrowObj.SetActive(false);

        if (superAnimation.IsPlaying(name)) {
            ShootArrow();
        }
    }

    /// <summary>
    /// Throw ball
    /// </summary>
    private IEnumerator CThrowBall() {
        // r runs from 0 to 99: below 70 gives a plain ball (70%), 70 to 89 a star ball (20%), and
        // 90 to 99 a strip ball (10%). For example, r = 85 gives ballId 1.
        int r = Random.Range(0, 100);
        int ballId;    

        if (r < 70) {
            ballId = 0;
        }
        else if (r < 90) {
            ballId = 1;
        }
        else {
            ballId = 2;
        }

        RangerBall ball = GetBall(ballId);
        ball.Forward = Forward;
        Vector3 pos = Position;
        // Projectiles spawn one unit above the ranger's position.
        pos.y++;
        ball.Position = pos;
        ball.Throw();

        // Waits each frame until the ball hides itself, then returns it to the pool for its type.
        while (ball.Visible) {
            yield return null;
        }

        ballPool[ballId].Add(ball);
    }

    /// <summary>
    /// Shoot arrow
    /// </summary>
    private IEnumerator CShootArrow() {
        PinkArrow arrow = GetArrow();

        arrow.Forward = Forward;
        Vector3 pos = Position;
        pos.y++;
        arrow.Position = pos;
        // Power is static, so this one value, taken from the current combo, applies to every
        // PinkArrow.
        PinkArrow.Power = CurrentCombo.power;
        arrow.Shoot();

        while (arrow.Visible) {
            yield return null;
        }

        arrowPool.Add(arrow);
    }

    private IEnumerator CDropMeteor(GameEntity e) {
        RangerMeteor meteor = GetMeteor();

        meteor.FallTo(e);

        while (meteor.IsFalling) {
            yield return null;
        }

        // A meteor stays visible for one second after landing before it is hidden and pooled.
        yield return new WaitForSeconds(1f);

        meteor.Visible = false;
        meteorPool.Add(meteor);
    }

    private void ThrowBall() {
        gameManager.StartGameCoroutine(CThrowBall());
    }

    private void ShootArrow() {
        gameManager.StartGameCoroutine(CShootArrow());
    }

    private void DropMeteor() {
        Enemy[] enemies = gameManager.GetActiveEnemies();

        // One meteor and coroutine per active enemy; with no enemies, none fall.
        foreach (Enemy e in enemies) {
            StartCoroutine(CDropMeteor(e));
        }

        // In versus mode the closest opponent player also gets a meteor, if one exists.
        if (GameManager.Versus) {
            OwnRanger ranger = gameManager.GetClosestOpponentPlayer(this, Position);

            if (ranger != null) {
                StartCoroutine(CDropMeteor(ranger));
            }
        }
    }

    /// <summary>
    /// Get ball
    /// </summary>
    /// <returns>The ball.</returns>
    private RangerBall GetBall(int ballId) {
        RangerBall b = ballPool[ballId].Get();

        if (b == null) {
            GameObject obj = Instantiate(Resources.Load("Prefabs/TarraAttack/RangerBall" + ballId)) as GameObject;
            b = obj.GetComponent<RangerBall>();
            // A new ball gets the normal attack plus its type's bonus of 0, 5 or 10. Only reused
            // balls get a random texture of their type; a new one keeps its prefab's texture.
            b.Init(this, normalStatus.attack, bonusAttacks[ballId]);
            obj.SetActive(false);
        }
        else {
            Texture[] tex = ballTextures[ballId];
            b.BallTexture = tex[Random.Range(0, tex.Length)];
        }

        return b;
    }

    /// <summary>
    /// Get arow
    /// </summary>
    /// <returns>The arow.</returns>
    private PinkArrow GetArrow() {
        PinkArrow p = arrowPool.Get();

        if (p == null) {
            GameObject obj = Instantiate(Resources.Load("Prefabs/TarraAttack/PinkArrow")) as GameObject;
            p = obj.GetComponent<PinkArrow>();
            obj.SetActive(false);
            // The owner is set only on creation; a reused arrow keeps the owner it was given then.
            p.Owner = this;
        }

        return p;
    }

    /// <summary>
    /// Get meteor
    /// </summary>
    /// <returns>The meteor.</returns>
    private RangerMeteor GetMeteor() {
        RangerMeteor meteor = meteorPool.Get();

        if (meteor == null) {
            GameObject obj = Instantiate(Resources.Load("Prefabs/TarraAttack/RangerMeteor")) as GameObject;
            meteor = obj.GetComponent<RangerMeteor>();
            // specialPower is given only when the meteor is created; a reused meteor keeps that
            // value.
            meteor.Init(this, specialPower);
            obj.SetActive(false);
        }

        return meteor;
    }
}
