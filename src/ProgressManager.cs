/*
 * Maps the win count kept by LevelManager to a named rank through two parallel arrays, levelNames
 * and levelMilestones. It shows that rank on the menu and on a level-up screen, and fills a rank
 * chart once in Awake. Milestones must be ascending, and each chart row needs a matching name and
 * milestone.
 */
using System;
using TMPro;
using UnityEngine;

public class ProgressManager : MonoBehaviour
{
	public string[] levelNames;
	public int[] levelMilestones;

	public GameObject levelUpScreen;
	public GameObject menuStar;
	public GameObject menuLevelName;
	public GameObject levelUpMilestoneGo;

	public TextMeshProUGUI curLevelWinScreenText;
	public TextMeshProUGUI curLevelNameWinScreenText;
	public TextMeshProUGUI curLevelMenuText;
	public TextMeshProUGUI curLevelNameMenuText;

	public TextMeshProUGUI[] levelChartLevels;
	public TextMeshProUGUI[] levelChartNames;

	internal static ProgressManager Instance { get; set; }

	private void Awake()
	{
		Instance = this;

		// Each row spans its milestone up to one less than the next, so with milestones 1, 5, 10
		// the first row reads "1 TO 4".
		for (int i = 0; i < levelChartLevels.Length; i++)
		{
			levelChartNames[i].text = levelNames[i];
			if (i + 1 < levelChartLevels.Length)
			{
				levelChartLevels[i].text = levelMilestones[i] + " TO " + (levelMilestones[i + 1] - 1);
			}
			else
			{
				levelChartLevels[i].text = levelMilestones[i] + " TO ";
			}
		}
	}

	public void ShowLevelUpScreen(bool show)
	{
		levelUpScreen.SetActive(show);
		if (show)
		{
			GameState.Instance.SetState(GameStates.LEVEL_UP_SCREEN);

			curLevelWinScreenText.text = LevelManager.Instance.numWins + "";
			// The rank name appears only when the win count equals a milestone exactly, that is,
			// on the win that reaches a new rank.
			if (Array.Exists(levelMilestones, x => x == LevelManager.Instance.numWins))
			{
				levelUpMilestoneGo.SetActive(true);
				curLevelNameWinScreenText.text = levelNames[GetLevelNameIndexByLevel(LevelManager.Instance.numWins)];
			}
			else
			{
				levelUpMilestoneGo.SetActive(false);
			}
		}
		else
		{
			GameState.Instance.SetState(GameStates.RESULT_SCREEN);
		}
	}
	public void SetMenuValues()
	{
		if (LevelManager.Instance.numWins > 0)
		{
			curLevelMenuText.text = LevelManager.Instance.numWins + "";
			curLevelNameMenuText.text = levelNames[GetLevelNameIndexByLevel(LevelManager.Instance.numWins)];
		}
		else
		{
			menuStar.SetActive(false);
			menuLevelName.SetActive(false);
		}
	}

	/// <summary>
	/// Returns the index i with milestones[i] &lt;= level &lt; milestones[i+1]; any level in no
	/// such range, including those above the last milestone, gets the last index. With 1, 5, 10,
	/// level 7 returns 1 and level 12 returns 2.
	/// </summary>
	private int GetLevelNameIndexByLevel(int level)
	{
		for (int i = 0; i < levelMilestones.Length - 1; i++)
		{
			if (level >= levelMilestones[i] && level < levelMilestones[i + 1])
			{
				return i;
			}
		}
		return levelMilestones.Length - 1;
	}
}
