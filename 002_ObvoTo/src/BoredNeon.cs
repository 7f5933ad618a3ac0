/*
 * Defines a melee enemy with a ranged magic attack. Awake builds one melee combo and gives the
 * MagicParticle controller status.attack as its power. RangeAttack plays Electric to its end,
 * emits one magic particle, then returns to the Run clip. The range cooldown coroutine is
 * overridden to finish at once.
 */
using UnityEngine;
using System.Collections;

public class BoredNeon : EnemyRange {
    private const int EXP = 8;
    private const float HP_MOD = 1.0f, ATK_MOD = 2.0f, DEF_MOD = 0.7f, SPD_MOD = 0.8f;

    private ParticleController magic;
    private Combo[] chainCombos;

    public BoredNeon() { }

    protected override void Awake() {
        status = Enemy.GetStatus(BoredNeon.HP_MOD, BoredNeon.ATK_MOD,
            BoredNeon.DEF_MOD, BoredNeon.SPD_MOD);
        Experience = BoredNeon.EXP;
		
		Type = EnemyType.BoredNeon;
		KnockDashType = BoredNeon.KnockDash.Moderate;
		sqSightRadius = 400;
		meleeSqDistance = 8;
		rangeSqDistance = 100;
		rangeDelay = 2.0f;
		
		base.Awake();
		
		chainCombos = new Combo[] {
			new Combo("Attack", status.attack, AttackType.Normal,
				entityTransform.Find("ArmaDeNeon").Find("Base").Find("Body").Find("EAttackTrigger").collider, 0.45f, 0.625f)
		};

        magic = entityTransform.Find("MagicParticle").GetComponent<ParticleController>();
        // The shot's power is fixed here from the attack stat computed at Awake.
        magic.Power = status.attack;

        AddDropItem(CrystalColor.Red, 10, 50);
        AddDropItem(CrystalColor.Orange, 3, 20);
        AddDropItem(CrystalColor.Yellow, 1, 20);
        AddDropItem(ItemType.Coin, 1, 1);

        SetDropBall(0, 8, 0);
    }

    override internal Combo[] GetCombos() {
        return chainCombos;
    }

    protected override IEnumerator RangeAttack() {
        enemyAnimation.Play("Electric");
        while (enemyAnimation.isPlaying) {
            yield return null;
        }

        // Released only after Electric finishes, so the clip length delays the shot.
        magic.Emit(1);

        enemyAnimation.Play("Run");
    }

    protected override IEnumerator CStartRangeCooldown() {
        // Ends immediately, adding no cooldown wait of its own.
        yield break;
    }
}
