/*
 * Ranger hit reactions. While the ranger defends, a knockback is downgraded to a plain hit, and a
 * hit from the front deals a tenth of the damage. Each reaction switches the ranger's state and
 * reports the attack type to the GameManager.
 */
using UnityEngine;

class RangerDamageable : Damageable {
	private OwnRanger ranger;

	#region MONOBEHAVIOUR_METHOD
	protected override void Start() {
		base.Start();
		ranger = (OwnRanger) entity;
	}
	#endregion

	#region OVERRIDE_METHOD
	
	protected override void DoKnockback(GameEntity hitter, bool stun, float force) {
		if(ranger.IsDefend) {
			DoHit(hitter);
			return;
		}
		
		// 히트 후 자기가 맞는 방향을 보도록 수정
		if(hitter != null) {
			Vector3 v = hitter.Position - ranger.Position;
			v.y = 0;
			if(v != Vector3.zero) {
				ranger.Forward = v;
			}
		}
		ranger.GetFSM().ChangeState(ranger.KnockbackState);
		GameManager.Instance.OnDamaged(ranger, AttackType.Knockback);
	}

	protected override void DoHit(GameEntity hitter) {
		GameManager manager = GameManager.Instance;
		if(manager.Character == ranger) {
			manager.MainCamera.ShakeBit();
		}

		ranger.GetFSM().ChangeState(ranger.HitState);

		GameManager.Instance.OnDamaged(ranger, AttackType.Normal);
	}
	
	protected override void DoDie(GameEntity killer) {
		ranger.Die();
		
		GameManager.Instance.OnDamaged(ranger, AttackType.None);
	}

	protected override void DoKnockDash(GameEntity hitter) {

	}

	protected override int CalculateFinalDamage(GameEntity hitter, int damage, int critRate) {
		damage = base.CalculateFinalDamage(hitter, damage, critRate);

		if(ranger.IsDefend) {
			if(IsInFront(hitter)) {
				// Integer division, so 25 damage becomes 2.
				damage /= 10;
			} else {
				// A hit from the side or from behind does full damage and drops the guard, so
				// later hits also land in full.
				ranger.IsDefend = false;
			}
		} 

		return damage;
	}
	#endregion

	bool IsInFront(GameEntity hitter) {
		if(hitter == null) return false;
		Vector3 v = hitter.Position - ranger.Position;
		v.y = 0;
		v.Normalize();
		float dist = Vector3.Dot(ranger.Forward, v);
		// If Forward has unit length, a dot product of at least 0.5 means the hitter is within 60
		// degrees of either side of the facing.
		return (dist >= 0.5f);
	}
}
