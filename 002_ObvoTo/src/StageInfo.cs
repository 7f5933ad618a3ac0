/*
 * Immutable bundle of six per-stage counters (score, levels and stars done against their totals,
 * and progress), set only through the constructor.
 */
using UnityEngine;
using LitJson;

struct StageInfo {
		public readonly int score, levelCompleted, totalLevel, starCollected, totalStar, progress;
		
		public StageInfo(int score, int levelCompleted, int totalLevel, int starCollected, int totalStar, int progress) {
				this.score = score;
				this.levelCompleted = levelCompleted;	
				this.totalLevel = totalLevel;
				this.starCollected = starCollected;
				this.totalStar = totalStar;
				this.progress = progress;
		}
}
