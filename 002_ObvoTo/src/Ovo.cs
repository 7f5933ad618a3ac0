/*
 * Makes the creature follow its ranger on the navmesh through a coroutine loop that checks squared
 * distance every 0.1 s. The loop starts when a target is first assigned. It flips between idle and
 * following at 16 squared units, and it steps aside when the ranger moves ahead on z. The
 * happy-jump and warning actions halt every coroutine and the agent and play a clip. Afterwards
 * they restart the loop if a ranger is still set.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Sets ovo state, motion, velocity, etc.
/// </summary>

class Ovo : MonoBehaviour, ISpeaker
{
	private const float maxDistance = 4;
	/// <summary>
	/// Squared form of maxDistance, so distances compare without a square root: 4*4 = 16.
	/// </summary>
	private const float maxSqDistance = 4*4;
	
	private Transform t;
	private NavMeshAgent agent;
	private Animation anim;
	private OwnRanger ranger;
	
	private bool following;
	
	private Transform chatTransform;
	
	public OwnRanger Target
	{
		set
		{										
			// The loop starts only if the previous ranger was null, so a later non-null target
			// doesn't start a second loop. Assigning null ends the loop at its next check.
			OwnRanger ranger = this.ranger;
			this.ranger = value;
			
			if (ranger == null) 
			{
				StartCoroutine(CFollow());
			}
		}
	}
	
	public Vector3 Position
	{
		get
		{
			return t.position;
		}
		set
		{
			t.position = value;
		}
	}
	
	public Transform ChatTransform
	{
		get
		{
			return chatTransform;
		}
	}
	
	void Awake()
	{
		t = GetComponent<Transform>();
		agent = GetComponent<NavMeshAgent>();
		anim = GetComponent<Animation>();
		
		// Null when there is no child named ChatHUD.
		chatTransform = t.Find("ChatHUD");
	}
	
	IEnumerator CFollow()
	{
		while(ranger != null)
		{			
			float sqDist = GameUtil.GetSqDistance(ranger.Position, t.position);

			// 추적 하는 경우
			if(following)
			{
				// 거리가 maxDistance값 이하이면 행동을 멈춘다.
				// Follow -> Idle
				if(sqDist < maxSqDistance)
				{
					following = false;
					agent.Stop(true);
					
					anim.CrossFade("Idle");	
				}
				else
				{
					Vector3 ovoPos = Position;
					Vector3 rangerPos = ranger.Position;
					
					Vector3 targetPos = rangerPos;
					
					// When the ranger is more than 1 unit ahead on z, aim beside it on the side
					// the ovo already occupies. For example, ovo x=5 and ranger x=2 give a target
					// x of 2+4=6.
					if(rangerPos.z - ovoPos.z > 1)
					{	
						float offset;
						if(ovoPos.x > rangerPos.x)
						{
							offset = maxDistance;
						}
						else
						{
							offset = -maxDistance;
						}
						
						targetPos.x = rangerPos.x + offset;
						NavMeshPath path = new NavMeshPath();
						if(agent.CalculatePath(targetPos, path))
						{
							// A partial path means that side point can't be fully reached, so the
							// target is mirrored to the other side (x=2-4=-2 in that example).
							if(path.status == NavMeshPathStatus.PathPartial)
							{
								targetPos.x = rangerPos.x - offset;
							}
						}
					}
					
					agent.destination = targetPos;
				}
			}
			else
			{
				// 거리가 일정값 이상으로 벌어지면, 다시 쫓아간다.
				// Idle -> Follow
				if(sqDist > maxSqDistance)
				{
					following = true;
					agent.destination = ranger.Position;
					anim.CrossFade("Run");
				}
				else
				{
					Vector3 ovoPos = Position;
					Vector3 rangerPos = ranger.Position;
					
					if(rangerPos.z - ovoPos.z > 1)
					{
						Vector3 targetPos = rangerPos;
						
						float offset;
						if(ovoPos.x > rangerPos.x)
						{
							offset = maxDistance;
						}
						else
						{
							offset = -maxDistance;
						}
						
						targetPos.x = rangerPos.x + offset;
						NavMeshPath path = new NavMeshPath();
						if(agent.CalculatePath(targetPos, path))
						{
							if(path.status == NavMeshPathStatus.PathPartial)
							{
								targetPos.x = rangerPos.x - offset;
							}
						}
						
						anim.CrossFade("Run");
						agent.destination = targetPos;						
						
						// Waits in 0.1 s steps until within 1 unit of the destination. It breaks
						// early if the ranger gets past 16 squared units, so the outer loop can
						// switch to following.
						if(path.status != NavMeshPathStatus.PathInvalid)
						{
							while(agent.remainingDistance > 1)
							{
								yield return new WaitForSeconds(0.1f);
							
								sqDist = GameUtil.GetSqDistance(ranger.Position, t.position);
								if(sqDist > maxSqDistance)
								{
									break;
								}
							}
						}
											
						// Following stays false, so the next pass decides between idling and
						// chasing again.
						agent.Stop(true);
						anim.CrossFade("Idle");
					}
				}
			}
			
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	IEnumerator CHappyJump()
	{
		anim.CrossFade("HappyJump");
		// Follow resumes only after the clip's full length, and only if a ranger is still
		// assigned.
		yield return new WaitForSeconds(anim["HappyJump"].length);
		
		if(ranger != null)
		{
			StartCoroutine(CFollow());		
		}
	}
	
	IEnumerator CWarning()
	{
		anim.CrossFade("Warning");
		// Holds for twice the clip's length before following again.
		yield return new WaitForSeconds(anim["Warning"].length * 2);
		
		if(ranger != null)
		{
			StartCoroutine(CFollow());		
		}
	}
	
	/// <summary>
	/// Happy jump action for rewarding user.
	/// </summary>
	public void DoHappyJump()
	{
		// Stopping every coroutine also halts CFollow, so it can't override the clip; the started
		// coroutine restarts it.
		StopAllCoroutines();
		following = false;
		agent.Stop(true);
		StartCoroutine(CHappyJump());
	}
	
	public void DoWarning()
	{
		StopAllCoroutines();
		following = false;
		agent.Stop(true);
		StartCoroutine(CWarning());
	}
}
