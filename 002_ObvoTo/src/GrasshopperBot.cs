/*
 * Builds the grasshopper-type bot. Two leg triggers share every combo, and its Run clip plays at
 * triple speed. Its despawn holds the bot's position for the first half of the SpawnOut clip
 * before sinking it.
 */
using System.Collections;
using UnityEngine;
	
public class GrasshopperBot : RangerBot {
	private const int HP_OFFSET = 3;
	private const int ATK_OFFSET = 4;
	private const int DEF_OFFSET = 1;
	private const float SPD_OFFSET = 2;
	
	Combo[] normalCombos;
	Combo[] superCombos;
	
    protected override void Awake()
    {
        status = GetStatus(new Status(HP_OFFSET, 0, ATK_OFFSET, DEF_OFFSET, SPD_OFFSET));
        base.name = "Own Bot, Type: Cricket";
        height = 4f;
        base.Awake();

        meleeDistance = 20f;

        Transform armatureLegs = entityTransform.Find("ArmaBelalang").Find("Base").Find("Body0").Find("BodyC");
		Collider legLeft1 = armatureLegs.Find("LegRR1").Find("LegRR2").Find("AttackTrigger").collider;
		Collider legLeft2 = armatureLegs.Find("LegRL1").Find("LegRL2").Find("AttackTrigger").collider;
		// Both triggers are passed together, so BotComboState switches them on and off as one.
		Collider[] colliders = new Collider[2] { legLeft1, legLeft2 };

        normalCombos = new Combo[3];
		for (int i = 0; i < 2; i++) {
			normalCombos[i] = new Combo("Combo1", status.attack, AttackType.Normal, colliders, 1.1f, 1.3f);
		}
		// The knockback slot deals (int)(1.5 * attack); with three slots it is reachable only
		// right after slot 1.
		normalCombos[2] = new Combo("Combo2", (int)(1.5f * status.attack), AttackType.Knockback, colliders, 0.9f, 1.125f);

        BotAnimation["Run"].speed = 3f;
    }
	
	public override Combo[] GetCombos() {
		return normalCombos;
	}
	
	protected override IEnumerator SpawnOut(float targetY) {
        Vector3 pos = Position;

        float dur = botAnimation["SpawnOut"].length;
        float hdur = dur * 0.5f;

        botAnimation.Play("SpawnOut");

        // Polls the clip time each frame until it passes the halfway mark.
        while (botAnimation["SpawnOut"].time < hdur) {
            yield return null;
        }

        float elapsedTime = 0f;
        // The rate uses the time actually left: a 2 s clip checked at 1.02 s gives mod = 1/0.98,
        // so r reaches 1 as the clip ends.
        float mod = 1f / (dur - botAnimation["SpawnOut"].time);
        while (botAnimation.isPlaying) {
            yield return null;
            elapsedTime += Time.deltaTime;
            float r = elapsedTime * mod;
            // Lerps from the already-moved height, so the drop eases out toward targetY.
            pos.y = Mathf.Lerp(pos.y, targetY, r);
            Position = pos;
        }
	}
}
