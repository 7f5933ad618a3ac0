/*
 * Keeps a two-device versus match in step by turning local ranger actions into short text messages
 * sent through btManager, and by applying received messages to the opponent ranger. A message is
 * an integer action code, optionally followed by '#' and '|'-separated extras, with each vector
 * written as three ';'-separated invariant-culture floats. The client device turns off automatic
 * spawning, and the server broadcasts each box, ammo and weapon it spawns so the client can
 * recreate it. Damage travels as a player number plus resulting health, which the receiver applies
 * a frame later in CSyncHit. Text that fails to parse is kept and joined in front of the next
 * received message.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;
using ObvoTo.Networking.Bluetooth;
using ObvoTo.GoogleSDK;
using System;
using System.Globalization;

/// <summary>
/// A message that will be sent between two devices.
/// The message will consit of 2 parts
/// 1) Action code.
/// Action code is the code of action destcribing what the opponent player have done to his ranger.
/// 2) Extra informations.
/// Some instructions will send some extra messages along with the action code.
/// For instance, when moving, the code will also send ranger's position, movement, and forward direction.
/// Refence )
///		'MOVE', 'ATTACK', 'JUMP', 'DASH', 'SWITCH', 'AUTO_AIM', 'DAMAGE' ... etc.
///		
/// </summary>

internal class VersusGameplay : Gameplay
{
	/// <summary>
	/// The code is the first '#' part of every message; codes without extras (ATTACK, JUMP, DASH,
	/// SWITCH, DEFEND, EXITDEFEND, HENSHIN, WEAPON_BROKEN) go out as the bare number from
	/// GetMessage's default branch.
	/// </summary>
	private const int MOVE = 1, ATTACK = 2, JUMP = 3, DASH = 4, SWITCH = 5, AUTO_AIM = 6, AIM = 7, DAMAGE = 8,
		DEFEND = 9, EXITDEFEND = 10, HENSHIN = 100, SPECIAL = 200,
		BOX_SPAWNED = 1000, AMMO_SPAWNED = 2000, WEAPON_SPAWNED = 3000, WEAPON_BROKEN = 3100, ITEM_USED = 4000;
	/// <summary>
	/// Invariant-culture floats use '.' for decimals, so none of these separators can appear inside
	/// a number.
	/// </summary>
	private const char PARTS_SEPARATOR = '#', EXTRAS_SEPARATOR = '|', VECTOR3_SEPARATOR = ';';

	/// <summary>
	/// Ranger driven by received messages; activeRanger is the one controlled on this device.
	/// </summary>
	private OwnRanger opponent;
	/// <summary>
	/// Chooses this device's spawn slot and maps the absolute player numbers 0 and 1 used in DAMAGE
	/// messages.
	/// </summary>
	private bool isPlayer1;
	private bool isServer;
	private BluetoothManager btManager;

	/// <summary>
	/// Set together with corruptedMessage through the CorruptedMessage setter and consumed on the
	/// next OnConnectionMessage call.
	/// </summary>
	private bool msgCorrupted = false;
	private string corruptedMessage;

	/// <summary>
	/// Separator arrays are built once and reused by every Split call.
	/// </summary>
	private readonly char[] partSplitter = new char[] { PARTS_SEPARATOR };
	private readonly char[] extraSplitter = new char[] { EXTRAS_SEPARATOR };
	private readonly char[] vector3Splitter = new char[] { VECTOR3_SEPARATOR };

	public VersusGameplay( RangerType myRanger, RangerType opponentRanger) : base(GameLevel.GetEmptyLevel( new RangerType[] { myRanger },
		true, true, GameMode.Versus, 6))
	{
		// Both flags are read once here, so the device roles stay fixed for the match.
		isServer = GameManager.IsServer;
		isPlayer1 = GameManager.IsPlayer1;
		if (!isServer)
		{
			autoSpawnAmmo = false;
			autoSpawnBox = false;
			autoSpawnWeapon = false;
		}
		// Mostly for the server device... to put some wooden boxes around the map.
		// But I will load the vs-version of the prefab but it must have same function as the default one.
		boxPrefab = Resources.Load<GameObject>( "Prefabs/Prop/VersusWoodenBox");

		// Uses activeRanger and rangerSpawnPos from the base level, so it runs after base
		// construction and before the listeners below are attached.
		SpawnPlayers(opponentRanger);

		btManager = GameObject.FindObjectOfType<BluetoothManager>();
		// Registers the game manager's object name and the method name that received messages are
		// delivered to.
		btManager.SetCallbackName(gameManager.name, "OnConnectionMessage");

		// Listeners
		activeRanger.OnWeaponSwapped += OnWeaponSwapped;
		activeRanger.OnAutoAimChanged += OnAutoAim;
		Inventory.Instance.RecoveryItemUsed += OnItemUsed;

	}

	public override bool LastEnemy
	{
		get
		{
			// Update to true otherwise there will be no Timer text !
			return true;
		}
	}

	private void SpawnPlayers( RangerType opponentRanger)
	{
		// InitMyRanger is false only while the opponent is created and set back to true
		// afterwards, so later CreateRanger calls see true again.
		OwnRanger.InitMyRanger = false;
		GameObject oppRangerObj = CreateRanger(opponentRanger);

		OwnRanger ranger = oppRangerObj.GetComponent<OwnRanger>();
		ranger.transform.parent = rangerParent;

		// Set layer to "OpponentDamageable" for the opponent..
		oppRangerObj.layer = LayerMask.NameToLayer("OpponentDamageable");
		// Passing true includes inactive children, so every Damager in the opponent gets the
		// opponent layer.
		Damager[] dmgs = oppRangerObj.GetComponentsInChildren<Damager>(true);
		foreach (Damager d in dmgs)
		{
			d.gameObject.layer = LayerMask.NameToLayer("OpponentDamager");
		}

		if (!AllowPunch && AllowGun)
		{
			// Add some ammo for the ranger... 20 Bullets is not enough for fighting between players.
			ranger.AddAmmo(20);
		}

		opponent = ranger;

		OwnRanger.InitMyRanger = true;

		// Set initial pos........
		Vector3 myRangerPos, oppRangerPos;
		// Player 1 takes slot 0 and the other device slot 1, so both devices place the two rangers
		// at the same spots.
		if( isPlayer1)
		{
			myRangerPos = rangerSpawnPos[0];
			oppRangerPos = rangerSpawnPos[1];
		}
		else
		{
			myRangerPos = rangerSpawnPos[1];
			oppRangerPos = rangerSpawnPos[0];
		}
		activeRanger.Position = myRangerPos;
		opponent.Position = oppRangerPos;
		opponent.Forward = Vector3.back;


		// For some reason, OwnRanger's IsBlocked function uses non-modified capsule's radius...
		// Otherwise, the opponent can't move the ranger at all.
		activeRanger.CharController.radius = 1.0f;
		opponent.CharController.radius = 1.0f;
	}

	protected override string GetMissionText()
	{
		return "- Defeat your opponent";
	}

	public override void NotifyRangerDead(OwnRanger r)
	{
		// Set for either outcome; the win counter below is raised only when the opponent died,
		// while the event is logged in both cases with the current count.
		VersusMenu.FinishBattle = true;

		if (r == activeRanger)
			OnLose();
		else
		{
			OnWin();

            if (!PersonalManager.Instance.hasBattle(VersusMenu.deviceUniqueID))
			{
			}

			PersonalManager.Instance.WinBattleBluetooth++;
		}

		GA.LogEvent("Bluetooth", "TotWinBattle", PersonalManager.Instance.WinBattleBluetooth);
	}

	public override OwnRanger GetClosestOpponentPlayer( OwnRanger caller, Vector3 pos)
	{
		// With just two rangers, the nearest opponent is simply the other one if it is alive; pos
		// is not used and null is returned when that ranger has no health.
		OwnRanger opp = caller.IsMyRanger ? opponent : activeRanger;

		if( opp.Health > 0)
			return opp;

		return null;
	}

	public override OwnRanger GetClosestPlayer( Vector3 pos)
	{
		OwnRanger closest = null;

		// Ties in distance keep activeRanger, since the comparison below is strict.
		if (activeRanger.Health > 0)
			closest = activeRanger;

		if( opponent.Health > 0)
		{
			if( closest == null)
				closest = opponent;
			else
			{
				if( GameUtil.GetSqDistance( opponent.Position, pos) < GameUtil.GetSqDistance( closest.Position, pos))
					closest = opponent;
			}
		}

		return closest;
	}

	public override TargetInfo GetClosestRanger( Vector3 pos, float sqRadius)
	{
		GameEntity closest = null;
		// Stays as the sentinel distance, with closest left null, when no living ranger is within
		// sqRadius.
		float sqDistance = 100000f;
		float tmpSqDistance;

		OwnRanger tmpRanger = GetClosestPlayer(pos);
		if( tmpRanger != null)
		{
			tmpSqDistance = GameUtil.GetSqDistance( pos, tmpRanger.Position);
			if (tmpSqDistance <= sqRadius)
			{
				closest = tmpRanger;
				sqDistance = tmpSqDistance;
			}
		}

		return new TargetInfo( closest, sqDistance);
	}

	public override TargetInfo GetClosestEnemy( GameEntity entity, float sqRadius)
	{
		Vector3 entPos = entity.Position;

		// Starts from the base overload's result for the position and replaces it with the other
		// ranger when that ranger is alive, strictly inside sqRadius and strictly nearer.
		TargetInfo ret = GetClosestEnemy( entPos, sqRadius);

		OwnRanger other = entity == activeRanger ? opponent : activeRanger;

		if( other.Health > 0)
		{
			Vector3 otherPos = other.Position;
			float sqDistanceOther = GameUtil.GetSqDistance(entPos, otherPos);
			if (sqDistanceOther < sqRadius && sqDistanceOther < ret.sqDistance)
				ret = new TargetInfo(other, sqDistanceOther);
		}

		return ret;
	}

	public override TargetInfo GetClosestEnemyForward( GameEntity entity, float sqRadius)
	{
		Vector3 entPos = entity.Position, forward = entity.Forward;

		TargetInfo ret = GetClosestEnemyForward( entPos, sqRadius, forward);

		OwnRanger other = entity == activeRanger ? opponent : activeRanger;
		if( other.Health > 0)
		{
			Vector3 otherPos = other.Position;
			float otherSqDist = GameUtil.GetSqDistance( entPos, otherPos);
			// Same rule as GetClosestEnemy, plus the other ranger must pass IsForward along the
			// entity's facing.
			if( otherSqDist < sqRadius && otherSqDist < ret.sqDistance && IsForward(entPos, otherPos, forward))
				ret = new TargetInfo( other, otherSqDist);
		}

		return ret;
	}

	public override GameEntity[] GetMeleeableEnemies( OwnRanger caller)
	{
		GameEntity[] arr1 = GetMeleeableEnemies();

		OwnRanger target;
		if( caller.IsMyRanger)
			target = opponent;
		else
			target = activeRanger;

		GameEntity[] arr2;
		// A living target is appended to a new array one element longer; otherwise the base array
		// is returned as is.
		if( target.Health > 0)
		{
			int len = arr1.Length;
			arr2 = new GameEntity[len + 1];
			Array.Copy(arr1, 0, arr2, 0, len);
			arr2[len] = target;
		}
		else
		{
			arr2 = arr1;
		}

		return arr2;
	}

	protected override WoodenBox SpawnBox( Vector3 pos)
	{
		WoodenBox box = base.SpawnBox(pos);

		// Only the server picks the drop and broadcasts it; the client reaches this override
		// through the private SpawnBox overload and gets its drop from the message.
		if( isServer && box != null)
		{
			// Distribute items so that both of the player can get same resrouces...
			int rand = UnityEngine.Random.Range(0, 3);
			// Random.Range with ints excludes its upper bound, and EXITDEFEND is 10 here: rand 0
			// gives item 5 with 3 to 9 items, rand 2 gives item 7 with 1 to 7 items.
			ItemType toDropType = (ItemType)(5 + rand);
			int toDropCount = UnityEngine.Random.Range(3 - rand, EXITDEFEND - rand);

			// Kind of waste of resource... but I should do this..!
			QuestWoodenBox qBox = (QuestWoodenBox)box;
			qBox.SetDropItem(toDropType, toDropCount);

			// Sent as "1000#type|count|x;y;z" and read back in the BOX_SPAWNED case.
			Send(BOX_SPAWNED + "" + PARTS_SEPARATOR + ((int)toDropType) + "" + EXTRAS_SEPARATOR + toDropCount + "" + EXTRAS_SEPARATOR + GetVector3String(pos));
		}

		return box;
	}

	protected override Collectible SpawnAmmo( Vector3 pos)
	{
		// There maybe a situation that... since the server gives more actions to the client, the server can be somewhat lag behind...
		Collectible item = base.SpawnAmmo(pos);

		if( isServer)
		{
			// The ammo value is sent along so the client's copy gets the same Value through the
			// private SpawnAmmo overload.
			Send(AMMO_SPAWNED + "" + PARTS_SEPARATOR + item.Value + "" + EXTRAS_SEPARATOR + GetVector3String(pos));
		}
		
		return item;
	}

	protected override void SpawnWeapon( ItemType weaponType, Vector3 pos)
	{
		base.SpawnWeapon( weaponType, pos);

		if( isServer)
		{
			Send(WEAPON_SPAWNED + "" + PARTS_SEPARATOR + ((int)weaponType) + "" + EXTRAS_SEPARATOR + GetVector3String(pos));
		}
	}

	private void SpawnBox( ItemType dropType, int dropCount, Vector3 pos)
	{
		// On the client isServer is false, so the override called here does not broadcast again.
		WoodenBox box = SpawnBox(pos);
		if( box != null)
		{
			QuestWoodenBox qBox = (QuestWoodenBox)box;
			qBox.SetDropItem(dropType, dropCount);
		}
	}

	private void SpawnAmmo( int value, Vector3 pos)
	{
		Collectible item = SpawnAmmo(pos);
		item.Value = value;
	}

	// To avoid localization problem.
	private string GetString( float x)
	{
		return x.ToString( CultureInfo.InvariantCulture);
	}

	private float GetFloat( string s)
	{
		return float.Parse( s, CultureInfo.InvariantCulture);
	}

	private string GetVector3String( Vector3 v)
	{
		return GetString(v.x) + "" + VECTOR3_SEPARATOR + GetString(v.y) + "" + VECTOR3_SEPARATOR + GetString(v.z);
	}

	private Vector3 GetVector3( string vector3String)
	{
		// Fewer than three parts or a bad float throws; every caller catches that and stores the
		// message as corrupted.
		string[] vectorStrings = vector3String.Split(vector3Splitter);

		return new Vector3(GetFloat(vectorStrings[0]), GetFloat(vectorStrings[1]), GetFloat(vectorStrings[2]));
	}

	/// <summary>
	/// Builds a message from the local ranger's state at the moment of the call.
	/// </summary>
	private string GetMessage( int actionCode)
	{
		switch( actionCode)
		{
		case MOVE:
			string position = GetVector3String( activeRanger.Position);
			string movement = GetVector3String( activeRanger.Controller.Movement);
			string forward = GetVector3String( activeRanger.Forward);

			// For example a ranger at (1.5, 0, 2) moving and facing (0, 0, 1) gives
			// "1#1.5;0;2|0;0;1|0;0;1".
			return MOVE + "" + PARTS_SEPARATOR + position + EXTRAS_SEPARATOR + movement + EXTRAS_SEPARATOR + forward;

		case AIM:
			string direction = GetVector3String( activeRanger.AimDirection);
			return AIM + "" + PARTS_SEPARATOR + direction;

		case AUTO_AIM:
			// The receiver treats any value above zero as enabled.
			return AUTO_AIM + "" + PARTS_SEPARATOR + ( activeRanger.AutoAim ? "1" : "0");

		default:
			return actionCode.ToString();
		}
	}

	internal void OnMove()
	{
		SendToOpponent( GetMessage( MOVE));
	}

	internal void OnAttack()
	{
		// Melee sends ATTACK here and gun attacks send it from OnShoot, so each attack sends
		// ATTACK once; the receiver just raises the opponent's Attack flag.
		if (!activeRanger.UsingGun)
		{
			// Melee...
			SendToOpponent( GetMessage( ATTACK));
		}
	}

	internal void OnShoot()
	{
		if( activeRanger.UsingGun)
		{
			SendToOpponent( GetMessage( ATTACK));
		}
	}

	internal void OnJump()
	{
		SendToOpponent( GetMessage( JUMP));
	}

	internal void OnDash()
	{
		SendToOpponent( GetMessage( DASH));
	}

	internal void OnDefend()
	{
		SendToOpponent( GetMessage( DEFEND));
	}

	internal void OnExitDefend()
	{
		SendToOpponent( GetMessage( EXITDEFEND));
	}

	internal void OnAimUpdated()
	{
		SendToOpponent( GetMessage( AIM));
	}

	private void OnWeaponSwapped( bool usingGun)
	{
		SendToOpponent( GetMessage( SWITCH));
	}

	private void OnAutoAim( bool autoAim)
	{
		SendToOpponent( GetMessage( AUTO_AIM));
	}

	private void OnItemUsed( ItemType type, int val)
	{
		// Sent as "4000#type|value"; the receiver applies only ranger-item types.
		SendToOpponent( ITEM_USED + "" + PARTS_SEPARATOR + (int)type + "" + EXTRAS_SEPARATOR + val);
	}

	internal void OnDamaged( OwnRanger ranger, AttackType attackType)
	{
		// CSyncHit sets Synchronizing around its own damage call, so health corrected from a
		// received message is not reported back.
		if (!ranger.Synchronizing)
		{

			int health = ranger.Health;
			int attack = (int)attackType;

			// The number is absolute, with 0 meaning player 1's ranger on both devices: on player
			// 2's device, damage to its own ranger sends 1.
			int playerNum;
			if( ranger.IsMyRanger)
			{
				if (isPlayer1)
					playerNum = 0;
				else
					playerNum = 1;
			}
			else
			{
				if( isPlayer1)
					playerNum = 1;
				else
					playerNum = 0;
			}

			Send( DAMAGE + "" + PARTS_SEPARATOR + playerNum + "" + EXTRAS_SEPARATOR + health + "" + EXTRAS_SEPARATOR + attack);
		}
	}

	internal void OnHenshinAction()
	{
		SendToOpponent( GetMessage( HENSHIN));
	}

	internal void OnWeaponBroken()
	{
		SendToOpponent( GetMessage( WEAPON_BROKEN));
	}

	internal void OnDisabled()
	{
		string position = GetVector3String( activeRanger.Position);
		string movement = GetVector3String( Vector3.zero);
		string forward = GetVector3String( activeRanger.Forward);

		// Same layout as a MOVE message but with zero movement, so the opponent's copy stops where
		// this ranger stands.
		SendToOpponent( MOVE + "" + PARTS_SEPARATOR + position + EXTRAS_SEPARATOR + movement + EXTRAS_SEPARATOR + forward);
	}

	private void SendToOpponent( string message)
	{
		Send(message);
	}

	private void Send( string message)
	{
		btManager.Send(message);
	}

	private string CorruptedMessage
	{
		set
		{
			corruptedMessage = value;
			msgCorrupted = true;
		}
	}

	/// <summary>
	/// Waits one frame, then sets health by the difference, e.g. current 80 and target 65 gives
	/// AddHealth(-15), and plays a zero-damage hit for the reaction.
	/// </summary>
	private IEnumerator CSyncHit( OwnRanger ranger, int targetHealth, OwnRanger hitter, AttackType attackType)
	{
		// There must be a difference between ranger's health, of course.
		// Otherwise, the opponent can get the information before this device get updated status.
		// So I make this function to enforce the opponent to send the syncronization.

		yield return null;

		int currHealth = ranger.Health;
		if( currHealth != targetHealth)
		{
			ranger.Synchronizing = true;
			ranger.AddHealth(targetHealth - currHealth);
			// Doesn't make damage sound, and... damage action will be played if the target is in hit action.
			ranger.GetComponent<Damageable>().ApplyDamage(hitter, 0, attackType, 0, false, 0f);
			ranger.Synchronizing = false;
		}
	}

	private void StopConnection()
	{
		if( btManager != null)
		{
			btManager.StopScanDevices();
			btManager.StopConnection();

			// Bluetooth is switched off only if enabled, before the manager is disposed.
			if( btManager.IsEnabled)
			{
				btManager.DisableBluetooth();
			}

			btManager.Dispose();
		}
	}

	override public void OnDestroy()
	{
		base.OnDestroy();

		StopConnection();

		if( activeRanger != null)
		{
			activeRanger.OnWeaponSwapped -= OnWeaponSwapped;
			activeRanger.OnAutoAimChanged -= OnAutoAim;
		}
		Inventory.Instance.RecoveryItemUsed -= OnItemUsed;
	}

	/// <summary>
	/// A callback called from BluetoothManager.
	/// </summary>
	/// <param name="msg">message sent from another device</param>
	internal void OnConnectionMessage(string msg)
	{
		// The stored fragment and the new text are parsed together first; if that parse stores no
		// new corruption, the new text has been used and the method returns.
		if( msgCorrupted)
		{
			// If message is corrupted then just add message in front of it and return...
			string prefix = corruptedMessage;
			corruptedMessage = null;
			msgCorrupted = false;
			OnConnectionMessage(prefix + msg);
			if( !msgCorrupted)
				return;
			// The joined text still did not parse, so the old fragment is dropped and the new
			// message is parsed on its own.
			corruptedMessage = null;
			msgCorrupted = false;
		}

		string[] parts = msg.Split( partSplitter);

		int code;
		// A first part that is not an integer falls through to the text check at the end, such as
		// the disconnect notice.
		if( int.TryParse( parts[0], out code))
		{
			switch( code)
			{
			case ATTACK:
				// Simple actions just raise input flags on the opponent's controller for its own
				// update to act on.
				opponent.Controller.Attack = true;
				break;

			case JUMP:
				opponent.Controller.Jump = true;
				break;
			
			case DASH:
				opponent.Controller.Dash = true;
				break;

			case DEFEND:
				opponent.Controller.Defend = true;
				break;

			case EXITDEFEND:
				opponent.Controller.Defend = false;
				break;

			case MOVE:
				try
				{
					// A missing part or vector throws inside the try and marks the message
					// corrupted, leaving the opponent unchanged.
					string[] extraInfo = parts[1].Split(extraSplitter);

					Vector3 pos = GetVector3(extraInfo[0]);
					Vector3 movement = GetVector3(extraInfo[1]);
					Vector3 toLook = GetVector3(extraInfo[2]);

					opponent.Position = pos;
					opponent.Controller.Movement = movement;
					opponent.LookAt(toLook);
				}
				catch (System.Exception)
				{
					CorruptedMessage = msg;
				}
				break;

			case SWITCH:
				opponent.SwapWeapon();
				break;

			case AUTO_AIM:
				int autoAimValue;
				if( parts.Length < 2 || !int.TryParse(parts[1], out autoAimValue))
				{
					CorruptedMessage = msg;
					return;
				}
				bool autoAim = autoAimValue > 0;
				opponent.AutoAim = autoAim;
				break;

			case AIM:
				Vector3 aimDirection;
				try
				{
					aimDirection = GetVector3(parts[1]);
				}
				catch (System.Exception)
				{
					CorruptedMessage = msg;
					return;
				}
					
				opponent.AimDirection = aimDirection;
				break;

			case DAMAGE:
				if( parts.Length < 2)
				{
					CorruptedMessage = msg;
					return;
				}
				string[] extra = parts[1].Split(extraSplitter);
				if (extra.Length < 3)
				{
					CorruptedMessage = msg;
					return;
				}

				OwnRanger ranger;

				int playerNum, targetHealth;
				if (!int.TryParse(extra[0], out playerNum) || !int.TryParse(extra[1], out targetHealth))
				{
					CorruptedMessage = msg;
					return;
				}
				// Player numbers are absolute, so each device maps 0 to player 1's ranger
				// whichever side it is on.
				if (playerNum == 0)
				{
					// I was the player1
					if (isPlayer1)
						ranger = activeRanger;
					else
						ranger = opponent;
				}
				else
				{
					// I was the player2
					if (isPlayer1)
						ranger = opponent;
					else
						ranger = activeRanger;
				}

				int currHealth = ranger.Health;

				// Nothing happens when health already matches, and a target of zero kills the
				// ranger at once instead of starting the coroutine.
				if( targetHealth != currHealth)
				{
					if (targetHealth == 0)
					{
						ranger.Die();
					}
					else
					{
						OwnRanger hitter;
						if (ranger == activeRanger)
							hitter = opponent;
						else
							hitter = activeRanger;

						int attackCode;
						// The attack code is parsed only when a hit has to be replayed.
						if (!int.TryParse(extra[2], out attackCode))
						{
							CorruptedMessage = msg;
							return;
						}
						AttackType attackType = (AttackType)attackCode;

						StartCoroutine(CSyncHit(ranger, targetHealth, hitter, attackType));
					}
				}
				break;

			case HENSHIN:
				// Outside ranger mode, special points are filled to the maximum before the
				// opponent's henshin action runs.
				if( !opponent.RangerMode)
				{
					opponent.SpecialPoint = opponent.Stat.maxSP;
				}
				opponent.DoHenshinAction();
				break;

			case BOX_SPAWNED:
				if( parts.Length < 2)
				{
					CorruptedMessage = msg;
					return;
				}
				
				string[] spawnInfo = parts[1].Split(extraSplitter);

				ItemType dropType;
				int dropCount = 0;
				Vector3 spawnPosBox;

				try
				{
					// int.Parse throws on bad text, which is caught below and marks the message
					// corrupted.
					dropType = (ItemType)(int.Parse(spawnInfo[0]));
					dropCount = int.Parse(spawnInfo[1]);
					spawnPosBox = GetVector3(spawnInfo[2]);
				}
				catch (System.Exception)
				{
					CorruptedMessage = msg;
					return;
				}

				SpawnBox(dropType, dropCount, spawnPosBox);
				break;

			case AMMO_SPAWNED:
				if( parts.Length < 2)
				{
					CorruptedMessage = msg;
					return;
				}
				string[] ammoInfo = parts[1].Split(extraSplitter);

				int value = 0;
				Vector3 spawnPosAmmo;

				try
				{
					value = int.Parse(ammoInfo[0]);
					spawnPosAmmo = GetVector3(ammoInfo[1]);
				}
				catch (System.Exception)
				{
					CorruptedMessage = msg;
					return;
				}

				SpawnAmmo(value, spawnPosAmmo);
				break;

			case WEAPON_SPAWNED:
				if (parts.Length < 2)
				{
					CorruptedMessage = msg;
					return;
				}
				string[] weaponInfo = parts[1].Split(extraSplitter);

				ItemType type;
				Vector3 pos3;

				try
				{
					type = (ItemType)(int.Parse(weaponInfo[0]));
					pos3 = GetVector3(weaponInfo[1]);
				}
				catch (System.Exception)
				{
					CorruptedMessage = msg;
					return;
				}

				SpawnWeapon(type, pos3);
				break;

			case WEAPON_BROKEN:
				opponent.OnWeaponBroken();
				opponent.ResetWeapon();
				break;

			case ITEM_USED:
				if( parts.Length < 2)
				{
					CorruptedMessage = msg;
					return;
				}
				string[] types = parts[1].Split(extraSplitter);
				int itemCode;
				if( !int.TryParse(types[0], out itemCode))
				{
					CorruptedMessage = msg;
					return;
				}
				ItemType typeItem = (ItemType)itemCode;

				// Codes below RANGER_1 are ignored; RANGER_1 to RANGER_5 add health, up to
				// RANGER_8 add special points, and anything higher returns without effect.
				if( typeItem >= ItemType.RANGER_1)
				{
					// I considered that the item is for special points or hp, not recovery items, like bullet crystal or pick..

					int howMuch;
					if( types.Length < 2 || !int.TryParse(types[1], out howMuch))
					{
						CorruptedMessage = msg;
						return;
					}
					
					if( typeItem <= ItemType.RANGER_5)
					{
						opponent.AddHealth(howMuch);
					}
					else if( typeItem <= ItemType.RANGER_8)
					{
						opponent.SpecialPoint += howMuch;
					}
					else return;

					Vector3 hoverPos = new Vector3(0f, 5f, 0f);
					// The effect index is offset from StrawberryFX by the item's distance from
					// RANGER_1, e.g. RANGER_3 plays StrawberryFX + 2, with (0, 5, 0) passed as the
					// offset.
					Singleton<ParticleManager>.Instance.PlayFX(ParticleManager.FXType.StrawberryFX + ((int)typeItem - (int)ItemType.RANGER_1), opponent.transform, hoverPos);
				}
				break;
			}
		}
		else
		{
			// The disconnect text is handled only while a match is playing; it shows a message
			// that returns to the menu and counts as a win for this device.
			if( gameManager.Playing && msg.Equals("disconnected"))
			{
				UIManager.ShowMessage("Disconnected!", "Check your or your friend's bluetooth connection.", () => {
					gameManager.BackToMenu();
				});

				PersonalManager.Instance.WinBattleBluetooth++;
			}
		}

	}
}
