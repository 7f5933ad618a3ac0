/*
 * Pinat ranger. The normal form has a two-hit punch combo. The super form has one knockback combo
 * that uses both weapons and the head, and in ranger mode each combo also drives the ranger
 * forward while it attacks. The charge and the special move the camera only for the local player's
 * ranger. The special plays an animation and an effect object, then applies one knockback combo to
 * every meleeable enemy and every active prop.
 */
using UnityEngine;
using System.Collections;

public class RangerPinat : OwnRanger {
	private Combo specialCombo;
	private GameObject specialObj;

	#region OVERRIDE_METHOD
	protected override void Awake() {
		Type = RangerType.Pinat;
		Bot = BotType.Grasshopper;
		base.Awake();
		
		meleeSqDistance = 10f;
		rangerMeleeSqDistance = 14f;
        startWeaponDamage = 0.3f;
        endWeaponDamage = 0.4f;
		
		Transform normalRoot = normalObj.transform.Find("ArmaPinat").Find("Base").Find("Body2").Find("Body1");
				
		Collider normalSupR = normalRoot.Find("SholdR/ArmR/HandR/RAttackTrigger").collider;
		Collider normalSupL = normalRoot.Find("SholdL/ArmL/HandL/RAttackTrigger").collider;

		Collider[] normalColliders = {
			normalSupR, normalSupL
		};
		
		float[] normalDelays = {
			0.133f, 0.133f
		};
		
		float[] normalDurations = {
			0.233f, 0.233f
		};

		// The sound suffix i + 1 gives the two punches sounds 1 and 2.
		normalCombos = new Combo[2];
		
		int i = 0;
		for(i = 0; i < normalCombos.Length; ++i) {
			string name = "Combo" + i;
			normalCombos[i] = new Combo(name, normalStatus.attack, 
			                            AttackType.Normal, 5, normalColliders[i], 
			                            normalDelays[i],
			                            normalDurations[i],
			                            "combo sound" + (i + 1)
			                            );
		}

		Transform superRoot = superObj.transform.Find("ArmaOwnGreen/Base/Body3/Body2/Body1");
		Transform handLBase = superRoot.Find("SholdL/ArmL/HandL/WeaponL/WeaponGreenL");
		Transform handRBase = superRoot.Find("SholdR/ArmR/HandR/WeaponR/WeaponGreenR");
		Collider superHd = superRoot.Find("Neck/Head/RAttackTrigger").collider;
		Collider superLH = handLBase.Find("RAttackTrigger").collider;
		Collider superRH = handRBase.Find("RAttackTrigger").collider;
		
		// A single entry that carries three trigger colliders at once.
		superCombos = new Combo[] {
			new KnockbackCombo("Combo", rangerStatus.attack, 5, 50, 0.1f,
			                   new Collider[] { superLH, superHd, superRH },
			                   0f,
			                   100f,
			                   "useWeapon"
			                   )
		};
		
		// Has no collider and an empty sound, because DoSpecial applies it directly to each target
		// instead of through triggers.
		specialCombo = new KnockbackCombo("Special", rangerStatus.attack * 5, 0, 100, 0.1f,
		                          null, 0f, 100f, string.Empty
		                          );

        WeaponTrail trailR = handLBase.Find("Trail").GetComponent<WeaponTrail>();
        WeaponTrail trailL = handRBase.Find("Trail").GetComponent<WeaponTrail>();
		trails.Add(trailR);
		trails.Add(trailL);

		Transform pinatSpecialTransform = superObj.transform.Find("PinatSpecial");

		specialObj = pinatSpecialTransform.gameObject;
		// Stays hidden until DoSpecial turns it on.
		specialObj.SetActive(false);
	}

	protected override IEnumerator DoCharge() {
		if(IsMyRanger) {
			Vector3 startPos = Position;
			Vector3 camEndPos = startPos;
			// Places the camera 8 units ahead and 4 units up, looking back at the ranger. If the
			// ranger faces +z, the offset is (0,4,8) and the view looks along (0,-4,-8).
			camEndPos += Forward * 8f;
			camEndPos.y += 4f;
			
			Vector3 offset = camEndPos - startPos;
			gCamera.Set(offset, Quaternion.LookRotation(-offset));
		}
		
		yield return new WaitForSeconds(0.5f);
		
		// The camera is set before the half-second wait, and then the base charge runs to
		// completion.
		yield return StartCoroutine(base.DoCharge());
	}

	protected override IEnumerator DoSpecial() {	
		string comboName = specialCombo.name;
		rangerAnimation.Play(comboName);
		SoundManager.PlayVA("chargeSpecial");
		specialObj.SetActive(true);
		
		yield return new WaitForSeconds(0.6f);

		// Saved for every ranger, but restored below only for the local player's ranger.
		Vector3 oldOffset = gCamera.Offset;
		Quaternion oldRotation = gCamera.Rotation;
		if(IsMyRanger) {
			Vector3 startPos = Position;
			Vector3 camEndPos = startPos;
			camEndPos += Forward * 15f;
			camEndPos.y += 10f;
			
			Vector3 offset = camEndPos - startPos;
			gCamera.Set(offset, Quaternion.LookRotation(-offset));
		}
		
		yield return new WaitForSeconds(0.5f);
		
		// The lists are taken after 1.1 seconds of windup (0.6 plus 0.5), so anything that entered
		// range during the windup is hit too.
		GameEntity[] enemies = gameManager.GetMeleeableEnemies(this);
		Destructible[] props = gameManager.GetActiveProps();
		
		foreach(GameEntity e in enemies) {
			specialCombo.ApplyTo(this, e.GetComponent<Damageable>());
		}
		
		foreach(Destructible prop in props)	{
			specialCombo.ApplyTo(this, prop.GetComponent<Damageable>());
		}
 
		yield return new WaitForSeconds(0.5f);
		
		specialObj.SetActive(false);

		if(IsMyRanger) {
			// Goes back to the view from before the special, then does a full camera Reset one
			// second later.
			gCamera.Set(oldOffset, oldRotation);
		}
		yield return new WaitForSeconds(1f);
		
		if(IsMyRanger) {
			gCamera.Reset();
		}
	}

	protected override void OnCombo(Combo c) {		
		base.OnCombo(c);

		if(rangerMode) {
			StartCoroutine(CDashAttack());
		}
	}


	private IEnumerator CDashAttack() {
		
		// Runs for as long as Attacking stays true. When the ranger has stopped, it is pushed
		// along its facing so it keeps advancing through the combo.
		while(Attacking) {
			MoveLookAt();
			
			if(Velocity == Vector3.zero) {
				Move(Forward);
			}
			yield return null;
		}
	}
	#endregion
}
