/*
 * Per-frame pass that decides, for each registered ITrackable, whether the GUI shows an off-screen
 * marker or an enemy health bar. TrackObject adds objects to a pool. The coroutine started in
 * OnEnable takes the pool's current count each frame, adds visible objects back and leaves the
 * rest out, so hidden objects drop out until they are registered again. On-screen objects lose
 * their marker and may get a health bar when near the camera; off-screen ones get a marker and
 * lose their health bar.
 */
using UnityEngine;
using System.Collections;

public class TrackManager : Singleton<TrackManager> {

    const float HEALTH_Z_MAX = 20;
    const float HEALTH_Z_MIN = 4;
    const float HEALTH_X_MIN = 8;

    Camera mainCamera;
    Transform cameraTransform;
    GameplayGUI gui;

    ObjectPool<ITrackable> trackedObjects;

	#region Mono methods

	void Awake ()
	{
        Singleton<TrackManager>.instance = this;
		
		name = "Track Manager";
		
		mainCamera = Camera.main;
		cameraTransform = mainCamera.transform;
		gui = GameObject.FindWithTag("GameplayGUI").GetComponent<GameplayGUI>();
        trackedObjects = new ObjectPool<ITrackable>();
	}
	
	void OnEnable ()
	{
		// A new coroutine starts on each enable; the while(enabled) check ends the old one, since
		// disabling a component alone does not stop its coroutines.
		StartCoroutine(CheckTrack());
	}
	#endregion

    public void TrackObject(ITrackable o)
    {
        trackedObjects.Add(o);
    }

    IEnumerator CheckTrack ()
	{
        while(enabled)
        {
            int i = 0;
            // Captured before the pass, so the number of Get calls equals the pool size at the
            // start of the frame.
            int count = trackedObjects.Count;
            while (i < count)
            {
                ITrackable obj = trackedObjects.Get();
                if (obj.Visible)
                {
                    // Add this object to the main list because it is visible
                    trackedObjects.Add(obj);

                    Vector3 viewportPos;
                    // While an off-screen marker is active, the stored viewport position is reused
                    // instead of being recomputed here.
                    if (obj.Tracked)
                    {
                        viewportPos = obj.ViewportPosition;
                    }
                    else
                    {
                        viewportPos = mainCamera.WorldToViewportPoint(obj.WorldPosition);
                        obj.ViewportPosition = viewportPos;
                    }

                    if (GameUtil.IsSeen(viewportPos))
                    {
                        if (obj.Tracked)
                        {
                            obj.Tracked = false;
                            gui.StopTrackObject(obj);
                        }
                        else
                        {
							// TrackType values 2 and 3 are cast to Enemy, so every object with
							// those values must be an Enemy.
							if ((int)obj.TrackType >= 2 && (int)obj.TrackType < 4) {
	                            Vector3 worldPos = obj.WorldPosition;
	                            Vector3 camPos = cameraTransform.position;
	                            float distX = worldPos.x - camPos.x;
	                            float distZ = worldPos.z - camPos.z;

	                            // Track the enemy hp
	                            Enemy target = (Enemy)obj;
	                            // The health bar appears only inside a box in front of the camera,
	                            // where the x offset is within 8 and the z offset is between 4 and
	                            // 20. An enemy 10 ahead and 3 aside qualifies; one 25 ahead does
	                            // not.
	                            if (GameManager.ShowEnemyHP && distX > -HEALTH_X_MIN && distX < HEALTH_X_MIN && distZ > HEALTH_Z_MIN && distZ < HEALTH_Z_MAX)
	                            {
	                                if (!target.HealthTracked && target.Active)
	                                {
	                                    target.HealthTracked = gui.TrackEnemyHealth(target);
	                                }
	                            }
	                            // Stop tracking
	                            else if (target.HealthTracked && target.Speed > 0)
	                            {
	                                target.HealthTracked = false;
	                                gui.StopTrackHealth(target);
	                            }

	                            // If the target is no longer to be tracked, stop tracking its hp
	                            if (target.HealthTracked && !target.Active)
	                            {
	                                target.HealthTracked = false;
	                                gui.StopTrackHealth(target);
	                            }
							}
                        }
                    }
                    else if (!obj.Tracked)
                    {
                        // TrackObject's result becomes Tracked, so a refused marker is requested
                        // again next frame.
                        obj.Tracked = gui.TrackObject(obj);
                        if ((int)obj.TrackType >= 2 && (int)obj.TrackType < 4)
						{
	                        // The target is no longer shown in the screen, stop tracking its hp
	                        IHealthTrackable target = (IHealthTrackable)obj;
	                        if (target.HealthTracked)
	                        {
	                            target.HealthTracked = false;
	                            gui.StopTrackHealth(target);
	                        }
						}
                    }
                }
                else if (obj.Tracked)
                {
                    obj.Tracked = false;
                    gui.StopTrackObject(obj);
                }
                else if ((int)obj.TrackType >= 2 && (int)obj.TrackType < 4)
                {
                    IHealthTrackable target = (IHealthTrackable)obj;
                    if (target.HealthTracked)
                    {
                        target.HealthTracked = false;
                        gui.StopTrackHealth(target);
                    }
                }
                ++i;
			}
            yield return null;
        }
	}
}
