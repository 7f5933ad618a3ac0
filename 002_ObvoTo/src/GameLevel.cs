/*
 * Turns compact text descriptions of levels and their goals into playable level objects and into
 * display text. A level string is split on '#' into a time value, then one part per wave made of
 * '|'-separated id@count entries, then an optional trailing plain integer that is read as the
 * enemy cap; GetLevel parses all of this into Wave objects. A gameplay string is split the same
 * way into a ranger index, a mode with its allowed weapons, and mode-specific goals. GetGameplay
 * combines both strings into the matching Gameplay subclass, while GetNormalLevelInfo reads the
 * same strings only to build instruction text. Training and normal entries are looked up by the
 * same index in paired arrays.
 */
using System;

public class GameLevel {
    
    /// <summary>
    /// Pairs an enemy type with how many of it the wave holds; the type is cast straight from the
    /// parsed id with no range check.
    /// </summary>
    internal struct WaveEnemy {
        internal readonly EnemyType type;
        internal readonly int n;
        //n = -1 : infinity enemies in this wave
        internal WaveEnemy(int id, int n) {
            type = (EnemyType) id;
            this.n = n;
        }
    }

    /// <summary>
    /// Holds the enemies of one wave and counts them once, at construction.
    /// </summary>
    internal class Wave {
        internal readonly int totalEnemies;
        internal readonly WaveEnemy[] enemies;
        internal Wave(WaveEnemy[] enemies) {
            this.enemies = enemies;
            // The total treats an unlimited entry (-1) as one and skips zero or any other negative
            // count; for counts 3, -1 and 0 the total is 3 + 1 = 4.
            for (int i = 0; i < enemies.Length; i++) {
                int n = enemies[i].n;
                if (n == -1) {
                    n = 1;
                }
                if (n > 0) {
                    totalEnemies += n;
                }
            }
        }
    }

    /// <summary>
    /// Separators of the text format: '#' between sections, '|' between entries, and '@' between an
    /// id and its count.
    /// </summary>
    private static readonly char[] sharpSeparator = { '#' };
    private static readonly char[] pipeSeparator = { '|' };
    private static readonly char[] countSeparator = { '@' };
    /// <summary>
    /// Training level layouts, looked up by the training level number together with
    /// trainingStringGameplays, so both arrays must keep the same length and order.
    /// </summary>
    private static readonly string[] trainingStringLevels = { @"110#0@3|30@1#0@3|1@2#1@2|1@2|1@1#0@3|4@3#3@1|1@2|0@2|4@2#2@1|2@2#4@3|4@2|4@2|4@2|4@1#2@2|5@1#3@1|3@1|3@1#3@2|5@2|0@3|0@2|4@2",
                                                                @"120#0@2|4@2|0@1|4@1#0@2|0@1|1@2#0@1|0@1|0@1#3@1|1@2|0@2|4@2#3@1|3@1|3@1#3@2|1@2|0@2#2@2|5@1#5@1|5@1|5@2#2@2|2@1#2@2|2@2|2@1#4@10#1@2|1@2|1@2|1@2#0@3|0@2|4@2|4@2|4@1#1@5#3@2|3@3|4@2|4@3#3@2|5@2|0@5|4@2",
                                                                @"0#5@1|5@1|2@2#4@1|4@2|1@2#3@2|3@2|3@1|0@2|0@3#5@2|3@1|3@2#0@2|0@3|4@2|4@2|4@1|3@1",
                                                                @"0#0@2|0@2|0@1#7@1|7@1|7@1#8@1#7@2|7@1|8@1#8@1|8@1|8@1#1@2|1@1|7@2|7@2|7@1#3@1|2@2|2@2|2@1#2@1|2@1|8@1|8@1|8@1#2@2|2@1|7@2|7@3|7@2|7@2|7@1#8@2|8@2|8@1|7@2|7@2|7@1",
                                                                @"180#0@2|0@2|0@1#7@1|7@1|7@1#8@1#7@2|7@1|8@1#8@1|8@1|8@1#1@2|1@1|7@2|7@2|7@1#3@1|2@2|2@2|2@1#2@1|2@1|8@1|8@1|8@1#2@2|2@1|7@2|7@3|7@2|7@2|7@1#8@2|8@2|8@1|7@2|7@2|7@1#3@2|3@2|3@1#0@2|0@3|0@3|0@2#1@2|1@2|0@2|0@2|1@1|0@1#8@1|3@1|3@1|8@1#8@1|8@1|9@1#9@1|9@1|1@1|1@1|9@1#3@2|1@2|7@2|7@2|7@1|3@1#7@3|9@1|9@1|9@1|7@1|7@1",
                                                                @"0#7@2|7@2|7@3|7@3#3@2|3@1|2@2|2@2|2@1#9@1|9@2#0@3|0@3|0@2|0@2|0@2|0@2|0@1#9@1|9@1|9@1|7@2|7@2|7@1", 
                                                                @"0#11@2|11@2|11@1#0@3|0@3|0@3|3@1|0@1|3@1#10@1#10@1|1@2|1@1#2@2|2@2|0@2|0@1|0@1#3@1|10@1|3@2|1@2|1@1#11@3|11@2|1@3|0@1|0@2|11@2|11@2|11@1#3@2|10@1|10@1|3@1#10@1|10@1|10@1|11@2|11@2|11@1#10@1|10@1|10@1|10@1|11@2|11@3|1@2|1@2|1@1",
                                                                @"240#11@2|11@2|11@1#0@3|0@3|0@3|3@1|0@1|3@1#10@1#10@1|1@2|1@1#2@2|2@2|0@2|0@1|0@1#3@1|10@1|3@2|1@2|1@1#11@3|11@2|1@3|0@1|0@2|11@2|11@2|11@1#3@2|10@1|10@1|3@1#10@1|10@1|10@1|11@2|11@2|11@1#10@1|10@1|10@1|10@1|11@2|11@3|1@2|1@2|1@1#12@2|12@2|12@1#10@1|10@1|10@1|12@1|12@1|12@1#12@2|12@2|12@1|0@2|0@2|0@1#10@1|10@1|10@1|3@1|3@1#2@2|12@2|2@2|2@1|12@1#12@2|12@2|1@2|1@2|12@2",
                                                                @"0#12@2|12@2|0@3|0@3|0@3|0@1|12@1#10@1|10@1|2@2|2@1#3@2|3@2|11@2|11@2|11@1|3@1#10@1|10@1|10@1|11@2|11@2|11@1|3@2|3@1#10@1|10@1|10@1|12@2|12@2|12@1",
                                                                @"0#13@2|13@2|13@1#13@1|13@1|13@1|0@2|0@2|0@1#13@1|13@1|1@2|0@2|0@1|13@1#16@3|16@2|16@2|16@2|16@1#2@2|16@2|16@2|16@1|2@2|2@1#3@2|3@1|16@2|13@2|16@1|13@1#15@1|15@1|16@3|16@2|16@1#3@1|3@1|3@1|15@1|15@1#16@4|16@3|2@3|13@2|2@1|2@1|13@1|13@1|13@1|16@1|16@1|16@1#1@2|1@1|1@1|15@2|15@2|15@1|1@1",
                                                                @"300#16@3|16@2|16@2|16@2|16@1#3@1|3@1|3@1|15@1|15@1#13@2|13@2|13@1#13@1|13@1|13@1|0@2|0@2|0@1#15@1|15@1|16@3|16@2|16@1#2@2|16@2|16@2|16@1|2@2|2@1#3@2|3@1|16@2|13@2|16@1|13@1#13@1|13@1|1@2|0@2|0@1|13@1#16@4|16@3|2@3|13@2|2@1|2@1|13@1|13@1|13@1|16@1|16@1|16@1#1@2|1@1|1@1|15@2|15@2|15@1|1@1#15@1|15@1|15@1#14@1|14@1|16@4|16@3|16@2|16@1#14@1|14@1|14@1|13@2|13@1|13@1|13@1#14@1|14@1|3@1|3@1|14@1#14@2|14@1|15@1|15@1|15@1|14@1|14@1#14@2|14@1|14@1|14@1|3@1#16@4|16@2|16@2|16@2|15@1|15@1#13@2|13@2|13@2|13@2|13@1|13@1#0@3|0@3|0@2|0@2|14@1|14@1#16@4|0@4|16@4|0@4|16@1|16@1|0@1|0@1",
                                                                @"0#14@1|14@1|14@1|14@1#3@1|3@1|3@1|1@2|13@1|13@1|13@1|1@1#0@2|0@1|13@2|13@1|13@1|13@1|0@1|0@1#15@1|15@1|3@1|3@1|16@3|16@1|16@1|16@1#14@2|14@2|14@1|15@1|15@1|15@1",
                                                                @"0#5@1|5@1|5@1#0@1|0@1|20@2|20@1|20@1|20@1|0@1#3@2|3@1|18@2|18@1|18@2|1@1|1@1#20@2|5@2|2@2|20@1|5@1|2@1#21@1|5@1|5@1#3@1|3@1|3@1|20@2|20@1|20@1|20@1#19@2|19@1|19@1|19@1#18@1|18@1|19@2|19@1|19@1|19@1|18@1#21@1|21@1|21@1#21@1|21@1|18@3|19@2|18@1|18@1|19@2|19@1|5@2|5@1",
                                                                @"300#21@1|5@1|5@1#20@2|5@2|2@2|20@1|5@1|2@1#5@1|5@1|5@1#0@1|0@1|20@2|20@1|20@1|20@1|0@1#21@1|21@1|21@1#3@2|3@1|18@2|18@1|18@2|1@1|1@1#3@1|3@1|3@1|20@2|20@1|20@1|20@1#18@1|18@1|19@2|19@1|19@1|19@1|18@1#19@2|19@1|19@1|19@1#21@1|21@1|21@1|18@3|19@2|18@1|18@1|19@2|19@1|5@2|5@1#21@1|21@1#18@3|18@3|19@2|19@2|19@1|18@2|18@2#20@2|20@1|20@1|20@1|5@1|5@1|5@1#21@1|21@1|3@1|3@1#19@2|1@2|1@1|18@1|19@1|19@1|18@1#3@1|3@1|3@1|18@1|19@1|18@1|18@1|19@1|19@1",
                                                                @"0#20@2|20@1|20@1|20@1#21@1|21@1|21@1|20@1|20@1#5@1|5@1|5@1|20@1|20@1|1@1|1@1|1@1#21@1|21@1|21@1|21@1|3@2|3@1|3@1|3@1#18@3|18@3|19@2|19@2|19@2|18@2|18@2|19@2|19@2"};
    /// <summary>
    /// Training gameplay strings, one per training layout above; each names ranger field 0 and
    /// allows both weapons.
    /// </summary>
    private static readonly string[] trainingStringGameplays = { @"0#A|AG", @"0#T|AG", @"0#B|AG", @"0#A|AG", @"0#T|AG", @"0#B|AG", @"0#A|AG", @"0#T|AG", @"0#B|AG", @"0#A|AG", @"0#T|AG", @"0#B|AG", @"0#A|AG", @"0#T|AG", @"0#B|AG" };
    /// <summary>
    /// Normal level layouts grouped per stage, indexed as [stage][level] and paired entry for entry
    /// with normalStringGameplays.
    /// </summary>
    private static readonly string[][] normalStringLevels = { new string[]{ @"0#0@3|0@3#6", @"0#0@3|0@3|1@1#1@4|1@4#8", @"0#3@1|0@2|1@1|1@2#5", @"0#0@2|2@1|1@2#3@1|2@1|1@2#4", @"90#2", @"90#2", @"0#0@1|2@2|2@2|1@1#3@1|3@1|0@1|1@1#5", @"105#3@1|3@1|0@2|0@3|2@2|2@2|1@3|1@2#4", @"105#3@1|3@1|3@1|0@1|0@1|2@1|2@1|2@2|2@2|1@2|1@2#4", @"0#0@1|0@1|0@1|3@1|2@1|1@1|4@1|4@1#0@1|3@1|2@1|1@1|1@1|1@1|4@1|4@1#4", @"90#2@-1|3@0|1@-1|1@-1#5",@"0#0@2|2@1|2@2|1@2#3@2|1@2|4@3#3", @"0#0@3|2@3|1@3#2@1|3@3|4@2#5", @"100#4@-1|5@-1#3", @"70#4@-1|5@-1#3", @"90#4@-1|4@-1|1@-1|1@-1#4", @"75#5@-1|5@-1|2@-1|2@-1#4", @"0#5@2|1@1|3@3|4@2#3@1|5@2|4@3#5", @"100#5@-1|5@-1|3@-1|3@-1#3", @"120#4@-1|4@-1|4@-1|4@-1#4" }, new string[]{ @"0#2@1|2@1|0@2|0@2#2@2|7@2|7@2|7@2#4", @"45#2@2|2@2|1@1|1@1|7@2|7@2|7@2|7@2|7@2|7@2|7@2|7@2|7@2|7@2|7@2|7@2|7@2|7@2|7@1|7@1#10", @"0#2@3|1@2|7@3|7@2|7@1#3@1|2@3|1@2|7@3|7@2|7@1#6", @"60#7@-1|7@-1|7@-1|7@-1|7@-1|7@-1|7@-1|7@-1#10", @"90#0@-1|0@-1#5",@"0#8@1|3@2|2@2|7@1#8@1|8@1|7@4#5", @"0#3@1|8@1|7@2|7@1#3@1|8@1|2@2|7@3#5", @"90#8@-1|8@-1|8@-1#3", @"90#0@0#5", @"0#3@1|8@1|7@5#8@1|8@1|7@5#7",@"0#2@3|7@5#3@1|8@1|7@3|7@3#2@1|8@1|7@5|7@1#8", @"90#8@-1#2",@"140#7@-1|8@-1|8@-1#3",@"110#7@-1|7@-1|7@-1|7@-1|8@-1#4", @"0#3@1|8@1|8@1|2@1|7@2|7@2#8@1|8@1|2@1|1@2|7@2|7@1#8", @"90#7@-1|7@-1|7@-1|7@-1#8",@"90#7@-1|7@-1|7@-1|9@1|8@1|8@1#5", @"0#3@2|2@2|2@2|1@2|7@2|7@2#3@1|9@1|8@1|2@2|7@5#9@1|9@1|8@1|8@1|8@1|7@5#10",@"140#7@-1|7@-1|7@-1|7@-1|7@-1|7@-1|8@-1|8@-1#8",@"125#9@-1|9@-1|9@-1#8"}, new string[]{ @"0#0@1|2@2|0@2|11@2#2@2|11@2|11@4#2@2|2@2|11@5#10",@"90#11@-1|11@-1|11@-1|11@-1|11@-1|11@-1|11@-1|11@-1|11@-1|11@-1|11@-1|11@-1|11@-1#13", @"0#3@2|11@3|1@4#3@2|2@2|11@3#11@4|11@4|12@3#8",@"75#10@1|11@-1|11@-1|11@-1|12@0#15",@"120#10@3|10@3#2", @"80#11@-1#10", @"0#10@1|12@2|12@2|11@4|11@4#10@1|10@1|11@2|11@2|12@3#10@1|12@2|12@2|11@5#10", @"90#10@2|11@-1|12@-1#13", @"0#3@2|3@2|10@1|10@1|11@3|11@3#3@2|3@2|10@1|10@1|12@3|12@3#10@1|10@1|3@5|11@5|12@5#10", @"120#10@1|10@1|12@-1|12@-1#13", @"90#10@1|10@1|10@1#4", @"120#10@1|10@1|12@-1|12@-1#5", @"0#3@1|3@1|10@1|10@1|12@2#11@15|11@15|11@15|11@15|11@15#10@1|10@1|3@5|3@5|3@5|12@5|12@5#18", @"120#10@1|10@1|10@1|10@1|11@-1|11@-1|12@-1#10", @"0#10@1|10@1|10@1#10@1|10@1|10@1#3", @"0#10@1|3@5|12@5|11@5#10@1|3@5|11@5|12@5#10@2|11@3|12@3#10", @"100#10@1|10@1|10@1|10@1#4",@"150#10@3|10@3#2", @"0#10@1|10@1|11@5|12@5#3@1|10@1|10@1|11@5|11@5|12@3#11@10|11@10|3@3|10@1|10@1#15", @"115#10@1|10@1|10@1|10@1|11@-1|12@-1#25" }};
    /// <summary>
    /// Normal gameplay strings in the same [stage][level] shape. The third section is a wave count
    /// for W, a kill count for K, and an id@count goal list for KB, C and CB.
    /// </summary>
    private static readonly string[][] normalStringGameplays = { new string[]{ @"0#W|A#1", @"0#W|A#2",@"0#W|G#1", @"0#W|AG#2", @"0#CB|AG#8@20", @"1#CB|AG#8@20",@"1#W|AG#2", @"1#K|AG#13",  @"0#K|AG#13", @"0#W|AG#2", @"3#K|AG#10", @"3#W|AG#2", @"0#W|AG#2", @"0#KB|AG#4@5", @"3#KB|AG#5@5", @"2#C|AG#8@18", @"2#C|AG#8@20", @"0#W|AG#2", @"3#KB|AG#5@5", @"1#C|AG#8@30" }, new string[]{ @"4#W|AG#2", @"3#K|AG#25",@"4#W|G#2", @"4#K|AG#38", @"2#CB|A#8@50", @"1#W|A#2", @"2#W|G#2", @"0#K|AG#5", @"3#CB|AG#8@30", @"1#W|A#3",@"4#W|AG#3", @"1#CB|G#8@100",@"2#KB|AG#8@5",@"0#KB|AG#8@2|7@10", @"1#W|AG#2", @"0#CB|AG#8@125", @"3#C|A#8@45", @"4#W|AG#3", @"2#K|AG#25",@"1#K|AG#8" }, new string[]{ @"4#W|A#3", @"3#C|AG#8@50", @"2#W|AG#3", @"1#K|AG#50", @"0#KB|AG#10@5", @"2#CB|AG#8@100",@"4#W|AG#3", @"0#C|AG#8@75",@"1#W|G#3",  @"3#K|AG#50",  @"4#CB|AG#8@150", @"2#KB|AG#12@10|11@25",@"3#W|AG#3", @"1#C|AG#8@50", @"0#W|AG#2",@"2#W|AG#3", @"3#CB|AG#8@150", @"4#KB|AG#11@50", @"1#W|AG#3", @"3#C|AG#8@50" }};
    
    private GameLevel.Wave[] waves;
    /// <summary>
    /// Time value from the first section of the level string; the info text shows it as a time
    /// limit in seconds only when it is above zero.
    /// </summary>
    private int time;
    /// <summary>
    /// Cap read from the level string's trailing integer and exposed as MaxEnemy; it stays 0 when
    /// the string has no such integer.
    /// </summary>
    private int maxBoredom;

    /// <summary>
    /// Private, so levels are only built through the static factories in this class.
    /// </summary>
    private GameLevel() {
    }

#region Generate Level
    internal int WaveCount {
        get {
            return waves.Length;
        }
    }

    internal int Time {
        get {
            return time;
        }
    }

    internal int MaxEnemy {
        get {
            return maxBoredom;
        }   
    }

    /// <summary>
    /// Fixed four-wave layout whose parts are 0, 0@1, 0@2, 0@1|1@1 and 1@2. The last part is not a
    /// plain integer, so all four parts after the time become waves and the cap stays 0.
    /// </summary>
    internal static GameLevel GetAutoLevel() {
        string stringLevel = "0#0@1#0@2#0@1|1@1#1@2";
        GameLevel level = GetLevel(stringLevel);
        level.AllowGun = true;
        level.AllowPunch = true;
        return level;
    }

    /// <summary>
    /// Builds a level with no waves, for modes whose enemies are not driven by a wave list; the cap
    /// is set directly here instead of parsed.
    /// </summary>
    internal static GameLevel GetEmptyLevel(RangerType[] rangers, bool allowPunch = true, bool allowGun = true, GameMode mode = GameMode.ClearWave, int maxEnemy = 6) {
        return new GameLevel() {
            waves = new Wave[0],
            Mode = mode,
            RangerTypes = rangers,
            AllowPunch = allowPunch,
            AllowGun = allowGun,
            maxBoredom = maxEnemy
        };
    }

    /// <summary>
    /// Parses a layout string: the time comes first, then the waves, then an optional cap.
    /// </summary>
    private static GameLevel GetLevel(string stringLevel) {
        GameLevel result = new GameLevel();
        string[] parts = stringLevel.Split(sharpSeparator);
        result.time = int.Parse(parts[0]);

        int m;
        int n = parts.Length - 1;
        // Only the last part is checked for a plain integer. For "90#2" the parts are "90" and
        // "2"; "2" parses, so time is 90, the cap is 2 and no waves remain. A trailing wave must
        // therefore contain '@' to be kept as a wave.
        if (int.TryParse(parts[parts.Length - 1], out m)) {
            result.maxBoredom = m;
            n--;
        }
        
        // Waves fill parts 1 to n, skipping the time at index 0 and the cap when it was taken from
        // the end.
        Wave[] waves = new Wave[n];
        for (int i = 0; i < waves.Length; i++) {
            string[] waveString = parts[i + 1].Split(pipeSeparator);
            WaveEnemy[] enemies = new WaveEnemy[waveString.Length];
            for (int j = 0; j < enemies.Length; j++) {
                string[] enemyString = waveString[j].Split(countSeparator);
                int id = int.Parse(enemyString[0]);
                // Counts are stored as given, including -1; only Wave's total adjusts them.
                int num = int.Parse(enemyString[1]);
                enemies[j] = new WaveEnemy(id, num);
            }
            waves[i] = new Wave(enemies);
        }
        result.waves = waves;
        return result;
    }

    /// <summary>
    /// Returns null for any index outside the waves, which includes every index for an empty level.
    /// </summary>
    internal Wave GetWave(int i) {
        if (i < 0 || i >= waves.Length) {
            return null;
        }
        return waves[i];
    }

    /// <summary>
    /// Set only by the factories in this class. AllowPunch and AllowGun stay false unless a factory
    /// turns them on.
    /// </summary>
    internal RangerType[] RangerTypes { get; private set; }
    internal bool AllowPunch { get; private set; }
    internal bool AllowGun { get; private set; }
    internal GameMode Mode { get; private set; }
#endregion
#region Generate Gameplay
    /// <summary>
    /// Uses the same index into both training arrays; an index past either array throws.
    /// </summary>
    internal static Gameplay GetTrainingGameplay(int levelIdx, RangerType[] rangers) {
        string stringLevel = trainingStringLevels[levelIdx];
        string trainGameplay = trainingStringGameplays[levelIdx];
        return GetGameplay(stringLevel, trainGameplay, rangers);
    }

    /// <summary>
    /// The stage enum value is used directly as the first array index.
    /// </summary>
    internal static Gameplay GetNormalGameplay(StageType stage, int levelIdx, RangerType[] rangers) {
        int stageIdx = (int) stage;
        string stringLevel = normalStringLevels[stageIdx][levelIdx];
        string stringGameplay = normalStringGameplays[stageIdx][levelIdx];
        return GetGameplay(stringLevel, stringGameplay, rangers);
    }

    private static Gameplay GetGameplay(string stringLevel, string stringGameplay, RangerType[] rangers) {
        Gameplay gameplay = null;
        GameLevel level = GetLevel(stringLevel);
        string[] rangerTypeAndRest = stringGameplay.Split(sharpSeparator);
        // Rangers passed in by the caller take priority. Only when none are given is the first
        // gameplay field used, and a negative value there leaves RangerTypes unset. For
        // "2#KB|AG#12@10|11@25" with null rangers, RangerTypes becomes the single ranger 2.
        if (rangers == null) {
            int playableRanger = int.Parse(rangerTypeAndRest[0]);
            if (playableRanger >= 0) {
                rangers = new RangerType[]{ (RangerType) playableRanger };
            }
        }
        if (rangers != null) {
            level.RangerTypes = rangers;
        }
        string[] regimeAndExtra = rangerTypeAndRest[1].Split(pipeSeparator);
        // The third section is optional and is null when absent; the W branch does not read it.
        string extra = rangerTypeAndRest.Length > 2 ? rangerTypeAndRest[2] : null;

        // Weapons are only ever switched on: the letters A and G enable punch and gun, and a
        // string without the weapon part leaves both false.
        if (regimeAndExtra.Length > 1) {
            string weapons = regimeAndExtra[1];
            if (weapons.Contains("A")) {
                level.AllowPunch = true;
            }
            if (weapons.Contains("G")) {
                level.AllowGun = true;
            }
        }

        // The mode letters choose the subclass. A type that matches no branch, or a C-prefixed
        // type other than C or CB, returns null.
        string type = regimeAndExtra[0];
        if (type == "W") {
            level.Mode = GameMode.ClearWave;
            gameplay = new ClearWaveGameplay(level);
        }
        else if (type == "K") {
            level.Mode = GameMode.Kill;
            int n = int.Parse(extra);
            gameplay = new KillAnyGameplay(level, n);
        }
        else if (type == "KB") {
            level.Mode = GameMode.Kill;
            // Each goal is id@count. "12@10|11@25" yields two goals: type 12 needing 10 kills and
            // type 11 needing 25.
            string[] goals = extra.Split(pipeSeparator);
            QuestBoredom[] killBoredom = new QuestBoredom[goals.Length];
            for (int i = 0; i < goals.Length; i++) {
                string[] number = goals[i].Split(countSeparator);
                EnemyType eType = (EnemyType) int.Parse(number[0]);
                int needed = int.Parse(number[1]);
                killBoredom[i] = new QuestBoredom(eType, needed);
            }
            gameplay = new KillBoredomGameplay(level, killBoredom);
        }
        else if (type[0] == 'C') {
            // C and CB share Collecting mode and the same goal parsing; they differ only in which
            // gameplay class is built.
            level.Mode = GameMode.Collecting;
            string[] goals = extra.Split(pipeSeparator);
            QuestItem[] items = new QuestItem[goals.Length];
            for (int i = 0; i < goals.Length; i++) {
                string[] number = goals[i].Split(countSeparator);
                ItemType item = (ItemType) int.Parse(number[0]);
                int needed = int.Parse(number[1]);
                items[i] = new QuestItem(item, needed);
            }
            if (type == "C") {
                gameplay = new CollectingGameplay(level, items);
            }
            else if (type == "CB") {
                gameplay = new CollectingFromBox(level, items);
            }
        }
        
        return gameplay;
    }
    #endregion

    /// <summary>
    /// Builds the instruction text for a normal level from the same strings GetGameplay reads,
    /// without creating a level; each goal becomes a line starting with "- ".
    /// </summary>
    internal static LevelInfo GetNormalLevelInfo(StageType stage, int levelIdx) {
        int stageIdx = (int) stage;
        string gameplay = normalStringGameplays[stageIdx][levelIdx];
        string[] rangerTypeAndRest = gameplay.Split(sharpSeparator);
        int playableRanger = int.Parse(rangerTypeAndRest[0]);
        RangerType playable = (RangerType) playableRanger;
        string[] regimeAndExtra = rangerTypeAndRest[1].Split(pipeSeparator);
        string extra = rangerTypeAndRest.Length > 2 ? rangerTypeAndRest[2] : null;

        string regime = string.Empty;
        string type = regimeAndExtra[0];
        if (type == "W") {
            int n = int.Parse(extra);
            // For W the third section is used only here, as the wave count shown to the player;
            // GetGameplay does not read it.
            regime = "- Clear all " + n + " waves";
        }
        else if (type == "K") {
            int n = int.Parse(extra);
            regime = "- Defeat " + n + " boredoms";
        }
        else if (type == "KB") {
            string[] goals = extra.Split(pipeSeparator);
            for (int i = 0; i < goals.Length; i++) {
                string[] number = goals[i].Split(countSeparator);
                EnemyType eType = (EnemyType) int.Parse(number[0]);
                int needed = int.Parse(number[1]);
                // Lines after the first are joined with a newline, so "11@50" alone gives a single
                // line with the count 50 and the name supplied by UIManager.
                regime += (i > 0 ? "\n" : string.Empty) + "- Defeat " + needed + " " + UIManager.GetBoredomName(eType);
            }
        }
        else if (type[0] == 'C') {
            string[] goals = extra.Split(pipeSeparator);
            for (int i = 0; i < goals.Length; i++) {
                string[] number = goals[i].Split(countSeparator);
                ItemType item = (ItemType) int.Parse(number[0]);
                int needed = int.Parse(number[1]);
                // The item name comes from the enum value's string form.
                regime += (i > 0 ? "\n" : string.Empty) + "- Collect " + needed + " " + item;
            }
            if (type == "CB") {
                regime += "\n- Collect from boxes";
            }
        }
        string levelLayout = normalStringLevels[stageIdx][levelIdx];
        // Reads only the text before the first '#' of the layout, the same value GetLevel stores
        // as time. For "105#..." this adds a 105-second line, and 0 adds nothing.
        int timeLimit = int.Parse(levelLayout.Substring(0, levelLayout.IndexOf(sharpSeparator[0])));
        if (timeLimit > 0) {
            regime += "\n- Time Limit: " + timeLimit + " seconds";
        }
        return new LevelInfo(playable, regime);
    }

    /// <summary>
    /// Boss entries have no gameplay string: the text names the stage boss, and the ranger comes
    /// from a fixed mapping.
    /// </summary>
    internal static LevelInfo GetNormalBossInfo(StageType stage) {
        string instruction = "- Defeat " + UIManager.GetStageBossName(stage);
        return new LevelInfo(GetBossDefaultRanger(stage), instruction);
    }

    /// <summary>
    /// Canyon and DeepSea each have their own ranger; every other stage falls back to Tako.
    /// </summary>
    private static RangerType GetBossDefaultRanger(StageType stage) {
        switch (stage) {
            case StageType.Canyon: return RangerType.Pinat;
            case StageType.DeepSea: return RangerType.Tarra;
        }
        return RangerType.Tako;
    }
}
