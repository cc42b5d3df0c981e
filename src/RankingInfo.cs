/*
 * One row of a ranking list, showing rank as "#n", a health count, and the player's name, flag and
 * color; Init fills everything, while UpdateValues refreshes only rank and health.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RankingInfo : MonoBehaviour
{
	public Transform rankingtransform;

	public TextMeshProUGUI curRankText;
	public Image eggIcon;
	public TextMeshProUGUI xText;
	public TextMeshProUGUI curHealthText;

	public TextMeshProUGUI nameText;
	public Image flagIcon;



	internal void Init(int rank, int health, string playerName, Sprite flagSprite, Color color)
	{
		UpdateColor(color);
		curRankText.text = "#" + rank;
		curHealthText.text = health.ToString();
		nameText.text = playerName;
		flagIcon.sprite = flagSprite;
	}

	internal void UpdateValues(int rank, int health)
	{
		curRankText.text = "#" +  rank;
		curHealthText.text = health.ToString();
	}

	internal void UpdateColor(Color color)
	{
		// A chained assignment gives the egg icon and all four texts the same color.
		eggIcon.color = xText.color = curHealthText.color = curRankText.color = nameText.color = color;
	}
}
