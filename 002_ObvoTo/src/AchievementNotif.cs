/*
 * Shows a popup for each newly unlocked achievement, one at a time, and stays alive across scene
 * loads. Start subscribes to the manager's OnNewAchievement event. The handler appends each
 * achievement to a queue and starts the display coroutine only when none is running. That
 * coroutine drains the queue, including items added while it runs, then clears the queueing flag;
 * OnDestroy unsubscribes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class AchievementNotif : MonoBehaviour
{
  const int SHOW_DURATION = 2;

  Image iconImage;
  Text titleText;
  Text descText;
  LinkedList<AchievementInfo> newAchievementList;
  AchievementManager achievementManager;
  ObvoTo.UI.VerticalAnimator vAnimator;
  bool queueing;

  void Start ()
  {
    DontDestroyOnLoad(gameObject);
    var t = transform;
    iconImage = t.Find("Icon").GetComponent<Image>();
    titleText = t.Find("TitleText").GetComponent<Text>();
    descText = t.Find("DescText").GetComponent<Text>();
    vAnimator = GetComponent<ObvoTo.UI.VerticalAnimator>();
    enabled = false;
    newAchievementList = new LinkedList<AchievementInfo>();
    achievementManager = Singleton<AchievementManager>.Instance;
    achievementManager.OnNewAchievement += HandleOnNewAchievement;
  }

  void HandleOnNewAchievement(AchievementInfo info)
  {
    newAchievementList.AddLast(info);
    if (!queueing)
    {
      StartCoroutine(CShowAchievement());
    }
  }

  IEnumerator CShowAchievement()
  {
    queueing = true;
    while (newAchievementList.Count > 0)
    {
      var ach = newAchievementList.First.Value;
      newAchievementList.RemoveFirst();
      SoundManager.PlaySFX("AchievementUnlocked");
      iconImage.sprite = UIManager.LoadUISprite("Menu/Achievement/" + ach.icon);
      titleText.text = ach.title.ToUpper();
      descText.text = ach.requirement;
      // Waiting on the nested coroutine stops notifications from overlapping.
      yield return StartCoroutine(CShowNotification());
    }
    queueing = false;
  }

  /// <summary>
  /// One cycle: slide in, hold for SHOW_DURATION seconds after the entry animation ends, slide out,
  /// then pause 0.1 seconds before the next.
  /// </summary>
  IEnumerator CShowNotification()
  {
    vAnimator.Enter();
    while (vAnimator.Animating) { yield return null; }
    yield return StartCoroutine(ObvoTo.UI.UIHelper.WaitFor(SHOW_DURATION));
    vAnimator.ExitNoDisable();
    while (vAnimator.Animating) { yield return null; }
    yield return StartCoroutine(ObvoTo.UI.UIHelper.WaitFor(0.1f));
  }

  void OnDestroy()
  {
    // The manager is null when Start never ran, so there is nothing to unsubscribe.
    if (achievementManager != null)
    {
      achievementManager.OnNewAchievement -= HandleOnNewAchievement;
    }
  }
}
