/*
 * Runs a bot's melee chain. Each combo plays its clip and turns its colliders on only inside its
 * damage window. A short chain window then follows, in which an Attack request queues the next
 * combo. The next slot is picked partly at random from the array returned by GetCombos. If the
 * target is gone or no request arrives, the state returns the bot to idle.
 */
using UnityEngine;

public class BotComboState : State<RangerBot> {
    /// <summary>
    /// Extra seconds after each clip during which an Attack request still chains the next combo.
    /// </summary>
    private const float CHAIN_COMBO_DELAY = 0.5f;
    /// <summary>
    /// Added once to the window after the final slot has played, which delays the restart from slot
    /// 0 by this much.
    /// </summary>
    private const float MAX_COMBO_DELAY = 0.3f;

    private Animation botAnimation;

    private float maxComboTime;
    private float comboTime;

    private Combo[] chainCombos;
    private Combo currCombo;
    private int nextComboIdx;
    private float elapsedTime;
    private bool chained;

    private Collider[] colliders;

    private bool damageEnded;

    /// <summary>
    /// This state holds per-bot fields, so RangerBot.Start creates one instance per bot rather than
    /// a shared Instance.
    /// </summary>
    public BotComboState(RangerBot bot) {
        
    }

    public void Enter(RangerBot bot) {
        botAnimation = bot.BotAnimation;
        chainCombos = bot.GetCombos();

        // Only horizontal speed is cleared; the vertical part is kept.
        Vector3 movement = bot.Velocity;
        movement.x = 0;
        movement.z = 0;
        bot.Velocity = movement;

        nextComboIdx = 0;
        elapsedTime = 0;
        // chained starts true so the first Execute launches slot 0 at once.
        chained = true;
    }

    public void Execute(RangerBot bot) {
        // elapsedTime is exactly 0 only on entry or after a chained restart, so this branch marks
        // the start of a new combo.
        if (chained && elapsedTime == 0) {
            
            TargetInfo target = bot.Target;
            GameEntity entity = target.entity;
			// The target is checked only as each combo starts, not during it.
			if (entity == null || entity.Health == 0) {
                bot.CurrentCombo = Combo.None;
				bot.GetFSM().ChangeState(BotIdleState.Instance);
                return;
			}
			
			Vector3 enemyDir = entity.Position - bot.Position;
			bot.LookAt(enemyDir);
            currCombo = chainCombos[nextComboIdx++];
            bot.CurrentCombo = currCombo;
            colliders = currCombo.colliders;

            string currState = currCombo.name;
            comboTime = botAnimation[currState].length;
            maxComboTime = comboTime + CHAIN_COMBO_DELAY;
            bot.Attacking = true;
            botAnimation.Play(currState);
            // Slot choice with four combos (last = 3): after slot 0 comes 1, after slot 1 a random
            // 0 to 2, after slot 2 a random 0 to 3; only slot 2 can lead into slot 3.
            int last = chainCombos.Length - 1;
            if (nextComboIdx == last - 1) {
                nextComboIdx = Random.Range(0, last);
            } else if (nextComboIdx == last) {
                nextComboIdx = Random.Range(0, chainCombos.Length);
            }
            damageEnded = false;
            chained = false;
        } else if (elapsedTime < comboTime) {
            elapsedTime += Time.deltaTime;
            if (!damageEnded) {
                // Past endDamage the colliders go off once and stay off; between startDamage and
                // endDamage they are switched on every frame.
                if (elapsedTime > currCombo.endDamage) {
                    damageEnded = true;
                    for (int i = 0; i < colliders.Length; i++) {
                        colliders[i].enabled = false;
                    }
                } else if (elapsedTime > currCombo.startDamage) {
                    for (int i = 0; i < colliders.Length; i++) {
                        colliders[i].enabled = true;
                    }
                }
            }
            if (elapsedTime >= comboTime) {
                // Covers a damage window that had not reached endDamage when the clip ended.
                if (!damageEnded) {
                    for (int i = 0; i < colliders.Length; i++) {
                        colliders[i].enabled = false;
                    }
                }
                bot.Attacking = false;
                botAnimation.Play("Idle");
            }
        } else if (elapsedTime < maxComboTime) {
            elapsedTime += Time.deltaTime;
            // The Attack flag is set by the controller and cleared in its FixedUpdate, so only a
            // request during this window chains.
            if (bot.Controller.Attack) {
                chained = true;
            }
            if (elapsedTime >= maxComboTime) {
                // nextComboIdx equals the array length only after the final slot played; see
                // MAX_COMBO_DELAY.
                if (nextComboIdx == chainCombos.Length) {
                    maxComboTime += MAX_COMBO_DELAY;
                    nextComboIdx = 0;
                } else if (chained) {
                    elapsedTime = 0;
                }
            }
        } else {
            bot.CurrentCombo = Combo.None;
            bot.GetFSM().ChangeState(BotIdleState.Instance);
        }
    }

    public void Exit(RangerBot bot) {
        if (colliders != null) {
            for (int i = 0; i < colliders.Length; i++) {
                colliders[i].enabled = false;
            }
        }

        bot.Attacking = false;
        botAnimation.Stop();
    }
}
