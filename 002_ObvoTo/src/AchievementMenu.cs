/*
 * Builds the achievement screen. Start loads the row prefabs and reward icons, then creates one
 * row per achievement from the manager's list, in list order, under the content panel. An unlocked
 * row with a reward gets a claim button, which calls ClaimAchievement with that row's index;
 * ClaimAchievement grants the currency and swaps the row's panels. Any claim sets a dirty flag,
 * and OnDestroy then saves the player data once.
 */
using UnityEngine;
using UnityEngine.UI;
using ObvoTo;

public class AchievementMenu : ORMenu
{
  Transform ct;
  bool dirty;

  void Start()
  {
    SoundManager.PlayBGM("OtherMenu", true);

    var t = GetComponent<Transform>();
    t.Find("BottomLeftPanel/BackButton").GetComponent<Button>().onClick.AddListener(ToMainMenu);
    // When AskPlayService is set, the achievements UI opens directly. Otherwise the platform is
    // activated and the flag cleared, and the UI opens only if sign-in succeeds; a failed sign-in
    // shows a message instead.
    t.Find("NavigationPanel/ButtonPanel/GooglePlayGameButton").GetComponent<Button>().onClick.AddListener(() => {
      if (PersonalManager.Instance.AskPlayService)
      {
        GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
      }
      else
      {
        GooglePlayGames.PlayGamesPlatform.Activate();
        PersonalManager.Instance.AskPlayService = false;
        Social.localUser.Authenticate((bool success) => {
          if (success)
          {
            GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
          }
          else
          {
            UIManager.ShowMessage("Please enable Google Play Game Service to get achievement");
          }
        });
      }
    });
    ct = t.Find("ContentPanel/Content");

    var lockedPrefab = UIManager.LoadUI("AchievementPanelLocked");
    var unlockedPrefab =UIManager.LoadUI("AchievementPanelUnlocked");
    var crystal = UIManager.LoadUISprite("Menu/iconCrystalL");
    var coin = UIManager.LoadUISprite("Menu/iconCoinL");

    var list = Singleton<AchievementManager>.Instance.GetAchievements();

    int i = 0;
    foreach (var info in list)
    {
      Transform at;
      // A null icon makes this a locked row, which shows only the reward and the requirement.
      if (info.icon == null) // locked
      {
        var go = (GameObject)Instantiate(lockedPrefab);
        at = go.transform;
        at.Find("Reward/Panel/Image").GetComponent<Image>().sprite = info.rewardType == ItemType.Crystal ? crystal : info.rewardType == ItemType.Coin ? coin : null;
        at.Find("Reward/Panel/Text").GetComponent<Text>().text = info.rewardCount.ToString();
        at.Find("DescText").GetComponent<Text>().text = info.requirement;
      }
      else
      {
        var go = (GameObject)Instantiate(unlockedPrefab);
        at = go.transform;
        at.Find("Image").GetComponent<Image>().sprite = UIManager.LoadUISprite("Menu/Achievement/" + info.icon);
        at.Find("UnlockedPanel/TitleText").GetComponent<Text>().text = info.title;
        at.Find("UnlockedPanel/DescText").GetComponent<Text>().text = info.requirement;

        int rc = info.rewardCount;
        // With a positive reward, the claim panel replaces the unlocked panel. A reward of zero or
        // less removes the claim panel.
        if (rc > 0)
        {
          at.Find("UnlockedPanel").gameObject.SetActive(false);
          var rt = info.rewardType;
          var rs = info.rewardType == ItemType.Crystal ? crystal : info.rewardType == ItemType.Coin ? coin : null;
          var col = at.Find("ClaimPanel");
          col.Find("Reward/Image").GetComponent<Image>().sprite = rs;
          col.Find("Reward/Text").GetComponent<Text>().text = rc.ToString();
          // Copy of i, so each button's closure keeps its own row index rather than the loop's
          // final count.
          var idx = i;
          col.Find("ClaimButton").GetComponent<Button>().onClick.AddListener(() => ClaimAchievement(idx, rt, rc));
        }
        else
        {
          Destroy(at.Find("ClaimPanel").gameObject);
        }
      }
      // Rows are parented in list order, so ClaimAchievement can find a row as the child of ct at
      // the achievement's index.
      at.SetParent(ct, false);
      i++;
    }
  }

  void ClaimAchievement(int idx, ItemType rewardType, int rewardCount)
  {
    Singleton<AchievementManager>.Instance.ClaimAchievement(idx);

    // Only Crystal and Coin add currency; any other type is still claimed but grants nothing here.
    switch (rewardType)
    {
      case ItemType.Crystal:
        PersonalManager.Instance.AddCrystal(rewardCount);
        break;
      case ItemType.Coin:
        PersonalManager.Instance.AddCoin(rewardCount);
        break;
    }

    // Restores the unlocked view and removes the claim panel together with its button.
    var t = ct.GetChild(idx);
    t.Find("UnlockedPanel").gameObject.SetActive(true);
    Destroy(t.Find("ClaimPanel").gameObject);
    if (!dirty) { dirty = true; }

    // Example: 5 Coin gives "You get 5 Coins", while 1 Crystal gives "You get 1 Crystal".
    string s = "You get " + rewardCount + " " + rewardType.ToString();
    if (rewardCount > 1)
    {
      s += "s";
    }
    UIManager.ShowMessage(s);
  }

  void ToMainMenu()
  {
    LoadingGate.Load("MainMenu");
  }

  internal override bool OnBackPressed()
  {
    ToMainMenu();
    return true;
  }

  void OnDestroy()
  {
    // Saves once on leaving the menu rather than after every claim.
    if (dirty)
    {
      PersonalManager.Instance.Save();
    }
  }
}
