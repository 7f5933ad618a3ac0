/*
 * Tracks twenty in-game achievements and fifteen Google Play Games achievements, and keeps their
 * saved state in PersonalManager. Awake builds both tables, loads the saved state array and signs
 * in to Play Games. After a successful sign-in, and again on every scene load, each Play Games
 * predicate is checked and any that pass are reported as complete. Each scene load also stops the
 * previous checking coroutine. For battle, shop or personal-info scenes it then starts a new one
 * over a linked list of in-game indices, which polls once a second and drops entries as they
 * unlock. UI reads the table through GetAchievements and ClaimAchievement, and hears of unlocks
 * through OnNewAchievement.
 */
using UnityEngine;
using Social = UnityEngine.Social;
using System;
using System.Collections.Generic;

internal class AchievementManager : Singleton<AchievementManager> {
    
    /// <summary>
    /// Raised by CheckAchievement for each newly unlocked in-game achievement; Awake clears any
    /// earlier subscribers.
    /// </summary>
    public event Action<AchievementInfo> OnNewAchievement;
    
    GameManager gameManager;
    PersonalManager personalManager;
    
    /// <summary>
    /// Per-index state from PersonalManager, aligned with the achievements array: below zero is
    /// locked, zero is unlocked but unclaimed, above zero is claimed.
    /// </summary>
    int[] achievementStates;
    Achievement[] achievements;
    PlayServiceAchievement[] playServiceID;
    /// <summary>
    /// Callback handed to Social.ReportProgress; it is set to emptyMethod, so report results are
    /// ignored.
    /// </summary>
    Action<bool> achivementListener;
    
    void Awake() {
        instance = this;
        // The manager survives scene changes, so OnLevelWasLoaded fires for every scene.
        DontDestroyOnLoad(gameObject);
        
        name = "Achievement Manager";

        OnNewAchievement = null;
        // Runs before personalManager is assigned; this works because the lambdas read the field
        // only when they are invoked.
        InitAchievement();
        
        personalManager = PersonalManager.Instance;
        achievementStates = personalManager.GetAchievementStates();
        
        achivementListener = emptyMethod;
        
        GooglePlayGames.PlayGamesPlatform.Activate();

		// attempt to authenticate (sign in) the user
		PersonalManager.Instance.AskPlayService = false;
        // AskPlayService is cleared first and set to the sign-in result only when the callback
        // runs, so the Play Games checks stay off until sign-in succeeds.
        Social.localUser.Authenticate((bool success) => {
			// do some stuff once authentication completes
			PersonalManager.Instance.AskPlayService = success;

			if(success) {
                checkAllPlayServiceAchievement();
            }
        });
    }
    
    void checkAllPlayServiceAchievement() {
        // Does nothing unless sign-in succeeded.
        if(personalManager.AskPlayService) {
			for(int a = 0;a < playServiceID.Length;a++) {
				TryUnlockPlayServiceAchievement(a);
			}
		}
    }
    
    /// <summary>
    /// Reports 100 percent progress, which unlocks the achievement, each time the predicate passes,
    /// so passing ones are re-reported on every scene load. id must be 0 to 14, or the array access
    /// throws.
    /// </summary>
    public void TryUnlockPlayServiceAchievement(int id) {
        if( playServiceID[id].check() ) {
            Social.ReportProgress(playServiceID[id].id, 100.0f, achivementListener);
        }
    }
    
    void InitAchievement() {
		
		// The index order here is the id that callers of TryUnlockPlayServiceAchievement pass;
		// each predicate reads PersonalManager counters.
		playServiceID = new PlayServiceAchievement[] {
			new PlayServiceAchievement("YOUR_ACHIEVEMENT_ID_00", () => personalManager.IsAlmanacUnlocked(EnemyType.BoredomKing) ),						// 0 : Boredom Catcher (Unlock in Almanac Boredom king info)
			new PlayServiceAchievement("YOUR_ACHIEVEMENT_ID_01", () => personalManager.IsLevelCompleted(StageType.Park, 4)),							// 1 : Park Complete
			new PlayServiceAchievement("YOUR_ACHIEVEMENT_ID_02", () => personalManager.UseRangerCrystalCount > 0),										// 2 : Rangers Crystal
			new PlayServiceAchievement("YOUR_ACHIEVEMENT_ID_03", () => personalManager.IsAllHasUsed()),													// 3 : Use all rangers in battle
			new PlayServiceAchievement("YOUR_ACHIEVEMENT_ID_04", () => personalManager.IsAllHasTransform()),												// 4 : Transform all rangers in battle
			new PlayServiceAchievement("YOUR_ACHIEVEMENT_ID_05", () => personalManager.IsStageUnlocked(StageType.Canyon)),								// 5 : Stage 2
			new PlayServiceAchievement("YOUR_ACHIEVEMENT_ID_06", () => personalManager.GetCharaPoint(RangerType.Tako)>0 ||
					personalManager.GetCharaPoint(RangerType.Pinat)>0 || personalManager.GetCharaPoint(RangerType.Tarra)>0 || personalManager.GetCharaPoint(RangerType.Jasteen)>0 ||
					personalManager.GetCharaPoint(RangerType.Towa)>0),				// 6 : Any character point at least 1 time
			new PlayServiceAchievement("YOUR_ACHIEVEMENT_ID_07", () => personalManager.GetRangerPoint(RangerType.Tako)>0 ||
					personalManager.GetRangerPoint(RangerType.Pinat)>0 || personalManager.GetRangerPoint(RangerType.Tarra)>0 || personalManager.GetRangerPoint(RangerType.Jasteen)>0 ||
					personalManager.GetRangerPoint(RangerType.Towa)>0),				// 7 : Make any character a Ranger for 1 time
			new PlayServiceAchievement("YOUR_ACHIEVEMENT_ID_08", () => personalManager.IsAllLevel10()),													// 8 : All ranger level 10
			new PlayServiceAchievement("YOUR_ACHIEVEMENT_ID_09", () => personalManager.WinBattleBluetooth>=1),											// 9 : Win a Bluetooth battle
			new PlayServiceAchievement("YOUR_ACHIEVEMENT_ID_10", () => personalManager.CrystalSpent>0),													// 10 : Spend crystal
			new PlayServiceAchievement("YOUR_ACHIEVEMENT_ID_11", () => personalManager.CoinSpent>0),														// 11 : Spend coin
			new PlayServiceAchievement("YOUR_ACHIEVEMENT_ID_12", () => personalManager.DailyClaimed>0),													// 12 : Get daily reward
			new PlayServiceAchievement("YOUR_ACHIEVEMENT_ID_13", () => personalManager.SpecialDailyClaimed>0),											// 13 : Get special daily reward
			new PlayServiceAchievement("YOUR_ACHIEVEMENT_ID_14", () => personalManager.SpecialDailyClaimed>4)											// 14 : Get special daily reward 5 days
		};
		
    	// Indices must line up with achievementStates and with the lists in OnLevelWasLoaded: 0 to
    	// 10 and 17 to 19 are checked in battle scenes, 11 and 12 on the personal info scene, and
    	// 13 to 16 in the gacha shop. Entry 0 also needs gameManager.Playing to be false, so it
    	// unlocks only outside active play.
    	achievements = new Achievement[] {
            new Achievement("bronze_medal", "Boredom Hunter",
					"Defeat more than 50 Boredoms",
    				ItemType.Crystal, 500,
    				delegate() { return !gameManager.Playing && personalManager.TotalKillCount >= 50; }
    				),
            
            new Achievement("silver_medal", "Boredom Slayer",
					"Defeat more than 150 Boredoms",
    				ItemType.Crystal, 1000,
    				delegate() { return personalManager.TotalKillCount >= 150; }
    				),
            
            new Achievement("gold_medal", "Boredom Master",
					"Defeat more than 300 Boredoms",
    				ItemType.Crystal, 1500,
    				delegate() { return personalManager.TotalKillCount >= 300; }
    				),
            
        	new Achievement("bronze_medal", "Squad's Time",
					"Transform into Own Super Squad",
                    ItemType.Crystal, 100,
                    () => { return gameManager.Character.RangerMode; }),
            
        	new Achievement("silver_medal", "Squad's Double",
					"Transform into Own Super Squad twice in one battle",
                    ItemType.Crystal, 1000, 
                    () => { return gameManager.Character.RangerModeCount > 1; }
                    ),
            
        	new Achievement("gold_medal", "Super Squad Team",
					"Transform all characters into Own Super Squad",
                    ItemType.Crystal, 1500,
                    () => { return personalManager.IsAllHasTransform(); }),
            
            new Achievement("silver_medal", "Squad Power User",
					"Use any Super Squad's special move",
                    ItemType.Crystal, 500,
                    () => { return gameManager.Character.SpecialCount > 0; }),
            
            new Achievement("gold_medal", "Squad Power Master",
					"Use any Super Squad's special move twice in one battle",
                    ItemType.Crystal, 1000,
                    () => { return gameManager.Character.SpecialCount > 1; }),
            
        	new Achievement("bronze_medal", "Amateur Sniper",
					"Shoot and Hit Boredoms more than 250 times",
                    ItemType.Crystal, 500,
                    () => { return personalManager.ShootCount > 250; }),
            
            new Achievement("silver_medal", "Junior Sniper",
					"Shoot and Hit Boredoms more than 1000 times",
                    ItemType.Crystal, 1000,
                    () => { return personalManager.ShootCount > 1000; }),
            
        	new Achievement("gold_medal", "Senior Sniper", 
					"Shoot and Hit Boredoms more than 2500 times", 
                    ItemType.Crystal, 1500, 
                    () => { return personalManager.ShootCount > 2500; }),
			
        	new Achievement("silver_medal", "Gun Master", 
					"Upgrade any Super Squad's Laser Gun into the 5th form",
                    ItemType.Crystal, 2000, 
                    AnyMaxLaserGun),
            
            new Achievement("gold_medal", "Squad's Match",
					"Upgrade all Super Squad's Laser Gun into the 5th form",
                    ItemType.Crystal, 5000,
                    AllMaxLaserGun),
            
        	new Achievement("bronze_medal", "Consumer",
					"Spend more than 5000 Crystals in the shop",
					ItemType.Coin, 1,
                    () => { return personalManager.CrystalSpent > 5000; }),
            
            new Achievement("silver_medal", "Shopper",
					"Spend more than 10000 Crystals in the shop",
					ItemType.Coin, 2,
                    () => { return personalManager.CrystalSpent > 10000; }),
            
            new Achievement("gold_medal", "Shopaholic",
					"Spend more than 25000 Crystals in the shop",
					ItemType.Coin, 3,
                    () => { return personalManager.CrystalSpent > 25000; }),
            
        	new Achievement("bronze_medal", "Premium Squad",
					"Use coin to purchase premium item",
					ItemType.Coin, 1,
                    () => { return personalManager.CoinSpent > 0; }),
            
        	new Achievement("bronze_medal", "Newbie", 
					"Use more than 5 items in the battle",
                    ItemType.Crystal, 100,
                    () => { return personalManager.ItemsUsed > 5; }),
            
        	new Achievement("silver_medal", "Item User", 
					"Use more than 25 items in the battle",
                    ItemType.Crystal, 500,
                    () => { return personalManager.ItemsUsed > 25; }),
            
        	new Achievement("gold_medal", "Item Master", 
					"Use more than 50 items in the battle",
                    ItemType.Crystal, 1000,
                    () => { return personalManager.ItemsUsed > 50; }),
		};
		
	}

	bool IsUnlocked(int idx) {
		// Covers both zero (waiting for claim) and positive (claimed) states.
		return achievementStates[idx] >= 0;
	}
	
	bool IsClaimed(int idx) {
		return achievementStates[idx] > 0;
	}
	
	/// <summary>
	/// Skips locked or already-claimed entries, so repeated calls claim only once; both the local
	/// array and PersonalManager are updated.
	/// </summary>
	internal void ClaimAchievement(int idx) {
		if (IsUnlocked(idx) && !IsClaimed(idx)) {
			achievementStates[idx] = 1;
			personalManager.ClaimAchievement(idx);
		}
	}
	
	/// <summary>
	/// Locked entries keep only the requirement (icon and title stay null) so the UI can show a
	/// hidden slot. Claimed entries report a count of 0 but keep the type; for example, a claimed
	/// 500-crystal entry returns 0.
	/// </summary>
	internal AchievementInfo[] GetAchievements() {
		var result = new AchievementInfo[achievements.Length];
		for (int i = 0; i < achievements.Length; i++) {
			var a = achievements[i];
			string icon = null, title = null, req = null;
			if (IsUnlocked(i)) {
				icon = a.icon;
				title = a.title;
				req = a.requirement;
			} else {
				req = a.requirement;
			}
			int count = IsClaimed(i) ? 0 : a.rewardCount;
			result[i] = new AchievementInfo(icon, title, req, a.rewardType, count);
		}
		return result;
	}

	private void emptyMethod(bool input) {
		
	}
	
	/// <summary>
	/// Pairs a Play Games achievement id with the predicate that decides whether to report it.
	/// </summary>
	class PlayServiceAchievement {
		internal readonly string id;
		internal readonly Func<bool> check;
		internal PlayServiceAchievement(string id, Func<bool> check) {
			this.id = id;
			this.check = check;
		}
	}

	class Achievement {
		internal readonly string title, icon, requirement;
		internal readonly Func<bool> test;
		internal readonly ItemType rewardType;
		internal readonly int rewardCount;
		/// <summary>
		/// The short constructor gives a reward of 0 crystals.
		/// </summary>
		internal Achievement(string iconName, string title, string requirement, Func<bool> test)
			: this(iconName, title, requirement, ItemType.Crystal, 0, test) { }
		internal Achievement(
			string iconName, string title, string requirement, 
			ItemType rewardType, int rewardCount, Func<bool> test) {
			this.icon = iconName;
			this.title = title;
			this.requirement = requirement;
			this.test = test;
			this.rewardType = rewardType;
			this.rewardCount = rewardCount;
		}
	}
	
	/// <summary>
	/// StopAllCoroutines ends the previous scene's CheckAchievement loop before a new one starts.
	/// gameManager is refreshed only for battle levels, whose predicates read it.
	/// </summary>
	void OnLevelWasLoaded(int level) {
		StopAllCoroutines();        
		checkAllPlayServiceAchievement();

		// Every level value at or after SR_Egg_Park counts as a battle scene.
		if (level >= (int)Level.SR_Egg_Park) {
			gameManager = GameManager.Instance;
			var first = new Node(0);
			var last = first;
			last = AddList(last, new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 17, 18, 19 });
			StartCoroutine(CheckAchievement(first));
		} else if (level == (int)Level.GachaShop) {
			var first = new Node(13);
			AddList(first, new int[] { 14, 15, 16 });
			StartCoroutine(CheckAchievement(first));
		}
		else if (level == (int)Level.PersonalInfo) {
			var first = new Node(11);
			AddList(first, new int[] { 12 });
			StartCoroutine(CheckAchievement(first));
		}
	}
	
	/// <summary>
	/// Appends each index after n in order and returns the last node; for example, Node(13) with
	/// {14, 15, 16} gives 13, 14, 15, 16.
	/// </summary>
	Node AddList(Node n, int[] ach_idx) {
		for (int j = 0; j < ach_idx.Length; j++) {
			n = n.SetNext(ach_idx[j]);
		}
		return n;
	}
	
	void NotifyNewAchievement(Achievement a) {
		if (OnNewAchievement != null) {
			// The info carries no reward: the constructor defaults give Crystal and 0.
			var info = new AchievementInfo(a.icon, a.title, a.requirement);
			OnNewAchievement(info);
		}
	}
	
	/// <summary>
	/// Walks the pending list. Entries that were already unlocked are dropped without notice; newly
	/// passing ones are saved, marked 0 and announced. After each full pass it waits one second and
	/// restarts from the head. It stops when the list is empty or the component is disabled.
	/// </summary>
	System.Collections.IEnumerator CheckAchievement(Node firstNode) {
		Node n = firstNode;
		while (enabled) {
			int i = n.Value;
			bool unlocked = IsUnlocked(i);
			if (unlocked || achievements[i].test()) {
				if (!unlocked) {                    
					personalManager.UnlockAchievement(i);
					// save state in the place while waiting for the claim
					achievementStates[i] = 0;
					NotifyNewAchievement(achievements[i]);
				}
				// Next is read before Remove because Remove clears the node's links; if the head
				// was removed, its successor becomes the new head.
				var temp = n;
				n = n.Next;
				temp.Remove();
				if (temp == firstNode) {
					firstNode = n;
				}
			} else {
				n = n.Next;
			}
			// An empty list ends the coroutine.
			if (n == null) {
				if (firstNode == null) {
					yield break;
				}
				n = firstNode;
				yield return new WaitForSeconds(1);
			}
		}
	}
	
	bool AnyMaxLaserGun() {
		// Steps the enum from Tako to Towa inclusive; any ranger at Gun5 makes this pass.
		for (RangerType r = RangerType.Tako; r <= RangerType.Towa; r ++) {
			if (IsMaxGunUpgrade(r)) return true;
		}
		return false;
	}

	bool AllMaxLaserGun() {
		// Fails as soon as one ranger is below Gun5.
		for (RangerType r = RangerType.Tako; r <= RangerType.Towa; r ++) {
			if (!IsMaxGunUpgrade(r)) return false;
		}
		return true;
	}
	
	bool IsMaxGunUpgrade(RangerType rType) {
        return personalManager.GetGun(rType) == GunType.Gun5;
	}
	
	/// <summary>
	/// Doubly linked list node; a lone node is a list of one.
	/// </summary>
	class Node {
		Node next, prev;
		public Node(int value) {
			Value = value;
		}
		
		public int Value { get; private set; }
	    
		public Node Next {
			get { return next; }
		}
		
		/// <summary>
		/// Inserts a new node directly after this one, ahead of any existing next node, and returns
		/// the new node.
		/// </summary>
		public Node SetNext(int value) {
			var node = new Node(value);
			node.prev = this;
			if (next != null) {
				node.next = next;
				next.prev = node;
			}
			next = node;
			return node;
		}
		
		/// <summary>
		/// Unlinks the node from its neighbours and clears its own links, so Next is null
		/// afterwards.
		/// </summary>
		public void Remove() {
			if (prev != null) {
				prev.next = next;
			}
			if (next != null) {
				next.prev = prev;
			}
			next = null;
			prev = null;
		}
	}
}
