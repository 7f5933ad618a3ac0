/*
 * Drives a bot with its NavMeshAgent. Each frame it follows the character, runs to the current
 * target, or stops and requests an attack, switching between run and idle states as it goes. While
 * the agent crosses an off-mesh link, decisions pause until the bot lands. The link is then
 * completed and the agent is warped back onto the bot's position. No decision is made while the
 * bot is Busy.
 */
using UnityEngine;

class BotControllerAuto : BotController {

    private UnityEngine.NavMeshAgent controller;
    private RangerBot bot;
    private GameManager gameManager;

    private int lowerBoundSP;

    /// <summary>
    /// False from the moment the agent is on an off-mesh link until the bot is grounded again.
    /// </summary>
    private bool grounded = true;
    /// <summary>
    /// Set once FollowCharacter starts moving toward the character, and cleared when the bot comes
    /// within RANGER_DISTANCE.
    /// </summary>
    private bool following = false;

    public BotControllerAuto(RangerBot bot) : base(bot.GetFSM()) {
        this.bot = bot;
        controller = bot.Agent;
    }

    public override void Start() {
        gameManager = GameManager.Instance;

        controller.enabled = true;
        controller.speed = bot.Stat.speed;

        stateMachine.ChangeState(BotRunState.Instance);
    }

    public override void Stop() {
        controller.enabled = false;
    }

    protected override void UpdateController() {
        if (grounded) {
			
			if (controller.isOnOffMeshLink) {
				grounded = false;
			} else if (!bot.Busy) {
                // Squared distance from this bot to the ranger, as computed by GameManager.
                float sqDist = gameManager.GetActiveRangerSqDistance(bot.Position);
                if (following) {
                    if (sqDist < RangerBot.RANGER_DISTANCE) {
                        following = false;
                        State<RangerBot> state = BotIdleState.Instance;

                        bot.Agent.Stop(true);
                        stateMachine.ChangeState(state);
                    } else {
                        FollowCharacter(sqDist);
                    }

                } else {
                    TargetInfo target = bot.Target;
                    GameEntity entity = target.entity;
                    float sqDistance = target.sqDistance;
                    if (entity == null) {
                        if (sqDist > RangerBot.RANGER_DISTANCE) {
                            FollowCharacter(sqDist);
                        } else {
                            State<RangerBot> state = BotIdleState.Instance;
                            if (stateMachine.CurrentState != state) {
                                // Turns the bot around only on the step it first switches to idle.
                                bot.Forward = -bot.Forward;
                                stateMachine.ChangeState(state);
                                bot.Agent.Stop(true);
                            }
                        }
                    } else {
                        // A bot farther than MAX_SQDISTANCE (20 units) from the character, or a
                        // target beyond SIGHT_RANGE, sends the bot back to follow instead of
                        // fighting.
                        if (sqDist > RangerBot.MAX_SQDISTANCE || sqDistance > RangerBot.SIGHT_RANGE) {
                            FollowCharacter(sqDist);
                        } else {
                            // Squared-distance check: with meleeDistance 20, a target at 25 (5
                            // units) is chased, while one at 16 (4 units) is attacked.
                            bool checkDistance = sqDistance > bot.MeleeDistance;
                            if (checkDistance) {
                                State<RangerBot> state = BotRunState.Instance;
                                if (stateMachine.CurrentState != state) {
                                    stateMachine.ChangeState(state);
                                }

                                bot.Destination = entity.Position;
                            } else {
                                bot.Agent.Stop(true);
                                // BotIdleState reads this flag to enter the combo and
                                // BotComboState reads it to chain; it is cleared in the next
                                // FixedUpdate.
                                bot.Controller.Attack = true;
                            }
                        }
                    }
                }
			
            }
        } else if (bot.IsGrounded) {
			// After landing from a link, the link is completed and the agent is warped to where
			// the bot actually is before it resumes.
			grounded = true;
			movement = Vector3.zero;
			controller.CompleteOffMeshLink();
			controller.Warp(bot.Position);
			controller.Resume();
		}
    }

    private void FollowCharacter(float sqDist) {
        // Following only starts at a squared distance of 18 or more, so a call from a nearer bot
        // that is not yet following does nothing.
        if (following || sqDist >= 18f) {
            State<RangerBot> state = BotRunState.Instance;
            if (stateMachine.CurrentState != state) {
                stateMachine.ChangeState(state);
            }
            following = true;

            OwnRanger ranger = gameManager.Character;
            // Aims 4 units from the character on the bot's side: with the character at (0,0,0) and
            // the bot at (10,0,0), the destination is (4,0,0).
            Vector3 destination = ranger.Position + (bot.Position - ranger.Position).normalized * 4f;
            bot.Destination = destination;
        }
    }
}
