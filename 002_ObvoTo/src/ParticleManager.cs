/*
 * Singleton that pools particle effects per FXType. GetParticle reuses a pooled instance or
 * instantiates the prefab named after the enum value, parented under the manager. The PlayFX
 * overloads position the instance and start a coroutine that waits until it stops playing, then
 * returns it to its type's pool. Item effects follow a target by copying its position each frame
 * instead of being parented. One dash effect is created once and replayed directly. Victory and
 * firework effects are instantiated without pooling.
 */
using UnityEngine;
using System.Collections;

class ParticleManager : Singleton<ParticleManager>
{
    #region Inner Classes
    /// <summary>
    /// Each value's ordinal indexes particlePools and its name is the prefab name, so order
    /// matters: PlayFX compares ordinals against StrawberryFX (16).
    /// </summary>
    public enum FXType
    {
        RangerHitFX,
        SuperRangerHitFX,
        BoredomHitFX,
        BoredomDeadFX,
        StunFX,
        BoxDestroyedFX,
        VortexHorizontal,
        VortexVertical,
        BorderHitFX,
        SwitchLandingFX,
        HealFX,

        CollectAmmoFX,
        CollectCrystalFX,
        CollectCoinFX,
        CollectChipFX,
        LevelUpFX,
        StrawberryFX,
        CarrotFX,
        BananaFX,
        MelonFX,
        PeachFX,
        CandyFX,
        IceCreamFX,
        LollipopFX,
    }

    class ParticleFX
    {
        public GameObject obj;
        public Transform transform;
        public ParticleSystem particle;

        public ParticleFX(GameObject o)
        {
            obj = o;
            transform = obj.GetComponent<Transform>();
            particle = obj.GetComponent<ParticleSystem>();
        }
    }
    #endregion

    Transform managerTransform;
    ObjectPool<ParticleFX>[] particlePools;
    ParticleFX dashFX;

    void Awake()
    {
        instance = this;
        name = "Particle Manager";
        managerTransform = GetComponent<Transform>();

        // One pool per enum member, 24 here, indexed by ordinal.
        int nTypes = System.Enum.GetNames(typeof(FXType)).Length;
        particlePools = new ObjectPool<ParticleFX>[nTypes];

        for (int i = 0; i < nTypes; i++)
        {
            particlePools[i] = new ObjectPool<ParticleFX>();
        }

        // Created once and never pooled; SetDashFXTransform and PlayDashFX reuse it.
        dashFX = new ParticleFX(CreateParticle("DashFX"));
    }

    IEnumerator PlayFX(FXType type, ParticleFX fx)
    {
        int id = (int)type;
        ParticleSystem particle = fx.particle;

        PlayFX(particle);
        while (particle.isPlaying)
            yield return null;
        particle.Stop();

        // Overloads that parent the effect to a target are undone here, so a pooled effect no
        // longer moves with, or is destroyed along with, that target.
        if (fx.transform.parent != managerTransform)
            fx.transform.parent = managerTransform;
        particlePools[id].Add(fx);
    }

    IEnumerator PlayItemFX(FXType type, ParticleFX fx, Transform parent, Vector3 offset)
    {
        int id = (int)type;
        ParticleSystem particle = fx.particle;
        var t = fx.transform;

        PlayFX(particle);
        // Do-while positions the effect before its first frame and keeps following the target
        // until playback ends.
        do
        {
            t.position = parent.position + offset;
            yield return null;
        } while (particle.isPlaying);
        particle.Stop();

        // Never reparented, so it goes straight back to the pool.
        particlePools[id].Add(fx);
    }

    public void PlayFX(FXType type, Vector3 pos)
    {
        ParticleFX fx = GetParticle(type);
        fx.transform.position = pos;
        StartCoroutine(PlayFX(type, fx));
    }

    public void PlayFX(FXType type, Transform parent, Vector3 offset)
    {
        ParticleFX fx = GetParticle(type);
        // Strawberry through Lollipop (16–23) copy the target's position each frame. For example,
        // CandyFX (21) follows, while LevelUpFX (15) is parented with a local offset.
        if ((int)type >= (int)FXType.StrawberryFX)
            StartCoroutine(PlayItemFX(type, fx, parent, offset));
        else
        {
            fx.transform.parent = parent;
            fx.transform.localPosition = offset;
            StartCoroutine(PlayFX(type, fx));
        }
    }

    public void PlayFX(FXType type, Transform parent, Vector3 offset, int maxParticles)
    {
        ParticleFX fx = GetParticle(type);
        fx.transform.parent = parent;
        fx.transform.localPosition = offset;
        // The cap stays on the instance after it returns to the pool and carries over to later
        // uses.
        fx.particle.maxParticles = maxParticles;
        StartCoroutine(PlayFX(type, fx));
    }

    public void PlayFX(FXType type, Vector3 pos, int maxParticles)
    {
        ParticleFX fx = GetParticle(type);
        fx.transform.position = pos;
        fx.particle.maxParticles = maxParticles;
        StartCoroutine(PlayFX(type, fx));
    }

    /// <summary>
    /// Here offset is applied as a world position, not relative to anything.
    /// </summary>
    public void PlayFX(FXType type, Vector3 offset, Vector3 eulerAngles)
    {
        ParticleFX fx = GetParticle(type);
        fx.transform.position = offset;
        fx.transform.eulerAngles = eulerAngles;
        StartCoroutine(PlayFX(type, fx));
    }

    /// <summary>
    /// Runs the same return-to-pool coroutine, so the returned system goes back to the pool once it
    /// stops playing.
    /// </summary>
    public ParticleSystem PlayLoopFX(FXType type, Vector3 pos)
    {
        ParticleFX fx = GetParticle(type);
        fx.transform.position = pos;
        StartCoroutine(PlayFX(type, fx));
        return fx.particle;
    }

    public void PlaySuperRangerHitFX(RangerType ranger, Vector3 pos)
    {
        FXType type = FXType.SuperRangerHitFX;
        int id = (int)type;
        ParticleFX fx = particlePools[id].Get();
        if (fx == null)
        {
            // New instances load "RangerHitFX" plus the ranger's name but are pooled under
            // SuperRangerHitFX.
            fx = new ParticleFX(CreateParticle("RangerHitFX" + ranger));
            fx.transform.parent = managerTransform;
        }
        fx.transform.position = pos;
        StartCoroutine(PlayFX(type, fx));
    }

    ParticleFX GetParticle(FXType type)
    {
        int id = (int)type;
        // A null result means the pool is empty, and a fresh instance is created.
        ParticleFX fx = particlePools[id].Get();
        if (fx == null)
        {
            fx = new ParticleFX(CreateParticle(type.ToString()));
            fx.transform.parent = managerTransform;
        }
        return fx;
    }

    public void PlayVictoryFX(Vector3 pos)
    {
        var particle = CreateParticle("VictoryFX");
        particle.transform.position = pos;
    }

    public GameObject PlayFireworkFX(Vector3 pos)
    {
        var fx = CreateParticle("FireworkFX");
        fx.transform.position = pos;
        return fx;
    }

    /// <summary>
    /// Static so callers can replay a system they hold, such as BossPark2Box's cached effect.
    /// </summary>
    public static void PlayFX(ParticleSystem fx)
    {
        fx.Simulate(0.0001f);
        fx.Play();
    }

    public void SetDashFXTransform(Transform parent, Vector3 localPos)
    {
        dashFX.transform.parent = parent;
        dashFX.transform.localPosition = localPos;
    }

    public void PlayDashFX(Vector3 dir)
    {
        dashFX.transform.forward = dir;
        PlayFX(dashFX.particle);
    }

    public static GameObject CreateParticle(string prefabName)
    {
        // Loads from Resources/Prefabs/Particle. The as cast yields null if the asset is not a
        // GameObject.
        return Instantiate(Resources.Load("Prefabs/Particle/" + prefabName)) as GameObject;
    }
}
