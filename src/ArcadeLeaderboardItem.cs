/*
 * One leaderboard row that stores a score and displays a username, score and rank; its owner sets
 * the sibling order and then asks it to refresh the rank.
 */
using TMPro;
using UnityEngine;

public class ArcadeLeaderboardItem : MonoBehaviour
{
    private ulong score;
    [SerializeField] private TMP_Text gradeText;
    [SerializeField] private TMP_Text usernameText;
    [SerializeField] private TMP_Text scoreText;

    public ulong Score => score;

    public void Initialize(string username, ulong score)
    {
        usernameText.text = MathUtils.Truncate(username, 13);
        UpdateScore(score);
    }

    public void UpdateScore(ulong score)
    {
        this.score = score;
        scoreText.text = score.ToString();
    }

    /// <summary>
    /// Rank comes from hierarchy position, so sibling index 0 shows "1.".
    /// </summary>
    public void UpdateGradeText() => gradeText.text = (transform.GetSiblingIndex() + 1).ToString() + ".";
}
