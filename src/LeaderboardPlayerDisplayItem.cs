/*
 * Holds the text and image references for one leaderboard row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LeaderboardPlayerDisplayItem : MonoBehaviour
{

    public TextMeshProUGUI rankText, nameText, ScoreText;
    public Image icon, iconBg, bg;
}
