/*
 * Makes a fast melee enemy with one attack combo and fixed drops.
 */
using UnityEngine;

public class BoredCat : Enemy {
    private const int EXP = 3;
    private const float HP_MOD = 0.5f;
    private const float ATK_MOD = 1f;
    private const float DEF_MOD = 0.5f;
    private const float SPD_MOD = 2f;

    private Combo[] chainCombos;

    protected override void Awake() {
        status = Enemy.GetStatus(HP_MOD, ATK_MOD, DEF_MOD, SPD_MOD);
        Experience = EXP;
        Type = EnemyType.BoredCat;
        KnockDashType = Enemy.KnockDash.Strong;

        // Both values are squared: sight 400 is 20 units, and melee 6 is about 2.45 units.
        sqSightRadius = 400f;
        meleeSqDistance = 6f;
        
        base.Awake();

        // The only combo; its collider comes from a fixed child path, and a missing child makes
        // Awake throw.
        chainCombos = new Combo[] {
            new Combo("Attack", status.attack, AttackType.Normal,
                entityTransform.Find("ArmaDeKucing").Find("Base").Find("Body0").Find("Body2").Find("Front").Find("EAttackTrigger").collider,
                0.167f, 0.38f)
        };

        AddDropItem(CrystalColor.Red, 5, 50);
        AddDropItem(CrystalColor.Orange, 2, 20);
        AddDropItem(CrystalColor.Yellow, 1, 20);
        AddDropItem(ItemType.Coin, 1, 1);
        SetDropBall(20, 5, 0);
    }

    internal override Combo[] GetCombos() {
        return chainCombos;
    }
}
