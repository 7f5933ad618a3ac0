/*
 * Plays scripted scenes on a separately animated copy of this object's model. Awake instantiates
 * the TutorialTako prefab under this object, copies the Normal model's face material onto it, and
 * caches its animation plus the fbxCownsole rigidbody. Start then hides the Normal model. Each
 * public coroutine plays one clip or a short move. Fall throws fbxCownsole with physics,
 * OnSpawnOvo freezes it again, and ShowNormalTako swaps back to the Normal model.
 */
using UnityEngine;
using System.Collections;

public class TutorialTako : MonoBehaviour {
	
	Transform takoTransform;
	GameObject tutorialTako;
	Animation tutorialTakoAnim;
	GameObject normalTako;
	Transform cownsoleTransform;
	Rigidbody cownsoleBody;
	
	public Vector3 CownsolePosition {
		get {
			return cownsoleTransform.position;
		}
	}
	
	public Material FaceMaterial {
        get {
            // Looked up on every read; Awake reads it only after normalTako has been assigned.
            return normalTako.transform.Find("FaceTako").renderer.sharedMaterial;
		}
	}
	
	void Awake () {
		takoTransform = transform;
        normalTako = takoTransform.Find("Normal").gameObject;
		
        // Parented at the local origin so the copy sits exactly where this object is.
        tutorialTako = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/TutorialTako"));
        Transform ttt = tutorialTako.transform;
        ttt.parent = takoTransform;
	    ttt.localPosition = Vector3.zero;
		ttt.Find("FaceTako").renderer.sharedMaterial = FaceMaterial;
		
		// For cache
		tutorialTakoAnim = tutorialTako.animation;
		// The path is fixed, so a renamed bone in the prefab leaves this lookup null.
		cownsoleTransform = ttt.Find("ArmaTakoScene/Base/Body2/Body1/SholdR/ArmR/HandR/fbxCownsole");
        cownsoleBody = cownsoleTransform.rigidbody;
	}
	
	void Start() {
		normalTako.SetActive(false);
	}

    public IEnumerator WalkOneStep()
    {
        tutorialTakoAnim.CrossFade("Walk");

        Vector3 startPos = takoTransform.position;
        // One step moves 3 units forward over the length of the Walk clip.
        Vector3 endPos = startPos + takoTransform.forward * 3f;
        float dur = tutorialTakoAnim["Walk"].length;
        float mod = 1f / dur;
        float t = 0f;
        while (t < dur) {
            yield return null;
            t += Time.deltaTime;
            takoTransform.position = Vector3.Lerp(startPos, endPos, t * mod);
        }

        tutorialTakoAnim.CrossFade("Stand");
    }
	
	public IEnumerator Fall() {
		// Detached first so the thrown object no longer moves with the body.
		cownsoleTransform.parent = null;
        tutorialTakoAnim.CrossFade("Fall");
		
		yield return new WaitForSeconds(0.03f);
		
		// Made non-kinematic so the forces apply: it is pushed back along its own forward at 350
		// and up at 200, and spun about the body's forward and right axes.
		cownsoleBody.isKinematic = false;
		cownsoleBody.AddForce(-cownsoleTransform.forward * 350f);
		cownsoleBody.AddForce(Vector3.up * 200f);
		cownsoleBody.AddTorque(takoTransform.forward * 40f);
		cownsoleBody.AddTorque(takoTransform.right * 20f);
		
		Vector3 startPos = takoTransform.position;
        Vector3 endPos = startPos + takoTransform.forward * 1;
        float dur = 0.5f;
        float mod = 1f / dur;
        float t = 0f;
        while (t < dur) {
            yield return null;
            t += Time.deltaTime;
            // Lerps from the current position, so the 1-unit slide eases out and arrives at endPos
            // when t reaches 0.5 s.
            takoTransform.position = Vector3.Lerp(takoTransform.position, endPos, t * mod);
        }
    }

    private IEnumerator DoAnim(string name)
    {
        tutorialTakoAnim.CrossFade(name);
        // Waits the full clip length after starting the crossfade.
        yield return new WaitForSeconds(tutorialTakoAnim[name].length);
    }
	
	public IEnumerator StareCownsole() {
		yield return StartCoroutine(DoAnim("StareCownsole"));
	}
	
	public IEnumerator DoOTL() {
		yield return StartCoroutine(DoAnim("OTL"));
    }
	
	public IEnumerator DoSurprised()
    {
        yield return StartCoroutine(DoAnim("Surprised"));
    }
	
	public IEnumerator DoConfused() {
        yield return StartCoroutine(DoAnim("Confused"));
    }
	
    public IEnumerator Fear()
    {
        yield return StartCoroutine(DoAnim("Fear"));
    }

    public IEnumerator WakeUp()
    {
        yield return StartCoroutine(DoAnim("WakeUp"));
    }

    public void OnSpawnOvo()
    {
        // Set kinematic again so physics stops moving it.
        cownsoleBody.isKinematic = true;
    }
	
	public void ShowNormalTako() {
        tutorialTako.SetActive(false);
        normalTako.SetActive(true);
		// Requires an OwnRanger component on the same object.
		GetComponent<OwnRanger>().RangerAnimation.Play("Idle");
	}
}
