/*
 * Each LateUpdate moves the camera toward its target plus an offset. The follow rate is tied to
 * the ranger's speed, or to a fixed faster rate in set mode, and rotation eases toward a goal over
 * two seconds. A looping coroutine raycasts from the camera to the target, fades layer-13
 * obstacles in the way, and restores them on the next pass. Set and SetTarget let other code move
 * or retarget the camera. Reset returns to the default offset and rotation and leaves set mode
 * once the rotation finishes. Ranger changes from Gameplay retarget the camera, and the Shake
 * methods add brief roll or position jitter.
 */
using UnityEngine;
using System.Collections;

public class CameraControl : MonoBehaviour {
    
    /// <summary>
    /// Turns elapsed rotation time into the Lerp factor: with ROTATION_TIME 2, the factor reaches 1
    /// at the end, for example 0.25 after 0.5 s.
    /// </summary>
    private readonly float
        rotationMod = 0.5f;

    
    private const
        float FOLLOW_SPEED_MOD = 0.35f;
    private const
        float SET_FOLLOW_SPEED = 8;
    private const
        float ROTATION_TIME = 2;                // Estimated time in seconds needed to rotate


    
    private float                   // this value are changed depending on rangers speed
        followSpeed;
    /// <summary>
    /// True after Set or during Reset; only CReset clears it.
    /// </summary>
    private bool
        setMode;
    
    private Transform
        targetTransform;
    
    private Transform               // This transform
        cameraTransform;
    
    private OwnRanger
        targetRanger;               // Set as default (ranger who got control)
    
    private Vector3                 // predefined camera position, which changed as target change
        targetPos;
    private float
        targetSpeed;
    
    /// <summary>
    /// Offset from the target position; write through Offset so that targetDistance stays in step.
    /// </summary>
    private Vector3
        offset;
    private bool
        rotating;
    private float
        elapsedTime;                // used to map rotation time
    
    private Quaternion
        targetRotation;
    
    private Vector3
        initialOffset;
    private Quaternion
        initialRotation;
    private TransparentObstacle[]
        lastTransparentObstacles;   // last transparent obstacles placed in between
	private GameObject
		cameraLight;


    /// <summary>
    /// Base length for the obstacle ray. Start writes offset directly, so this stays 18 until
    /// Offset is set; the default offset's magnitude is 15.
    /// </summary>
    private float targetDistance = 18f;
    /// <summary>
    /// Selects layer 13 only.
    /// </summary>
    private readonly int transparentMask = 1 << 13;

    private Color opaque = Color.white;

    public Vector3 Offset {
        get { return offset; }
        private set {
            offset = value;
            targetDistance = offset.magnitude;
        }
    }
    
    internal Quaternion Rotation {
        get { return cameraTransform.rotation; }
        // Does not rotate at once: it stores the goal and restarts the two-second ease in
        // LateUpdate. The getter returns the current rotation, not the goal.
        private set {
            targetRotation = value;
            rotating = true;
            elapsedTime = 0;
        }
    }
    
    protected Transform CameraTransform {
        get { return cameraTransform; }
    }
    
    protected Transform TargetTransform {
        get { return targetTransform; }
    }
    
    protected OwnRanger TargetRanger {
        get { return targetRanger; }
    }
    
    protected TransparentObstacle[] LastTransparentObstacles {
        get { return lastTransparentObstacles; }
    }
    
    protected float TargetDistance {
        get { return targetDistance; }
    }

    private void Start() {
        cameraTransform = GetComponent<Transform>();
        cameraLight = cameraTransform.Find("Spotlight").gameObject;
        
        // SetTarget must run before UpdateFollowSpeed, which reads targetRanger's stats.
        SetTarget(GameManager.Instance.Character);
        UpdateFollowSpeed();
        
        initialOffset = new Vector3(0, 9f, -12f);
        initialRotation = Quaternion.Euler(20f, 0, 0);

        offset = initialOffset;
        targetRotation = initialRotation;

        lastTransparentObstacles = new TransparentObstacle[5];
        StartCoroutine(CheckObstacle());

        Gameplay.RangerChanged += OnRangerChanged;

		CameraLight = false;
    }
    
    protected virtual IEnumerator CheckObstacle() {
        while (true) {
            // Reset last transparent obstacle
            yield return new WaitForFixedUpdate();
            // Restores whatever the previous pass made transparent before casting again.
            for (int idx = 0; idx < lastTransparentObstacles.Length; idx ++) {
                var obstacle = lastTransparentObstacles[idx];
                if (obstacle != null) {
                    obstacle.Revert();
                    lastTransparentObstacles[idx] = null;
                }
            }	
            
            var startPos = cameraTransform.position;
            // The ray starts 4 units behind the camera, aims 1 unit above the target's pivot, and
            // reaches targetDistance plus 3.
            startPos -= cameraTransform.forward * 4;
            var endPos = targetTransform.position;
            endPos.y ++;
            var hits = Physics.RaycastAll(startPos, endPos - startPos, targetDistance + 3, transparentMask);
            int nhit = hits.Length;
			
            if (nhit > 0) {
                // At most five hits are handled. Alpha is split among them, so two hits get 0.25
                // each, and it is 0 while the ranger is starting ranger mode.
                if (nhit > lastTransparentObstacles.Length) nhit = lastTransparentObstacles.Length;
                float alpha = targetRanger.IsStartingRangerMode ? 0 : 0.5f / nhit;
                TransparentObstacle obs = null;
                for (int idx = 0; idx < nhit; idx ++) {
                    obs = hits[idx].transform.GetComponent<TransparentObstacle>();
                    if (obs != null) {
                        obs.ToTransparent(alpha);
                    }
                    // A hit with no TransparentObstacle stores null, which the next reset skips.
                    lastTransparentObstacles[idx] = obs;
                }
                if (nhit < lastTransparentObstacles.Length) {
                    lastTransparentObstacles[nhit] = obs;
                }
            }

            // Waits 0.3 s of unscaled time between passes.
            float t = 0;
            while (t < 0.3f) {
                yield return null;
                t += Time.unscaledDeltaTime;
            }
        }
    }
    
    private void LateUpdate() {
        if(targetTransform != null) {
            // Below a y of -0.5 the goal is frozen, so the camera stops following a target that
            // drops under that height.
            if (targetTransform.position.y > -0.5f) {
                targetPos = targetTransform.position + offset;
            }
        }

        float timeDelta = Time.unscaledDeltaTime;
        // The Lerp factor is speed times frame time. Ranger speed 10 gives 3.5, so at 0.02 s the
        // camera closes 7 percent of the gap; set mode's 8 gives 16 percent. Unscaled time keeps
        // it moving when timeScale is 0.
        float timedFollowSpeed = followSpeed * timeDelta;
        cameraTransform.position = Vector3.Lerp(cameraTransform.position, targetPos, timedFollowSpeed);

        // rotate if needed
        if (rotating) {
            elapsedTime += timeDelta;
            float fixFactor = elapsedTime * rotationMod;
            cameraTransform.rotation = Quaternion.Lerp(cameraTransform.rotation, targetRotation, fixFactor);
            // At the end the factor is 1, so the rotation lands exactly on the goal.
            if (elapsedTime >= ROTATION_TIME) {
                rotating = false;
            }
        }
    }
    
    private void OnRangerChanged(OwnRanger r) {
        // An event for the ranger already targeted is ignored.
        if (r != targetRanger) {
            SetTarget(r);
        }
    }
	
	public bool CameraLight {
		set { cameraLight.SetActive(value); }
	}
    
    public void Reset() {
        // Goes through the properties, so targetDistance becomes 15 and the rotation eases back.
        Offset = initialOffset;
        Rotation = initialRotation;
        OwnRanger her = GameManager.Instance.Character;
        SetTarget(her);
		StartCoroutine(CReset());
    }
    
	/// <summary>
	/// Follows at the fast set-mode rate until the rotation ease finishes (about two seconds), then
	/// returns to the ranger-based speed.
	/// </summary>
	IEnumerator CReset() {
        setMode = true;
        UpdateFollowSpeed();
        
        while (rotating) {
            yield return null;
        }
        setMode = false;
        
        UpdateFollowSpeed();
    }
    
    public void Shake() {
        StartCoroutine(ShakeCamera());
    }
    
    public void ShakeBit() {
        StartCoroutine(ShakeBitCamera());
    }

    public void ShakeBit2() {
        StartCoroutine(ShakeBit2Camera());
    }
    
    public void ShakeVertically() {
        StartCoroutine(ShakeCameraVertically());
    }
    
    /// <summary>
    /// Rolls around z by up to plus or minus 8 degrees (PingPong gives 0 to 2; minus 1, times 8)
    /// for 0.5 s of scaled time, then zeroes the roll.
    /// </summary>
    IEnumerator ShakeCamera() {
        Vector3 camAngle = cameraTransform.eulerAngles;
        float dT = 0;
        while (dT < 0.5f) {
            yield return null;
            dT += Time.deltaTime;
            camAngle = cameraTransform.eulerAngles;
            camAngle.z = (Mathf.PingPong(Time.time * 20, 2f) - 1) * 8f;
            cameraTransform.eulerAngles = camAngle;
        }
        camAngle.z = 0;
        cameraTransform.eulerAngles = camAngle;
    }
    
    /// <summary>
    /// Each frame adds a forward nudge of up to 0.02 units to the current position for 0.2 s;
    /// LateUpdate's follow lerp then pulls the camera back. ShakeBit2Camera uses 0.2, and
    /// ShakeCameraVertically uses 0.1 upward.
    /// </summary>
    IEnumerator ShakeBitCamera() {
        Vector3 camPos = cameraTransform.position;
        float dT = 0;
        while (dT < 0.2f) {
            yield return null;
            dT += Time.deltaTime;
            camPos = cameraTransform.position;
            camPos += cameraTransform.forward * (Mathf.PingPong(Time.time * 20, 2f) - 1) * 0.02f;
            cameraTransform.position = camPos;
        }
    }

    IEnumerator ShakeBit2Camera() {
        Vector3 camPos = cameraTransform.position;
        float dT = 0;
        while (dT < 0.2f) {
            yield return null;
            dT += Time.deltaTime;
            camPos = cameraTransform.position;
            camPos += cameraTransform.forward * (Mathf.PingPong(Time.time * 20, 2f) - 1) * 0.2f;
            cameraTransform.position = camPos;
        }
    }
    
    IEnumerator ShakeCameraVertically() {
        Vector3 camPos = cameraTransform.position;
        float dT = 0;
        while (dT < 0.2f) {
            yield return null;
            dT += Time.deltaTime;
            camPos = cameraTransform.position;
            camPos += Vector3.up * (Mathf.PingPong(Time.time * 20, 2f) - 1) * 0.1f;
            cameraTransform.position = camPos;
        }
    }

    /*
     * Camera will be set in certain speed in set mode or normal mode.
     * In normal mode the speed follows the speed variable in ranger status.
     */
    private void UpdateFollowSpeed() {
        if (setMode) {
            followSpeed = SET_FOLLOW_SPEED;
        } else {
            // Read once per call, so a stat change takes effect only when this runs again.
            followSpeed = targetRanger.Stat.speed * FOLLOW_SPEED_MOD;
        }
    }
    
    /// <summary>
    /// Called so that a transformed ranger's new speed takes effect.
    /// </summary>
    internal void OnHenshin() {
        UpdateFollowSpeed();
    }
    
    /**
     *  These Cameracontrol.Set() methods is called to make option to moving camera position
     *  and rotation angle as how Cameracontrol do it in normal way.   
     */
    internal void Set(Vector3 offset) {
        // Set mode stays on until Reset's coroutine ends it.
        setMode = true;
        UpdateFollowSpeed();
        
        Offset = offset;
    }
    
    internal void Set(Vector3 offset, Quaternion rot) {
        Set(offset);
        // Also starts the two-second rotation ease.
        Rotation = rot;          
    }
    
    /* If target is null then the camera targets the target ranger.
     */
    internal void SetTarget(Transform target) {
        // Null falls back to targetRanger, which must already be set. targetRanger itself is
        // unchanged, so follow speed still uses its stats.
        if (target == null) {
            targetTransform = targetRanger.transform;
        } else {
            targetTransform = target;
        }
    }
    
    private void SetTarget(OwnRanger ranger) {
        // Changes both the ranger whose stats drive follow speed and the transform being followed.
        targetRanger = ranger;
        SetTarget(ranger.transform);
    }
}
