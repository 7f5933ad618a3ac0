using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;

/// <summary>
/// The player's saved profile: money, stage progress, rangers, items, gifts, the battle record, claimed
/// coupon codes, the almanac and the achievements with their counters. Read back from PlayerPrefs (one
/// JSON entry) on first use, kept across scenes, and written by Save and when the app pauses or quits.
/// </summary>
public class PersonalManager : Singleton<PersonalManager> {
    private const string KEY = "PERSONAL";
    private const int LEVEL_COUNT = 20;
    private const int STAGE_COUNT = (int)StageType.DeepSea + 1;
    private const int RANGER_COUNT = (int)RangerType.Towa + 1;
    private const int SLOT_COUNT = 5;
    private const int ITEM_KINDS = ItemType.Accel - ItemType.Life + 1, BOX_KINDS = ItemType.GoldenMysteryBox - ItemType.Box + 1;
    private const int GIFT_DAYS = 20;
    /// <summary>
    /// Special gift w opens once every normal gift of days 5w to 5w + 4 is claimed.
    /// </summary>
    private const int SPECIAL_COUNT = 4, SPECIAL_DAYS = GIFT_DAYS / SPECIAL_COUNT;
    private const int BATTLE_REWARDS = 10;
    private const int ACHIEVEMENT_COUNT = 20;
    /// <summary>
    /// Laser gun power per GunType.
    /// </summary>
    private static readonly int[] gunPowers = { 10, 15, 20, 25, 30 };

    /// <summary>
    /// Everything saved. Stars are -1 until a level or boss is completed, then the best 0 to 3. Levels
    /// open one after another, both bosses open with the stage's last level, and beating the normal boss
    /// opens the next stage. Gift and achievement states use the values their windows read.
    /// </summary>
    private class Data {
        // Energy starts as the energy app's full pool of 5.
        public int coins, crystals, energy = 5, crystalSpent, coinSpent;
        public bool adFree;
        public int[][] levelStars = Fill(STAGE_COUNT, LEVEL_COUNT, -1), levelScores = Fill(STAGE_COUNT, LEVEL_COUNT, 0);
        public int[][] bossStars = Fill(STAGE_COUNT, 2, -1), bossScores = Fill(STAGE_COUNT, 2, 0);
        public int highScoreTraining;
        public bool tutorialTraining, askPlayService;

        public int[] levels = Fill(RANGER_COUNT, 1), experience = new int[RANGER_COUNT], statusPoints = new int[RANGER_COUNT];
        public int[] charaPoints = new int[RANGER_COUNT], rangerPoints = new int[RANGER_COUNT], guns = new int[RANGER_COUNT];
        public bool[] unlocked = new bool[RANGER_COUNT], used = new bool[RANGER_COUNT], transformed = new bool[RANGER_COUNT];
        public int rangerCrystalCount;

        /// <summary>
        /// Storage counts, the recovery items by GetItemIndex, then the boxes; inventory slots by type and quantity.
        /// </summary>
        public int[] storage = new int[ITEM_KINDS + BOX_KINDS];
        public int slotCount = 2;
        public int[] slotTypes = new int[SLOT_COUNT], slotCounts = new int[SLOT_COUNT];

        public int[] normalGifts = new int[GIFT_DAYS], normalStates = Fill(GIFT_DAYS, -1);
        public int[] specialGifts = new int[SPECIAL_COUNT], specialCounts = new int[SPECIAL_COUNT], specialStates = Fill(SPECIAL_COUNT, -2);
        public int dailyDay, lastYear, lastMonth, lastDay, dailyClaimed, specialDailyClaimed;

        public int[] claimedBluetooth = Fill(BATTLE_REWARDS, -1);
        public List<string> opponents = new List<string>(), codes = new List<string>();
        public int winBattle, totBattle;

        public bool[] almanac = new bool[(int)EnemyType.BoredomKing + 1];
        public int[] achievements = Fill(ACHIEVEMENT_COUNT, -1);
        public int totalKills, shootCount, itemsUsed;
    }

    private Data d;

    private static int[] Fill(int n, int value) {
        return Enumerable.Repeat(value, n).ToArray();
    }

    private static int[][] Fill(int n, int m, int value) {
        return Enumerable.Range(0, n).Select(i => Fill(m, value)).ToArray();
    }

    private void Awake() {
        DontDestroyOnLoad(gameObject);
        name = "PersonalManager";
        string json = PlayerPrefs.GetString(KEY, null);
        d = json == null ? new Data() : JsonMapper.ToObject<Data>(json);
        EnergyManager.Init();
    }

    private void OnApplicationPause(bool paused) {
        if (paused) Save();
    }

    private void OnApplicationQuit() {
        Save();
    }

    public void Save() {
        PlayerPrefs.SetString(KEY, JsonMapper.ToJson(d));
        PlayerPrefs.Save();
    }

    #region Money
    public int Coins { get { return d.coins; } }
    public int Crystals { get { return d.crystals; } }
    public int Energy { get { return d.energy; } }
    public int CoinSpent { get { return d.coinSpent; } }
    /// <summary>
    /// Crystals spent in the shop only.
    /// </summary>
    public int CrystalSpent { get { return d.crystalSpent; } }

    /// <summary>
    /// Set by the AdFree purchase.
    /// </summary>
    public bool AdFree {
        get { return d.adFree; }
        set { d.adFree = value; }
    }

    public void AddCoin(int amount) { d.coins += amount; }
    public void AddCrystal(int amount) { d.crystals += amount; }
    public void AddEnergy(int amount) { d.energy += amount; }

    /// <summary>
    /// The Use methods change nothing and return false when the balance is short.
    /// </summary>
    public bool UseCoins(int amount) {
        if (d.coins < amount) return false;
        d.coins -= amount;
        d.coinSpent += amount;
        return true;
    }

    public bool UseCrystals(int amount) {
        if (d.crystals < amount) return false;
        d.crystals -= amount;
        return true;
    }

    public bool UseCrystalsInShop(int amount) {
        if (!UseCrystals(amount)) return false;
        d.crystalSpent += amount;
        return true;
    }

    public void UseEnergy() {
        if (d.energy > 0) d.energy--;
    }
    #endregion

    #region Progress
    public bool IsLevelCompleted(StageType stage, int level) {
        return d.levelStars[(int)stage][level] >= 0;
    }

    /// <summary>
    /// Index of the last open level: the first one not completed, or the stage's last.
    /// </summary>
    public int GetLastUnlockedLevel(StageType stage) {
        int i = 0;
        while (i < LEVEL_COUNT - 1 && IsLevelCompleted(stage, i)) i++;
        return i;
    }

    /// <summary>
    /// Stars of the open levels, so the array's length is the number of open levels.
    /// </summary>
    public int[] GetUnlockedLevelStates(StageType stage) {
        return d.levelStars[(int)stage].Take(GetLastUnlockedLevel(stage) + 1).ToArray();
    }

    /// <summary>
    /// [normal, hard]: -2 locked, -1 open, else the stars.
    /// </summary>
    public int[] GetBossStates(StageType stage) {
        bool open = IsLevelCompleted(stage, LEVEL_COUNT - 1);
        return d.bossStars[(int)stage].Select(s => open ? s : -2).ToArray();
    }

    /// <summary>
    /// The level code of the last open boss (-2, the hard one, as both open together), 0 while none is.
    /// </summary>
    public int GetLastUnlockedBoss(StageType stage) {
        return IsLevelCompleted(stage, LEVEL_COUNT - 1) ? -2 : 0;
    }

    public StageType GetLastUnlockedStage() {
        int s = 0;
        while (s < STAGE_COUNT - 1 && d.bossStars[s][0] >= 0) s++;
        return (StageType)s;
    }

    public bool IsStageUnlocked(StageType stage) {
        return stage <= GetLastUnlockedStage();
    }

    /// <summary>
    /// Keeps the best stars and the best score of each; a stage without a level table (Battle Lab) keeps nothing.
    /// </summary>
    public void FinishLevel(StageType stage, int level, int stars, int score) {
        if ((int)stage >= STAGE_COUNT) return;
        Keep(d.levelStars[(int)stage], d.levelScores[(int)stage], level, stars, score);
    }

    public void FinishBoss(StageType stage, bool normal, int stars, int score) {
        Keep(d.bossStars[(int)stage], d.bossScores[(int)stage], normal ? 0 : 1, stars, score);
    }

    private static void Keep(int[] stars, int[] scores, int i, int star, int score) {
        stars[i] = Math.Max(stars[i], star);
        scores[i] = Math.Max(scores[i], score);
    }

    public int GetLevelBestScore(StageType stage, int level) {
        return d.levelScores[(int)stage][level];
    }

    public int GetBossBestScore(StageType stage, bool normal) {
        return d.bossScores[(int)stage][normal ? 0 : 1];
    }

    /// <summary>
    /// The stage's 20 levels and 2 bosses: best scores summed, completed ones, stars, and percent done.
    /// </summary>
    internal StageInfo GetStageInfo(StageType stage) {
        int i = (int)stage;
        int[] stars = d.levelStars[i].Concat(d.bossStars[i]).ToArray();
        int done = stars.Count(s => s >= 0);
        return new StageInfo(d.levelScores[i].Sum() + d.bossScores[i].Sum(), done, stars.Length,
            stars.Where(s => s > 0).Sum(), 3 * stars.Length, 100 * done / stars.Length);
    }

    public int HighScoreTrainingGround {
        get { return d.highScoreTraining; }
        set { d.highScoreTraining = value; }
    }

    public bool TutorialTrainingGround {
        get { return d.tutorialTraining; }
        set { d.tutorialTraining = value; }
    }
    #endregion

    #region Rangers
    public int GetLevel(RangerType type) { return d.levels[(int)type]; }
    public int GetStatusPoint(RangerType type) { return d.statusPoints[(int)type]; }
    public int GetCharaPoint(RangerType type) { return d.charaPoints[(int)type]; }
    public int GetRangerPoint(RangerType type) { return d.rangerPoints[(int)type]; }

    public int GetExperience(RangerType type) { return d.experience[(int)type]; }

    /// <summary>
    /// The ranger's level and experience after a gain. Each new level gives its bonus status points and
    /// lets the menu's "Power Up!" message show again.
    /// </summary>
    public void SetExperience(RangerType type, int level, int experience) {
        int t = (int)type;
        if (level > d.levels[t]) GameSettings.ShowNewSP = false;
        for (int l = d.levels[t] + 1; l <= level; l++) d.statusPoints[t] += GetBonusStatusPoint(l);
        d.levels[t] = level;
        d.experience[t] = experience;
    }

    /// <summary>
    /// Status points gained on reaching the level.
    /// </summary>
    public int GetBonusStatusPoint(int level) {
        return 3 + level / 10;
    }

    /// <summary>
    /// Moves one status point to the ranger-mode pool (ranger) or the base pool; false when none is left.
    /// </summary>
    public bool UseStatusPoint(RangerType type, bool ranger) {
        int t = (int)type;
        if (d.statusPoints[t] <= 0) return false;
        d.statusPoints[t]--;
        if (ranger) d.rangerPoints[t]++;
        else d.charaPoints[t]++;
        return true;
    }

    public GunType GetGun(RangerType type) { return (GunType)d.guns[(int)type]; }
    public int GetGunPower(GunType gun) { return gunPowers[(int)gun]; }

    /// <summary>
    /// One tier up, to Gun5 at most. The caller has taken the price.
    /// </summary>
    public void UpgradeGun(RangerType type) {
        if (d.guns[(int)type] < (int)GunType.Gun5) d.guns[(int)type]++;
    }

    public bool IsRangerUnlocked(RangerType type) { return d.unlocked[(int)type]; }
    /// <summary>
    /// Set by a ranger purchase.
    /// </summary>
    public void UnlockRanger(RangerType type) { d.unlocked[(int)type] = true; }

    /// <summary>
    /// The player took the ranger into a battle (used), or changed it into ranger mode in one (transformed).
    /// </summary>
    public void SetRangerUsed(RangerType type) { d.used[(int)type] = true; }
    public void SetRangerTransformed(RangerType type) { d.transformed[(int)type] = true; }

    public bool IsAllLevel10() { return d.levels.All(l => l >= 10); }
    public bool IsAllHasUsed() { return d.used.All(b => b); }
    public bool IsAllHasTransform() { return d.transformed.All(b => b); }

    public int UseRangerCrystalCount { get { return d.rangerCrystalCount; } }
    public void OnUseRangerCrystal() { d.rangerCrystalCount++; }
    #endregion

    #region Items
    /// <summary>
    /// Index into UIManager's itemTextureNames, for the recovery items Life to Accel.
    /// </summary>
    public static int GetItemIndex(ItemType type) { return type - ItemType.Life; }
    /// <summary>
    /// Index into UIManager's boxTextureNames.
    /// </summary>
    public static int GetBoxIndex(ItemType type) { return type - ItemType.Box; }

    private static int StorageIndex(ItemType type) {
        return type >= ItemType.Box ? ITEM_KINDS + GetBoxIndex(type) : GetItemIndex(type);
    }

    public void AddStorageItem(ItemType type, int count) { d.storage[StorageIndex(type)] += count; }
    public void AddStorageItem(Item item) { AddStorageItem(item.Type, item.Quantity); }
    public void UseStorageItem(ItemType type) { d.storage[StorageIndex(type)]--; }
    /// <summary>
    /// Takes the whole stack the item holds, as Inventory.Set moves it into a slot.
    /// </summary>
    public void UseStorageItem(Item item) { AddStorageItem(item.Type, -item.Quantity); }

    /// <summary>
    /// New Items for what is stored, in texture order.
    /// </summary>
    public Item[] GetStorageItems() { return Stacks(ItemType.Life, ITEM_KINDS); }
    public Item[] GetStorageBoxes() { return Stacks(ItemType.Box, BOX_KINDS); }

    private Item[] Stacks(ItemType first, int kinds) {
        return Enumerable.Range(0, kinds).Select(i => new Item(first + i, d.storage[StorageIndex(first + i)]))
            .Where(item => item.Quantity > 0).ToArray();
    }

    public int InventorySlotCount {
        get { return d.slotCount; }
        set { d.slotCount = value; }
    }

    /// <summary>
    /// All five slots, a quantity of 0 being an empty one.
    /// </summary>
    public Item[] GetInventoryItems() {
        return Enumerable.Range(0, SLOT_COUNT).Select(i => new Item((ItemType)d.slotTypes[i], d.slotCounts[i])).ToArray();
    }

    public void SetInventoryItem(int slot, Item item) {
        d.slotTypes[slot] = (int)item.Type;
        d.slotCounts[slot] = item.Quantity;
    }

    /// <summary>
    /// One more in the slot, or a new stack of one when it is empty or holds another type.
    /// </summary>
    public void AddInventoryItem(int slot, ItemType type) {
        if (d.slotCounts[slot] > 0 && d.slotTypes[slot] == (int)type) {
            d.slotCounts[slot]++;
        } else {
            SetInventoryItem(slot, new Item(type, 1));
        }
    }

    public void UseInventoryItem(int slot) {
        if (d.slotCounts[slot] > 0) {
            d.slotCounts[slot]--;
            d.itemsUsed++;
        }
    }
    #endregion

    #region Gifts
    /// <summary>
    /// Normal gift states: -1 hidden, 0 open (today) or missed (earlier days), 1 claimed.
    /// </summary>
    public int[] GetNormalGiftStates() { return d.normalStates; }
    /// <summary>
    /// Special gift states: -2 hidden, -1 ready to open, 0 missed, 1 claimed.
    /// </summary>
    public int[] GetSpecialGiftStates() { return d.specialStates; }

    public ItemType[] GetNormalGifts() {
        return d.normalGifts.Select(t => (ItemType)t).ToArray();
    }

    internal RewardItem[] GetSpecialGifts() {
        return d.specialGifts.Select((t, i) => new RewardItem((ItemType)t, d.specialCounts[i])).ToArray();
    }

    /// <summary>
    /// New gift lists: every gift hidden again.
    /// </summary>
    internal void ResetGifts(ItemType[] normal, RewardItem[] special) {
        d.normalGifts = normal.Select(t => (int)t).ToArray();
        d.specialGifts = special.Select(r => (int)r.Type).ToArray();
        d.specialCounts = special.Select(r => r.Count).ToArray();
        d.normalStates = Fill(GIFT_DAYS, -1);
        d.specialStates = Fill(SPECIAL_COUNT, -2);
    }

    public int DailyDay { get { return d.dailyDay; } }
    public int LastDailyYear { get { return d.lastYear; } }
    public int LastDailyMonth { get { return d.lastMonth; } }
    public int LastDailyDay { get { return d.lastDay; } }

    public int DailyClaimed {
        get { return d.dailyClaimed; }
        set { d.dailyClaimed = value; }
    }

    public int SpecialDailyClaimed {
        get { return d.specialDailyClaimed; }
        set { d.specialDailyClaimed = value; }
    }

    /// <summary>
    /// Today is the given day of the track: it and the hidden days before it show, and today's date is kept.
    /// </summary>
    public void UpdateDailyReward(int day) {
        d.dailyDay = day;
        for (int i = 0; i <= day; i++) {
            if (d.normalStates[i] < 0) d.normalStates[i] = 0;
        }
        DateTime today = DateTime.Today;
        d.lastYear = today.Year;
        d.lastMonth = today.Month;
        d.lastDay = today.Day;
        UpdateSpecialGifts();
    }

    /// <summary>
    /// Today's gift into the storage, once.
    /// </summary>
    public void GiveNormalGift() {
        if (d.normalStates[d.dailyDay] != 0) return;
        d.normalStates[d.dailyDay] = 1;
        AddStorageItem((ItemType)d.normalGifts[d.dailyDay], 1);
        UpdateSpecialGifts();
    }

    public void GiveSpecialGift(int idx) {
        if (d.specialStates[idx] != -1) return;
        d.specialStates[idx] = 1;
        AddStorageItem((ItemType)d.specialGifts[idx], d.specialCounts[idx]);
    }

    private void UpdateSpecialGifts() {
        for (int w = 0; w < SPECIAL_COUNT; w++) {
            if (d.specialStates[w] > 0) continue;
            int claimed = 0;
            bool missed = false;
            for (int i = w * SPECIAL_DAYS; i < (w + 1) * SPECIAL_DAYS; i++) {
                if (d.normalStates[i] > 0) claimed++;
                else if (i < d.dailyDay) missed = true;
            }
            d.specialStates[w] = claimed == SPECIAL_DAYS ? -1 : missed ? 0 : -2;
        }
    }
    #endregion

    #region Battle record and coupons
    public int WinBattleBluetooth {
        get { return d.winBattle; }
        set { d.winBattle = value; }
    }

    public int TotBattleBluetooth {
        get { return d.totBattle; }
        set { d.totBattle = value; }
    }

    /// <summary>
    /// Battle reward slots: -1 not won, 0 claimable, 1 claimed. The array itself, so a change to it stays.
    /// </summary>
    public int[] ClaimedBluetooth {
        get { return d.claimedBluetooth; }
        set { d.claimedBluetooth = value; }
    }

    /// <summary>
    /// Whether this opponent was beaten before; a new one is recorded.
    /// </summary>
    public bool hasBattle(string opponentId) {
        if (d.opponents.Contains(opponentId)) return true;
        d.opponents.Add(opponentId);
        return false;
    }

    /// <summary>
    /// Different opponents beaten, up to the number of battle rewards.
    /// </summary>
    public int countEnemy() {
        return Math.Min(d.opponents.Count, BATTLE_REWARDS);
    }

    public bool IsCodeHasBeenClaimed(string code) { return d.codes.Contains(code); }
    public void AddClaimedCode(string code) { d.codes.Add(code); }
    #endregion

    #region Almanac and achievements
    /// <summary>
    /// One entry per EnemyType up to BoredomKing.
    /// </summary>
    public bool[] GetAlmanacEnemies() { return d.almanac; }
    public bool IsAlmanacUnlocked(EnemyType type) { return d.almanac[(int)type]; }

    /// <summary>
    /// A new entry lights the menu's almanac badge.
    /// </summary>
    public void UnlockAlmanac(EnemyType type) {
        if (d.almanac[(int)type]) return;
        d.almanac[(int)type] = true;
        GameSettings.NewAlmanac = true;
    }

    /// <summary>
    /// Per achievement: -1 locked, 0 unlocked, 1 claimed. The array itself, which AchievementManager keeps.
    /// </summary>
    public int[] GetAchievementStates() { return d.achievements; }

    public void UnlockAchievement(int idx) {
        if (d.achievements[idx] < 0) d.achievements[idx] = 0;
    }

    public void ClaimAchievement(int idx) {
        if (d.achievements[idx] == 0) d.achievements[idx] = 1;
    }

    public bool AskPlayService {
        get { return d.askPlayService; }
        set { d.askPlayService = value; }
    }

    public int TotalKillCount { get { return d.totalKills; } }
    /// <summary>
    /// Laser shots of the player's ranger that hit a boredom.
    /// </summary>
    public int ShootCount { get { return d.shootCount; } }
    public void AddShootHit() { d.shootCount++; }
    public int ItemsUsed { get { return d.itemsUsed; } }

    /// <summary>
    /// A finished run: its kills are counted, and the crystals and coins picked up are added.
    /// </summary>
    public void AddGameResult(int kills, int crystals, int coins) {
        d.totalKills += kills;
        d.crystals += crystals;
        d.coins += coins;
    }
    #endregion
}
