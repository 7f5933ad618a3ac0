/*
 * Builds the bird-type bot: its stat offsets go through RangerBot.GetStatus, two attack colliders
 * are found in the armature, and a four-slot combo list is filled for BotComboState to read
 * through GetCombos.
 */
using UnityEngine;

public class BirdBot : RangerBot {
	private const int HP_OFFSET = 3;
	private const int ATK_OFFSET = 2;
	private const int DEF_OFFSET = 2;
	private const float SPD_OFFSET = 4;
	
	Combo[] normalCombos;
	Combo[] superCombos;
	
    protected override void Awake()
    {
        status = GetStatus(new Status(HP_OFFSET, 0, ATK_OFFSET, DEF_OFFSET, SPD_OFFSET));
        base.name = "Own Bot, Type: Bird";
        height = 8f;
        base.Awake();

        // meleeDistance is compared with a squared distance, so 20 means attacking from about 4.5
        // units away.
        meleeDistance = 20f;

        Transform armatureBottom = entityTransform.Find("ArmaBurung").Find("Base").Find("Body0");
		Collider bottomHead = armatureBottom.Find("Body1").Find("Neck").Find("Head").collider;
		Collider bottomLeg = armatureBottom.Find("Body2").Find("HipR").Find("JLegR").Find("LegR1").Find("KneeR").Find("LegR2").collider;

		// Slots 0 to 2 are the leg Combo1 and slot 3 is the head knockback Combo2; BotComboState
		// reaches the last slot only right after slot 2.
		normalCombos = new Combo[4];
		int last = normalCombos.Length - 1;
		for (int i = 0;i < last; i++) {
			normalCombos[i] = new Combo("Combo1", status.attack, AttackType.Normal, bottomLeg, 0.583f, 0.75f);
		}
		normalCombos[last] = new Combo("Combo2", status.attack, AttackType.Knockback, bottomHead, 0.5f, 0.8f);
    }
	
	public override Combo[] GetCombos() {
		return normalCombos;
	}
}
