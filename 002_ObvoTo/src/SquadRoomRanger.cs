/*
 * Drives one ranger character in the squad room: it looks up its child objects and effects, swaps
 * face textures for expressions, and plays the henshin sequence that turns the Normal model into
 * the Super model. Awake must run first, since the other methods use the transforms, materials and
 * face textures it looks up. TryHenshin is the entry point: it starts StartRangerMode, which sets
 * Busy, changes Time.timeScale and moves the character, while ChangeRanger flips the shared state
 * (visible model, face material, current Animation, rangerMode) in either direction. OnEnable and
 * OnDisable reset that state each time the object is toggled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

internal class SquadRoomRanger : MonoBehaviour, ISpeaker
{
    [SerializeField]
    private RangerType type;
    public RangerType Type { get { return type; } }

    public Sprite NameSprite { get; private set; }

   
    /// <summary>
    /// Values must keep the default 0, 1, 2… numbering. ChangeExpression uses (int)e as an index
    /// into faceTextures, which LoadExpression fills in Enum.GetNames order with one texture per
    /// name.
    /// </summary>
    public enum Expression
    {
        Normal,
        Happy,
        Dying,
        Dead,

        Hit,
        Hit2,

        Bling,
        Aim,

        Attack,
        Attack2,

        Own,
        Smile,
        Shock
    }

    /// <summary>
    /// True while the Super model is shown; only ChangeRanger sets it.
    /// </summary>
    private bool rangerMode;
    public bool RangerMode { get { return rangerMode; } }

    private GameObject entityObject;
    private Transform entityTransform;

    // Character Object
    private GameObject normalObj;
    private GameObject superObj;

    // Character's animation
    private Animation normalAnimation;
    private Animation superAnimation;
    /// <summary>
    /// Used instead of normalAnimation for the Idle and Henshin clips that play while time is
    /// slowed at the start of the henshin.
    /// </summary>
    private UnscaledAnimation unscaledNormalAnimation;


    private Material normalFaceMat;
    private Material superFaceMat;

    /// <summary>
    /// Points at the Animation of the visible model, normalAnimation after Awake, and is swapped by
    /// ChangeRanger. This way PlayIdle and the other Play methods always animate the model on
    /// screen.
    /// </summary>
    private Animation rangerAnimation;
    public Animation RangerAnimation { get { return rangerAnimation; } }

    /// <summary>
    /// Set for the whole of StartRangerMode; TryHenshin ignores calls while it is true.
    /// </summary>
    private bool busy;
    public bool Busy { get { return busy; } private set { busy = value; } }

    private GameObject shadowObject;
    private Transform shadowTransform;

    private GameObject rangerFXObject;
    private Transform rangerFXTransform;

    private Transform rHandTransform;

    /// <summary>
    /// Position captured in Awake. OnEnable snaps the ranger back to it, which also undoes a
    /// henshin that was cut off mid-rise.
    /// </summary>
    private Vector3 initPos;
    private Vector3 Position
    {
        get { return entityTransform.position; }
        set { entityTransform.position = value; }
    }

    #region PARTICLE FX
    ParticleSystem chargeFX;
    ParticleSystem magicCircleFX;
    Transform magicCircleTransform;
    ParticleSystem magicCircleSubFX;
    Transform magicCircleSubTransform;
    UnscaledParticleEmitter gatherEnergyFX;

    ParticleSystem shellFX;
    ParticleSystem henshinFX;
    #endregion

    private void Awake()
    {
        entityObject = gameObject;
        entityTransform = GetComponent<Transform>();

        entityObject = gameObject;
        entityTransform = GetComponent<Transform>();

        initPos = entityTransform.position;

        shadowTransform = entityTransform.Find("Shadow");
        shadowObject = shadowTransform.gameObject;

        rangerFXTransform = entityTransform.Find("RangerFX");
        rangerFXObject = rangerFXTransform.gameObject;


        Transform normalTransform = entityTransform.Find("Normal");
        normalObj = normalTransform.gameObject;
        normalAnimation = normalObj.GetComponent<Animation>();
        rangerAnimation = normalAnimation;

        Transform superTransform = entityTransform.Find("Super");
        superObj = superTransform.gameObject;
        superObj.SetActive(false);
        superAnimation = superObj.GetComponent<Animation>();
        unscaledNormalAnimation = normalObj.GetComponent<UnscaledAnimation>();

        // Both models' faces end up using one material instance. normalFaceMat comes from
        // .material, a per-renderer copy, and is assigned as the Super face's sharedMaterial, so
        // setting faceMat.mainTexture changes whichever face is visible.
        string faceName = "Face" + Type;
        normalFaceMat = normalTransform.Find(faceName).renderer.material;
        superFaceMat = normalFaceMat;
        superTransform.Find(faceName).renderer.sharedMaterial = superFaceMat;

        LoadExpression();
        // faceMat must be set before ChangeExpression, because SetFace writes through it.
        faceMat = normalFaceMat;
        ChangeExpression(Expression.Normal, true);
  
        InitParticleFX();
    }

    #region EXPRESSION
    Expression baseExpression;
    bool tempExpression;
    Texture baseFaceTex;
    Material faceMat;

    Texture[] faceTextures;

    private void LoadExpression()
    {
        string[] names = System.Enum.GetNames(typeof(Expression));
        string heroName = Type.ToString();

        // Textures are loaded from paths of the form Character/<Type>/<Type>Face<ExpressionName>,
        // one for each enum name.
        string faceDir = "Character/" + heroName + "/" + heroName + "Face";
        faceTextures = new Texture[names.Length];
        for (int i = 0; i < faceTextures.Length; i++)
        {
            faceTextures[i] = GameUtil.LoadTexture(faceDir + names[i]);
        }
    }
    #endregion

    #region ParticleFX
    private void InitParticleFX()
    {
        chargeFX = entityTransform.Find("ChargeFX").GetComponent<ParticleSystem>();

        // The magic circle effects are detached from this object so they stay where they are
        // placed while the ranger rises. Because disabling the ranger no longer affects them,
        // OnEnable and OnDisable toggle them directly.
        magicCircleTransform = entityTransform.Find("xMagicCircleFX");
        magicCircleTransform.parent = null;
        magicCircleFX = magicCircleTransform.GetComponent<ParticleSystem>();

        magicCircleSubTransform = entityTransform.Find("xMagicCircleSubFX");
        magicCircleSubTransform.parent = null;
        magicCircleSubFX = magicCircleSubTransform.GetComponent<ParticleSystem>();

        gatherEnergyFX = entityTransform.Find("xGatherEnergyFX").GetComponent<UnscaledParticleEmitter>();


        shellFX = entityTransform.Find("xShellFX").GetComponent<ParticleSystem>();
        henshinFX = entityTransform.Find("xHenshinFX").GetComponent<ParticleSystem>();
    }
    #endregion

    List<WeaponTrail> trails = new List<WeaponTrail>();


    private void Start()
    {
        // Sets the timing of every trail in the list once, after all Awake calls have run.
        foreach (var trail in trails)
        {
            trail.SetTime(0.5f, 0.5f, 1f);
        }
    }

    public void TryHenshin()
    {
        // Ignored while a henshin runs or while the component is disabled. Returning to normal
        // form is instant; entering ranger form runs the full StartRangerMode sequence.
        if (Busy || !enabled) return;
        if (rangerMode)
        {
            ChangeRanger(false);
            PlayIdle(true);
            Busy = false;
        }
        else
        {
            StartCoroutine(StartRangerMode());
        }
    }

    #region HENSHIN STUFF
    IEnumerator DoCharge()
    {
        // WaitForSeconds counts scaled time, so at timeScale 0.2 the 0.1 s wait lasts about 0.5
        // real seconds before normal speed is restored.
        Time.timeScale = 0.2f;
        chargeFX.Play();
        rangerAnimation.Play("ChargeSpecial");
        yield return new WaitForSeconds(0.1f);
        Time.timeScale = 1f;
    }

    public void PlayShellFX()
    {
        shellFX.Play();
    }
    #endregion

    public bool IsStartingRangerMode { get; private set; }
    IEnumerator StartRangerMode()
    {
        IsStartingRangerMode = true;
        shadowObject.SetActive(false);



        Busy = true;
        unscaledNormalAnimation.Play("Idle");

        // Charging
        Time.timeScale = 0.2f;
        chargeFX.Play();
        ChangeExpression(Expression.Attack2, true);
        rangerAnimation.Play("Charge");
        // The wait and the Charge clip both run in scaled time, so they end together, and each
        // takes five times longer in real seconds.
        yield return new WaitForSeconds(rangerAnimation["Charge"].length);
        rangerAnimation.Play("ChargeLoop");
        yield return new WaitForSeconds(0.1f);
        Vector3 startPos = Position;
        Vector3 endPos = startPos;
        // The target is one world unit above the start. The ranger rises to it during the Normal
        // model's Henshin clip and returns to the start during the Super model's clip.
        endPos.y++;
        SoundManager.PlaySFX("Henshin1");
        magicCircleTransform.position = Position;
        magicCircleFX.Play();
        magicCircleSubTransform.position = Position;
        magicCircleSubFX.Play();

        gatherEnergyFX.enabled = true;

        // Extend
        ChangeExpression(Expression.Attack, true);
        unscaledNormalAnimation.Play("Henshin");
        // This is the Normal model's clip length, because rangerAnimation still points at
        // normalAnimation here.
        float animTime = rangerAnimation["Henshin"].length;
        float mod = 1f / animTime;
        float elapsedTime = 0;
        while (elapsedTime < animTime)
        {
            yield return null;
            // Unscaled time keeps the rise at the clip's real length even though timeScale is 0.2.
            // Vector3.Lerp clamps t, so a last frame that overshoots animTime still lands exactly
            // on endPos. For example, with a 1 s clip, after 0.5 real seconds t is 0.5 and the
            // ranger is half a unit up.
            elapsedTime += Time.unscaledDeltaTime;
            float t = elapsedTime * mod;

            Position = Vector3.Lerp(startPos, endPos, t);
        }


        shellFX.Play();
        // WaitFor counts unscaled time, so the shell effect shows for 0.5 real seconds even though
        // time is still slowed.
        yield return StartCoroutine(WaitFor(0.5f));
        shellFX.Stop();
        gatherEnergyFX.enabled = false;
        magicCircleFX.Stop();

        // Change the suit
        SoundManager.PlaySFX("Henshin2");
        SoundManager.PlaySFX("Henshin3");
        ParticleManager.PlayFX(henshinFX);
        // From here on rangerAnimation belongs to the Super model, so the second Henshin clip and
        // its length come from that model.
        ChangeRanger(true);


        ChangeExpression(Expression.Normal, true);
        // Normal speed is restored, so the descent below uses Time.deltaTime.
        Time.timeScale = 1f;
        yield return new WaitForSeconds(0.5f);
        rangerFXObject.SetActive(true);
        rangerAnimation.Play("Henshin");

        animTime = rangerAnimation["Henshin"].length;
        mod = 1f / animTime;
        elapsedTime = 0;
        while (elapsedTime < animTime)
        {
            yield return null;
            elapsedTime += Time.deltaTime;
            float t = elapsedTime * mod;

            Position = Vector3.Lerp(endPos, startPos, t);
        }

        // Effect with the suit
        henshinFX.Stop();

        PlayIdle();
        Busy = false;

        IsStartingRangerMode = false;
    }

    /// <summary>
    /// Switching back to normal also plays the shell effect and shows the shadow again. Reapplying
    /// baseExpression and then reverting puts the base face on the newly chosen material and drops
    /// any temporary face shown at that moment.
    /// </summary>
    private void ChangeRanger(bool flag)
    {
        normalObj.SetActive(!flag);
        superObj.SetActive(flag);

        if (flag)
        {
            faceMat = superFaceMat;
            rangerAnimation = superAnimation;
            rangerFXObject.SetActive(true);
        }
        else
        {
            faceMat = normalFaceMat;
            rangerAnimation = normalAnimation;
            rangerFXObject.SetActive(false);

            PlayShellFX();
            shadowObject.SetActive(true);
        }
        rangerMode = flag;

        ChangeExpression(baseExpression, true);
        RevertExpression();
    }

    #region EXPRESSION
    /// <summary>
    /// With isBase, the expression and its texture become what RevertExpression restores. With
    /// false, the face changes but the stored base stays the same.
    /// </summary>
    public void ChangeExpression(Expression e, bool isBase = true)
    {
        int ui = (int)e;
        Texture newFaceMaterial = faceTextures[ui];

        if (isBase)
        {
            baseExpression = e;
            baseFaceTex = newFaceMaterial;
        }

        SetFace(newFaceMaterial);
    }

    /// <summary>
    /// The coroutine is started and stopped by method name, because StopCoroutine(string) only
    /// stops coroutines started with a string. A new call while one is still pending cancels it, so
    /// the new face gets a full 0.5 s before reverting.
    /// </summary>
    public void ChangeExpressionTemporary(Expression e)
    {
        if (tempExpression)
        {
            StopCoroutine("TemporaryExpression");
            tempExpression = false;
        }
        StartCoroutine("TemporaryExpression", e);
    }

    private void SetFace(Texture faceTex)
    {
        faceMat.mainTexture = faceTex;
    }

    public void RevertExpression()
    {
        SetFace(baseFaceTex);
    }

    private IEnumerator TemporaryExpression(Expression e)
    {
        tempExpression = true;
        ChangeExpression(e, false);
        // This wait is in scaled time, so at timeScale 0.2 the temporary face lasts 2.5 real
        // seconds.
        yield return new WaitForSeconds(0.5f);
        RevertExpression();
        tempExpression = false;
    }
    #endregion

    public void OnLevelUp()
    {
        SoundManager.PlaySFX("LevelUp");
        SoundManager.PlaySFX("LevelUp2");
        Singleton<ParticleManager>.Instance.PlayFX(ParticleManager.FXType.LevelUpFX, entityTransform, new Vector3(0f,4f,0f));
    }

    Transform chatTransform;
    public Transform ChatTransform
    {
        get
        {
            // Looked up on first use and cached. While the child is missing, the cache stays null
            // and Find runs again on every get.
            if (chatTransform == null)
                chatTransform = entityTransform.Find("ChatHUD");
            return chatTransform;
        }
    }

    // update the trails
    void LateUpdate()
    {
        // Trails only update in ranger form and while at least one has a positive time. Every
        // trail is iterated before any is updated, and all use the same time stamp.
        if (!rangerMode || !AnyTrail())
            return;

        float time = Time.time;
        float dtime = Time.deltaTime;

        for (int i = 0; i < trails.Count; ++i)
        {
            trails[i].Iterate(time);
        }
        foreach (var trail in trails)
        {
            trail.UpdateTrail(time, dtime);
        }
    }

    // check is any trails are active
    bool AnyTrail()
    {
        for (int i = 0; i < trails.Count; ++i)
        {
            if (trails[i].time > 0f)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Unlike WaitForSeconds, this counts Time.unscaledDeltaTime, so the wait in real seconds does
    /// not depend on Time.timeScale.
    /// </summary>
    private IEnumerator WaitFor(float second)
    {
        float t = 0f;
        while (t < second)
        {
            yield return null;
            t += Time.unscaledDeltaTime;
        }
    }

    #region PLAYING ANIMATION
    /// <summary>
    /// With fade, Idle cross-fades from the current clip; with false, it cuts straight to Idle, as
    /// OnEnable does when resetting.
    /// </summary>
    public void PlayIdle(bool fade = true)
    {
        if (fade)
        {
            rangerAnimation.CrossFade("Idle");
        }
        else
        {
            rangerAnimation.Play("Idle");
        }
    }

    public void PlayRun()
    {
        rangerAnimation.CrossFade("Run");
    }

    public void PlayDash()
    {
        rangerAnimation.CrossFade("Dash");
    }

    private void PlayJumpUp()
    {
        rangerAnimation.Play("JumpUp");
    }

    public void PlayJumpDown()
    {
        rangerAnimation.CrossFade("JumpDown");
    }

    public void PlayGrounded()
    {
        rangerAnimation.Play("Grounded");
    }

    public void PlayVictory()
    {
        rangerAnimation.Play("Victory");
    } 
    #endregion

    /// <summary>
    /// Unity runs Awake before the first OnEnable, so the fields used here are already set. Each
    /// enable restores normal form at initPos with the Normal face and Idle pose and clears Busy.
    /// The shell effect that ChangeRanger(false) starts is stopped because this is a reset, not a
    /// transformation.
    /// </summary>
    private void OnEnable()
    {
        magicCircleTransform.gameObject.SetActive(true);
        magicCircleSubTransform.gameObject.SetActive(true);
        shadowObject.SetActive(true);
        rangerFXObject.SetActive(false);
        if (rangerMode)
        {
            ChangeRanger(false);
            shellFX.Stop();
        }
        Position = initPos;
        ChangeExpression(Expression.Normal);
        PlayIdle(false);
        Busy = false;
    }

    private void OnDisable()
    {
        // Checked for null because these detached objects can be destroyed separately from this
        // one.
        if (magicCircleTransform != null)
            magicCircleTransform.gameObject.SetActive(false);
        if (magicCircleSubTransform != null)
            magicCircleSubTransform.gameObject.SetActive(false);

        // Restores normal speed in case the object is disabled while StartRangerMode or DoCharge
        // has time slowed.
        Time.timeScale = 1f;

        shadowObject.SetActive(false);
        rangerFXObject.SetActive(false);
    }

    public void SetActive(bool active)
    {
        entityObject.SetActive(active);
    }

    /// <summary>
    /// Reads activeSelf, so it reports this object's own flag even when a parent is inactive.
    /// </summary>
    public bool Active
    {
        get { return entityObject.activeSelf; }
    }
}
