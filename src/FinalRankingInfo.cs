/*
 * Fills one final-ranking row. It formats shells as two digits, so 5 becomes "05", and tints four
 * elements with the given colour. When a rank sprite is given, it shows the icon; when the sprite
 * is null, it shows text such as "4th".
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FinalRankingInfo : MonoBehaviour
{
    public Image bg;
    public TextMeshProUGUI shellRewardText;
    public Image rankIcon;
    public TextMeshProUGUI curRankText;
    public Image flagIcon;
    public TextMeshProUGUI nameText;
    public Image eggIcon;
    public TextMeshProUGUI xText;
    public TextMeshProUGUI curHealthText;

	internal void Init(Sprite bgSprite, int shells, Sprite rankIconSprite, int rank, int health, string playerName, Sprite flagSprite, Color color)
	{
        bg.sprite = bgSprite;
        shellRewardText.text = shells.ToString("00");

        curHealthText.color = xText.color = nameText.color = eggIcon.color = color;

        if (rankIconSprite != null)
        {
            rankIcon.enabled = true;
            rankIcon.sprite = rankIconSprite;
            curRankText.enabled = false;
        }
        else
        {
            rankIcon.enabled = false;
            curRankText.enabled = true;
            curRankText.text = rank + "th";
        }

        curHealthText.text = health.ToString();
        nameText.text = playerName;
        flagIcon.sprite = flagSprite;
	}
}
