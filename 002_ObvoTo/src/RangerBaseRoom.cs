/*
 * Runs the ranger selection sequence in the base room. StartWith launches two coroutines at once.
 * One opens the chosen ranger's hatch, makes the ranger jump toward the Beacon child, and closes
 * the hatch 0.3 s into the jump. The other clears Animating once the left mouse button is held, so
 * callers that poll Animating can skip ahead. On landing the face texture swaps from Normal to
 * Own, and OnDestroy restores it.
 */
using UnityEngine;
using System.Collections;

class RangerBaseRoom: MonoBehaviour
{
    const float jumpSpeed = 10.0f;
    const float gravity = -42.0f;

    Transform baseTransform;
    Animation roomAnimation;
    Transform rangerTransform;
    CharacterController rangerController;
    Vector3 beaconPos;
    Material faceMat;
    Texture faceNormalTex, faceOwnTex;
    public bool Animating { get; private set; }
    string rangerName;

    void Awake()
    {
        baseTransform = transform;
        Transform beacon = baseTransform.Find("Beacon");
        beaconPos = beacon.position;
    }

    public void StartWith(RangerType r)
    {
        StartCoroutine(CListenForSkip());
        StartCoroutine(CStartWith(r));
    }

    IEnumerator CStartWith(RangerType selectedRanger)
    {
        Animating = true;

        string rangerName = selectedRanger.ToString();
        this.rangerName = rangerName;

        // Reuses a ranger already in the scene named Room plus the ranger type; otherwise it
        // instantiates the matching prefab from Resources under the same name, so later lookups
        // find it.
        GameObject rangerObj = GameObject.Find("Room" + rangerName);
        if (rangerObj == null)
        {
            rangerObj = (GameObject)Instantiate(Resources.Load("Prefabs/Room" + rangerName));
            rangerObj.name = "Room" + rangerName;
        }
        rangerTransform = rangerObj.transform;
        rangerController = rangerTransform.GetComponent<CharacterController>();

        // sharedMaterial is edited, so the texture swap shows on every renderer that uses this
        // material.
        faceMat = rangerTransform.Find("Face" + rangerName).renderer.sharedMaterial;
        string path = "Textures/Character/" + rangerName + "/" + rangerName + "Face";

        faceNormalTex = Resources.Load<Texture>(path + "Normal");
        faceOwnTex = Resources.Load<Texture>(path + "Own");
        faceMat.mainTexture = faceNormalTex;

        roomAnimation = baseTransform.Find(rangerName + "Room/Hatch").animation;

        AnimationState openState = roomAnimation["Open"];
        openState.speed = 1;
        openState.time = 0;
        roomAnimation.Play("Open");

        yield return new WaitForSeconds(openState.length);

        StartCoroutine(CSelectRanger());

        yield return new WaitForSeconds(0.3f);

        // Time is clamped to the clip length before reversing, so playback at speed -1 starts from
        // the fully open pose and closes the hatch.
        if (openState.time > openState.length)
        {
            openState.time = openState.length;
        }
        openState.speed = -1;
        roomAnimation.Play("Open");
    }

    IEnumerator CSelectRanger()
    {
        Animation anim = rangerTransform.animation;
        anim.Play("JumpUp");
        // Tarra plays the character select line at take-off and nothing on landing; other rangers
        // play jump at take-off and character select on landing.
        if (rangerName.CompareTo("Tarra") == 0)
        {
            SoundManager.PlayVA(SoundManager.LoadVA(rangerName + "/character select"));
        }
        else
        {
            SoundManager.PlayVA(SoundManager.LoadVA(rangerName + "/jump"));
        }
        
        Vector3 startPos = rangerTransform.position;
        Vector3 targetDir = beaconPos - startPos;
        targetDir.y = 0;
        float d = targetDir.magnitude;
        targetDir.x /= d;
        targetDir.z /= d;
        Quaternion targetRot = Quaternion.LookRotation(targetDir);

        // The 0.5 s jump covers d - 0.25 horizontally: d = 3 gives speed 5.5 and 2.75 units.
        float forwardSpeed = d * 2.0f - 0.5f;
        float vy = jumpSpeed;

        float dur = 0.5f, mod = 1.0f / dur;
        float t = 0;
        while (t < dur)
        {
            yield return null;

            float dt = Time.deltaTime;
            t += dt;
            float r = t * mod;

            rangerTransform.rotation = Quaternion.Lerp(rangerTransform.rotation, targetRot, r);

            Vector3 movement = targetDir * forwardSpeed;
            movement.y = vy;
            movement *= dt;

            rangerController.Move(movement);

            // Starting at 10 and gaining -42 per second, the height change after 0.5 s is about 10
            // * 0.5 - 21 * 0.25 = -0.25, so the ranger ends near take-off height.
            vy += gravity * dt;
        }

        rangerTransform.forward = Vector3.back;
        faceMat.mainTexture = faceOwnTex;
        anim.CrossFade("Victory");

        if (rangerName.CompareTo("Tarra") != 0)
        {
            SoundManager.PlayVA(SoundManager.LoadVA(rangerName + "/character select"));
        }

        yield return new WaitForSeconds(anim["Victory"].length);
        Animating = false;
    }

    void OnDestroy()
    {
        if (faceMat != null)
        {
            faceMat.mainTexture = faceNormalTex;
        }
    }

    IEnumerator CListenForSkip()
    {
        yield return null;

        while (!Input.GetMouseButton(0))
        {
            yield return null;
        }
        Animating = false;
    }
}
