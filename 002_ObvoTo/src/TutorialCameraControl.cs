/*
 * Tutorial version of the camera's obstacle check. Roughly every 0.3 s of unscaled time, after a
 * fixed update, it reverts the obstacles made transparent in the last pass. It then casts a ray on
 * layers 8 and 13 from 4 units behind the camera toward 1 unit above the target. Each
 * TransparentObstacle the ray hits is made see-through and recorded in the base class's array for
 * the next revert.
 */
using UnityEngine;
using System.Collections;

public class TutorialCameraControl: CameraControl
{
    readonly int transparentMask = 1 << 8 | 1 << 13;

    protected override IEnumerator CheckObstacle()
    {
        TransparentObstacle[] lastTransparentObstacles = LastTransparentObstacles;
        Transform cameraTransform = CameraTransform;
        
        while (true)
        {
            yield return new WaitForFixedUpdate();

            // Restore the transparcy of the previous meshes
            for (int i = 0; i < lastTransparentObstacles.Length; i++)
            {
                TransparentObstacle obstacle = lastTransparentObstacles[i];
                if (obstacle != null)
                {
                    obstacle.Revert();
                    lastTransparentObstacles[i] = null;
                }
            }
           
            Vector3 startPos = cameraTransform.position;
			startPos -= cameraTransform.forward * 4;
            Vector3 endPos = TargetTransform.position;
            endPos.y += 1;
            // The ray runs for TargetDistance + 2 from the pulled-back start, and hits beyond the
            // array's length are ignored.
            RaycastHit[] hits = Physics.RaycastAll(startPos, endPos - startPos, TargetDistance + 2, transparentMask);
            int nhit = hits.Length;
            if(nhit > 0)
            {
                if(nhit > lastTransparentObstacles.Length)
                {
                    nhit = lastTransparentObstacles.Length;
                }
                // Enemy-tagged obstacles get alpha 0 while ranger mode is starting, otherwise 0.5
                // split by the hit count, so 2 hits give 0.25. They only fade when the target is
                // tagged Player, and other obstacles get 0.5.
                float alpha = TargetRanger.IsStartingRangerMode ? 0 : 0.5f / nhit;
                
                TransparentObstacle obs = null;
                for (int i = 0; i < nhit; i++)
                {
                    obs = hits[i].transform.GetComponent<TransparentObstacle>();
                    if (obs != null)
                    {
                        // Boredom king : hide itself only if the target is ranger
                        bool isBoredomKing = obs.CompareTag("Enemy");
                        if (!isBoredomKing || TargetTransform.CompareTag("Player"))
                        {
                            obs.ToTransparent(isBoredomKing ? alpha : 0.5f);
                        }
                    }
                    lastTransparentObstacles[i] = obs;
                }
                if (nhit < lastTransparentObstacles.Length)
                {
                    lastTransparentObstacles[nhit] = obs;
                }
            }
            // Wait until the next turn
            float t = 0;
            while (t < 0.3f)
            {
                yield return null;
                t += Time.unscaledDeltaTime;
            }
        }
    }
}
