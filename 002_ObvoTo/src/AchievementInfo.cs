/*
 * Holds one achievement's display data (icon, title, requirement) plus its reward type and count;
 * by default the reward is zero crystals.
 */
using UnityEngine;

internal class AchievementInfo {

	internal readonly string title, icon, requirement;

	internal readonly ItemType rewardType;
	internal readonly int rewardCount;
	
	internal AchievementInfo(string icon, string title, string requirement,
		ItemType rewardType = ItemType.Crystal, int rewardCount = 0) {
		this.icon = icon;
		this.title = title;
		this.requirement = requirement;
		this.rewardType = rewardType;
		this.rewardCount = rewardCount;
	}
}
