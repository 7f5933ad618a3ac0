/*
 * Builds the frog-type bot. The single bottomTounge trigger serves all four combos, and its Run
 * clip plays at triple speed. Its despawn first replays the SpawnIn clip in place, then sinks the
 * bot while SpawnOut plays.
 */
using System.Collections;
using UnityEngine;

public class FrogBot : RangerBot {
	private const int HP_OFFSET = 4;
	private const int ATK_OFFSET = 5;
	private const int DEF_OFFSET = 4;
	private const float SPD_OFFSET = 1;
	
	Combo[] normalCombos;
	Combo[] superCombos;
	
    protected override void Awake()
    {
        status = GetStatus(new Status(HP_OFFSET, 0, ATK_OFFSET, DEF_OFFSET, SPD_OFFSET));
        base.name = "Own Bot, Type: Frog";
        height = 5f;
        base.Awake();

        meleeDistance = 20f;
        
        Collider bottomTounge = entityTransform.Find("ArmaKodok").Find("Base").Find("Body0").Find("Body1").Find("Neck").Find("Head").Find("Lidah1").Find("Lidah2").Find("AttackTrigger").collider;
        normalCombos = new Combo[4];
		for (int i = 0; i < 2; i++) {
			normalCombos[i] = new Combo("Combo1", status.attack, AttackType.Normal, bottomTounge, 0.625f, 0.917f);
		}
		normalCombos[2] = new Combo("Combo2", status.attack, AttackType.Normal, bottomTounge, 0.417f, 0.75f);
		// Slot 3 is the knockback at double attack; BotComboState reaches it only right after slot
		// 2.
		normalCombos[3] = new Combo("Combo3", (int)(2 * status.attack), AttackType.Knockback, bottomTounge, 0.8f, 1f);

        botAnimation["Run"].speed = 3.0f;
    }
	
	public override Combo[] GetCombos() {
		return normalCombos;
	}
	
	protected override IEnumerator SpawnOut(float targetY) {
        Vector3 pos = Position;
        botAnimation.Play("SpawnIn");
        // The bot does not move while SpawnIn finishes.
        while (botAnimation.isPlaying)
        {
            yield return null;
        }

        float mod = 1f / botAnimation["SpawnOut"].length;
        float elapsedTime = 0f;
        botAnimation.Play("SpawnOut");
        while (botAnimation.isPlaying) {
            yield return null;
            elapsedTime += Time.deltaTime;
            float r = elapsedTime * mod;
            // The lerp starts from the already-moved pos.y, so each frame covers fraction r of the
            // remaining drop. With a 1 s clip, at 0.5 s half of what remains is covered, and once
            // r reaches 1 the bot lands exactly on targetY.
            pos.y = Mathf.Lerp(pos.y, targetY, r);
            Position = pos;
        }
	}
}
