/*
 * Runs a tutorial enemy through a state machine that advances on each physics step, after any
 * upward velocity is cleared. Awake caches the Animation, Rigidbody and NavMeshAgent, halts the
 * agent and freezes the body, then builds the machine around a spawn state. Spawn stores the spawn
 * and exit points, activates the object, restarts that state and plays a sound and a vortex
 * effect.
 */
using UnityEngine.UI; 
using UnityEngine;

public class TutorialEnemy : GameEntity, ISpeaker {

		private Vector3 spawnPosition;
		private Vector3 exitPosition;
		
		public float Speed {
				get { return agent.speed;}
				set { agent.speed = value;}
		}
		
		protected Animation enemyAnimation;
		public Animation EnemyAnimation {
				get { return enemyAnimation; }
		}
		
		private NavMeshAgent agent;
		public NavMeshAgent Agent {
				get { return agent; }
		}
		
		private Rigidbody rigid;
		public Rigidbody Rigid {
			get { return rigid; }
			private set { rigid = value; }
		}
		
		private State<TutorialEnemy> spawnState;
		private StateMachine<TutorialEnemy> stateMachine;
		
		private GameManager gameManager;

		internal Vector3 SpawnPosition { get { return spawnPosition; } }
		internal Vector3 ExitPosition { get { return exitPosition; } }

		private Transform chatHUDTransform;
		public Transform ChatTransform { get { return chatHUDTransform; } }

		private bool isKinematic;
		/// <summary>
		/// This applies when the body is not kinematic: it may move only vertically, so gravity
		/// still pulls it down while rotation and horizontal drift stay locked.
		/// </summary>
		private RigidbodyConstraints nonKineConstraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;

		protected override void Awake() {

				enemyAnimation = GetComponent<Animation>();
				Rigid = GetComponent<Rigidbody>();
				agent = GetComponent<NavMeshAgent>();
				// This must come after the component lookups, because both calls dereference the
				// cached agent and rigidbody.
				StopAgent(true);
				IsKinematic = true;

				base.Awake();

				spawnState = new TutorialEnemySpawnState();

				chatHUDTransform = entityTransform.Find("ChatHUD");
			
				stateMachine = new StateMachine<TutorialEnemy>(this, spawnState);
				
				status.speed = 5;
        }

        #region Update
        void FixedUpdate() {
            //remove upward velocity
				Vector3 velocity = rigid.velocity;
				// Only upward velocity is cleared, so the body can still fall but is never pushed
				// up.
				if(velocity.y > 0f) {
						velocity.y = 0f;
						rigid.velocity = velocity;
				}

				stateMachine.Update();
        }
        #endregion

		public void Spawn(Vector3 spawnPos, Vector3 exitPos) {
				Forward = Vector3.back;
				spawnPosition = spawnPos;
				exitPosition = exitPos;
				entityObject.SetActive(true);
				stateMachine.ChangeState(spawnState);
				// Clearing PreviousState after the change drops whatever state ran before the
				// reset.
				stateMachine.PreviousState = null;

				SoundManager.PlaySFX("ESpawn", 1f);

				Vector3 fxPosition = spawnPosition;
				fxPosition.y += 0.1f;
				Singleton<ParticleManager>.Instance.PlayFX(ParticleManager.FXType.VortexHorizontal, fxPosition);
		}

		internal StateMachine<TutorialEnemy> GetFSM() {
				return stateMachine;
		}

		internal bool IsKinematic {
				get { return isKinematic; }
				set {
						isKinematic = value;
						rigid.useGravity = !isKinematic;
						if(isKinematic)
								rigid.constraints = RigidbodyConstraints.FreezeAll;
						else
								rigid.constraints = nonKineConstraints;
				}
		}

		internal void StopAgent(bool stopUpdates) {
				// Does nothing while the agent is disabled.
				if(agent.enabled)
						agent.Stop(stopUpdates);
		}
}
