/*
 * Jasteen ranger. It builds its normal and super combo tables from trigger colliders found by path
 * in its two models, and adds a warp dash and a special that hits several targets. In ranger mode,
 * dashes use the warp state, and targeting picks the nearest meleeable enemy or falls back to a
 * prop. While the special runs, ComboState and IdleState both return the busy state. OnWarpStart
 * and OnWarpEnd place and play the detached warp effects.
 */
using UnityEngine;
using System.Collections;

public class RangerJasteen : OwnRanger, IWarper {
	private Combo[] specialCombos;

    private State<OwnRanger> comboWarpState;

    private Transform warpStartTransform;
	private Transform warpEndTransform;
	private ParticleSystem warpStartFX;
	private ParticleSystem warpEndFX;
	private Vector3 warpStartOffset;
	private Vector3 warpEndOffset;

	private bool doingSpecial = false;

    /// <summary>
    /// Squared range, so this is 100 units.
    /// </summary>
    private const float RANGER_SQSIGHT_RANGE = 10000f;

    internal override State<OwnRanger> ComboDashState {
        get {
            if(rangerMode) {
                return comboWarpState;
            }
            return base.ComboDashState;
        }
    }

	internal override State<OwnRanger> ComboState {
		get {
			if(doingSpecial) {
				return RangerBusyState.Instance;
			}
			return base.ComboState;
		}
	}
	
	internal override State<OwnRanger> IdleState {
		get {
			if(doingSpecial) {
				return RangerBusyState.Instance;
			}
			return base.IdleState;
		}
	}

	#region OVERRIDE_METHOD
	protected override void Awake() {
		Type = RangerType.Jasteen;
		Bot = BotType.Dog;
        comboWarpState = new RangerComboWarpState(this);
		base.Awake();
		
		meleeSqDistance = 8f;
		rangerMeleeSqDistance = 9f;
        startWeaponDamage = 0.26f;
        endWeaponDamage = 0.4f;
		
		Transform normalRoot = normalObj.transform.Find("ArmaJasteen").Find("Base").Find("Body2");
		Transform normalLegRoot = normalRoot.Find("Body3");

		Collider normalLRLeg = normalLegRoot.Find("LegL1/LegL2/RAttackTrigger").collider;
		Collider normalRRLeg = normalLegRoot.Find("LegR1/LegR2/RAttackTrigger").collider;

		// One entry for each of the five normal steps. The delay and duration arrays below line up
		// with it by index.
		Collider[] normalColliders = {
			normalRRLeg, normalLRLeg, normalRRLeg, normalLRLeg, normalRRLeg
		};

		
		float[] normalDelays = {
            0.2f, 0.03f, 0.066f, 0.066f, 0.066f
		};
		
		float[] normalDurations = {
            0.3f, 0.1f, 0.2f, 0.16f, 0.233f
		};

		normalCombos = new Combo[5];

		int i = 0;
		// Steps 0 to 3 are normal hits. The sound suffix i % 2 + 1 alternates 1, 2, 1, 2.
		for(; i < 4; ++i) {
			string name = "Combo" + i;
			normalCombos[i] = new Combo(name, normalStatus.attack, 
			                            AttackType.Normal, 5, normalColliders[i], 
			                            normalDelays[i],
			                            normalDurations[i],
			                            "combo sound" + (i % 2 + 1)
			                            );
		}
		
		// After the loop i is 4, so the last slot holds a knockback finisher at double attack.
		normalCombos[i] = new KnockbackCombo("Combo" + i, normalStatus.attack * 2, 5, 0,
		                                     normalColliders[i],
		                                     normalDelays[i],
		                                     normalDurations[i],
		                                     "combo sound3"
		                                     );

		Transform superRoot = superObj.transform.Find("ArmaOwnBrown/Base/WeaponR/");
		Transform superTailRoot = superRoot.Find("WeaponRTail");
		Transform superHeadRoot = superRoot.Find("WeaponRHead");

		Collider superTail = superTailRoot.Find("RAttackTrigger").collider;
		Collider superHead = superHeadRoot.Find("RAttackTrigger").collider;
		
		Collider[] superColliders = {
			superHead, superHead, superTail,
			superHead, superTail, superHead
		};
		
		float[] superDelays = {
			0.066f, 0.066f, 0.066f, 0.1f, 0.1f, 0.133f
		};
		
		float[] superDurations = {
			0.2f, 0.166f, 0.133f, 0.2f, 0.2f, 0.433f
		};
		
		superCombos = new Combo[6];
		
		i = 0;
		for(; i < 5; ++i)
		{
			string name = "Combo" + i;
			superCombos[i] = new Combo(name, rangerStatus.attack, AttackType.Normal, 5, superColliders[i],
			                           superDelays[i],
			                           superDurations[i],
			                           "combo sound4"
			);
		}
		
		// i is 5 here, so the sixth super step is the knockback finisher at double ranger attack.
		superCombos[i] = new KnockbackCombo("Combo" + i, rangerStatus.attack * 2, 5, 0,
		                                          superColliders[i],
		                                          superDelays[i],
		                                          superDurations[i],
		                                          "combo sound5"
		                                          );

		specialCombos = new Combo[] {
			new Combo("SpecialPart1", rangerStatus.attack * 5, AttackType.Knockback,
			          superHead, 0f, 0.1f, "combo sound4"
			          ),
            new Combo("SpecialPart2", rangerStatus.attack * 5, AttackType.Knockback,
			          superTail, 0f, 0.1f, "combo sound4"
			          ),
			new Combo("SpecialPart3", rangerStatus.attack * 5, AttackType.Knockback,
			          superHead, 0f, 0.1f, "combo sound4"
			          )
		};

        WeaponTrail trailR = superTailRoot.Find("Trail").GetComponent<WeaponTrail>();
		WeaponTrail trailL = superHeadRoot.Find("Trail").GetComponent<WeaponTrail>();
		trails.Add(trailR);
		trails.Add(trailL);

		warpStartTransform = entityTransform.Find("WarpStartFX");
		warpEndTransform = entityTransform.Find("WarpEndFX");
		warpStartFX = warpStartTransform.particleSystem;
		warpEndFX = warpEndTransform.particleSystem;
		warpStartOffset = warpStartTransform.localPosition;
		warpEndOffset = warpEndTransform.localPosition;
		// Detaching the effects lets them stay where they were placed in the world instead of
		// following the ranger.
		warpStartTransform.parent = null;
		warpEndTransform.parent = null;
	}
	#endregion
    private TargetInfo GetClosestMeleeable()
    {
        GameEntity ent = null;
        // Starting at the sight range means only closer enemies count. With none found, the entity
        // is null and the distance stays 10000.
        float sqDist = RANGER_SQSIGHT_RANGE;
        Vector3 myPos = Position;
        GameEntity[] entities = gameManager.GetMeleeableEnemies(this);
        
        foreach(GameEntity e in entities)
        {
            float curSqDist = GameUtil.GetSqDistance(e.Position, myPos);
            if (curSqDist < sqDist)
            {
                ent = e;
                sqDist = curSqDist;
            }
        }

        return new TargetInfo(ent, sqDist);
    }

    internal override void UpdateTarget()
    {
        if (rangerMode)
        {
            Target = GetClosestMeleeable();
            if (Target.entity == null)
            {
                TargetInfo closestProp = gameManager.GetClosestProp(entityTransform.position, RANGER_SQSIGHT_RANGE);
                //찾았을 뿐더러 대폭보다 높이가 같거나 높으면
                if (closestProp.entity != null)
                {
                    // Only props at height zero or above are considered.
                    if (closestProp.entity.Position.y >= 0)
                    {
                        // With no enemy this is 10000 minus the prop's squared distance. For
                        // example, a prop at 400 gives 9600, which is more than 3, so the prop
                        // becomes the target.
                        float sqD = Target.sqDistance - closestProp.sqDistance;
                        if (sqD > 3)
                            Target = closestProp;
                    }
                }
            }
        }
        else
        {
            base.UpdateTarget();
        }
    }

	#region MOVESET_COROUTINE
	protected override IEnumerator DoSpecial() {
		doingSpecial = true;
		
		// Each target is visited once in array order, and disabled ones are skipped. With no
		// targets, the flag is set and cleared straight away.
		GameEntity[] targets = gameManager.GetMeleeableEnemies(this);
		
		if(targets.Length > 0) {
			Vector3 returnPos = Position;
			RangerBusyState busyState = RangerBusyState.Instance;
			
			int i = 0;
			while(i < targets.Length) {
				GameEntity target;
				if(i < targets.Length) {
					target = targets[i];
				} else {
					target = targets[Random.Range(0, targets.Length)];
				}
				
				if(target.enabled) {
					float sqDist = GameUtil.GetSqDistance(target.Position, Position);
					Target = new TargetInfo(target, sqDist);
					stateMachine.ChangeState(ComboDashState);

					// Polls every physics step until the current state is the busy instance. The
					// combo starts only after that.
					while(stateMachine.CurrentState != busyState) {
						yield return new WaitForFixedUpdate();
					}
					
					Vector3 pos = Position;
					// Lifts the ranger 2 units before the combo plays.
					pos.y += 2f;
					Position = pos;

					// Starting the coroutine by name passes one randomly chosen special part and
					// waits for it to finish.
					yield return StartCoroutine("StartCombo", specialCombos[Random.Range(0, specialCombos.Length)]);
					
					yield return new WaitForSeconds(0.2f);
				}
				
				++i;
			}
			
			// Returns the ranger to where the special began once every target has been handled.
			Position = returnPos;
		}
		
		// Cleared last, so ComboState and IdleState give the normal states again only after the
		// whole sequence.
		doingSpecial = false;
	}
	#endregion

	#region EFFECT_EVENT
	public void OnWarpStart() {
		// Stopping the effect first lets a repeated warp restart it at the new position.
		if(warpStartFX.isPlaying) {
			warpStartFX.Stop();
		}
		
		Vector3 startPos = Position;
		startPos += warpStartOffset;
		warpStartTransform.position = startPos;
		ParticleManager.PlayFX(warpStartFX);
	}

	public void OnWarpEnd() {
		if(warpEndFX.isPlaying) {
			warpEndFX.Stop();
		}
		
		Vector3 endPos = Position;
		endPos += warpEndOffset;
		warpEndTransform.position = endPos;
		ParticleManager.PlayFX(warpEndFX);
	}
	#endregion
}
