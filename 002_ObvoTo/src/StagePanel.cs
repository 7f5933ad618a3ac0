/*
 * Fills one stage card with a score, cleared levels, collected stars, and either a progress value
 * or a completed marker. Awake must run before the setters because it finds the Text fields by
 * child path. The training-ground and battle-lab setters reuse the progress label for their own
 * number.
 */
using UnityEngine;
using UnityEngine.UI;

public class StagePanel : MonoBehaviour
{
    private Text scoreText;
    private Text levelText;
    private Text starsText;
    private Text progressText;

    private GameObject progressObject;
    private GameObject completedObject;

    private void Awake()
    {
        Transform optTransform = transform;
        scoreText = optTransform.Find("Score/Value").GetComponent<Text>();
        levelText = optTransform.Find("Level/Value").GetComponent<Text>();
        starsText = optTransform.Find("Stars/Value").GetComponent<Text>();

        Transform progressTransform = optTransform.Find("Progress");
        progressObject = progressTransform.gameObject;
        progressText = progressTransform.Find("Value").GetComponent<Text>();

        completedObject = optTransform.Find("Completed").gameObject;
    }

    /// <summary>
    /// The score goes through UIManager.FormatScore; levels and stars are shown as counts such as
    /// 3/10.
    /// </summary>
    public void SetStageInfo(int score, int levelCompleted, int totalLevel, int starCollected, int totalStar, int progress)
    {
        scoreText.text = UIManager.FormatScore(score);
        levelText.text = levelCompleted + "/" + totalLevel;
        starsText.text = starCollected + "/" + totalStar;

        SetProgress(progress);
    }

    public void SetTrainingGroundScore(int score)
    {
        // Concatenating with string.Empty turns the int into text.
        progressText.text = string.Empty + score;
        progressObject.SetActive(true);
        completedObject.SetActive(false);
    }

    public void SetBattleLabScore(int win, int battle)
    {
        progressText.text = win + "/" + battle;
        progressObject.SetActive(true);
        completedObject.SetActive(false);
    }
    
    /// <summary>
    /// Below 100, the label shows the percentage, so 45 becomes 45%. At 100 or more, the progress
    /// block is hidden and Completed is shown instead, and the label is left unchanged.
    /// </summary>
    private void SetProgress(int progress)
    {
        bool inProgress = progress < 100;
        if (inProgress)
        {
            progressText.text = progress + "%";
        }
        progressObject.SetActive(inProgress);
        completedObject.SetActive(!inProgress);
    }
	
}
