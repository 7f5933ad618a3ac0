/*
 * Builds the dog-type bot: its stat offsets go through RangerBot.GetStatus, three attack triggers
 * are found in the armature, and four combos are stored for BotComboState.
 */
using UnityEngine;

public class DogBot: RangerBot {
	private const int HP_OFFSET = 4;
	private const int ATK_OFFSET = 2;
	private const int DEF_OFFSET = 3;
	private const float SPD_OFFSET = 5;
	
	Combo[] normalCombos;
	Combo[] superCombos;
	
    protected override void Awake()
    {
        status = GetStatus(new Status(HP_OFFSET, 0, ATK_OFFSET, DEF_OFFSET, SPD_OFFSET));
        base.name = "Own Bot, Type: Dog";
        height = 4f;
        base.Awake();

        // This is a squared threshold, so 20 means melee range is about 4.5 units.
        meleeDistance = 20f;

        Transform armatureBottom = entityTransform.Find("ArmaDogi").Find("Base").Find("Body0").Find("BodyFront");
		Collider bottomLeg1 = armatureBottom.Find("JLegFR").Find("LegFR1").Find("KneeFR").Find("LegFR2").Find("AttackTrigger").collider;
		Collider bottomLeg2 = armatureBottom.Find("JLegFL").Find("LegFL1").Find("KneeFL").Find("LegFL2").Find("AttackTrigger").collider;
		Collider bottomNeck = armatureBottom.Find("JNeck").Find("Neck").Find("JHead").Find("Head").Find("AttackTrigger").collider;

		// Slots 0 and 1 are Combo1 at base attack, slot 2 uses the neck trigger at 1.5 times
		// attack, and slot 3 is a knockback at double attack. With an attack of 140 these deal
		// 140, (int)(1.5 * 140) = 210 and 280. Slot 3 is reachable only right after slot 2.
		normalCombos = new Combo[4];
		for (int i = 0; i < 2; i++) {
			normalCombos[i] = new Combo("Combo1", status.attack, AttackType.Normal, bottomLeg1, 0.3f, 0.542f);
		}
		normalCombos[2] = new Combo("Combo2", (int)(1.5f * status.attack), AttackType.Normal, bottomNeck, 0.5f, 0.75f);
		normalCombos[3] = new Combo("Combo3", 2 * status.attack, AttackType.Knockback, bottomLeg2, 0.5f, 0.75f);
    }
    
    public override Combo[] GetCombos() {
		return normalCombos;
	}
}
