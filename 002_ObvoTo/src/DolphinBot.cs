/*
 * Builds the dolphin-type bot: its stats come from its offsets through RangerBot.GetStatus, and it
 * has three combos that all use the head collider.
 */
using UnityEngine;
	
public class DolphinBot : RangerBot {
	private const int HP_OFFSET = 5;
	private const int ATK_OFFSET = 3;
	private const int DEF_OFFSET = 2;
	private const float SPD_OFFSET = 3;
	
	Combo[] normalCombos;
	Combo[] superCombos;
	
    protected override void Awake()
    {
        status = GetStatus(new Status(HP_OFFSET, 0, ATK_OFFSET, DEF_OFFSET, SPD_OFFSET));
        base.name = "Own Bot, Type: Dolphin";
        height = 3f;
        base.Awake();

        // This is a squared threshold, so 20 means melee range is about 4.5 units.
        meleeDistance = 20f;

        Collider bottomHead = entityTransform.Find("ArmaDolphin").Find("Base").Find("Body").Find("Head").GetComponent<Collider>();

        // With three slots, slot 0 leads to a random 0 or 1, and the knockback in slot 2 is
        // reachable only right after slot 1.
        normalCombos = new Combo[3];
		for (int i = 0; i < 2; i++) {
			normalCombos[i] = new Combo("Combo1", status.attack, AttackType.Normal, bottomHead, 0.7f, 0.8f);
		}
		normalCombos[2] = new Combo("Combo2", status.attack, AttackType.Knockback, bottomHead, 0.75f, 0.85f);
    }
    
    public override Combo[] GetCombos() {
		return normalCombos;
	}
}
