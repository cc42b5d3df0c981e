/*
 * Holds groups of names that share an icon and draws random name and icon pairs from them, with
 * every icon different within one batch.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class PlayerNamesAndIcon
{
    public Sprite icon;
    public string[] names;
}

[System.Serializable]
public class PlayerNameAndIcon
{
    public Sprite icon;
    public string name;
}

public class PlayerNameAndIconsList : MonoBehaviour
{
    public List<PlayerNamesAndIcon> playerNameList;

    internal static PlayerNameAndIconsList Instance { get; set; }

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Picks a random group, then a random name from that group. Each group needs at least one
    /// name.
    /// </summary>
    private PlayerNameAndIcon GetRandomPlayerNameAndIcon()
    {
        PlayerNameAndIcon playerNameAndIcon = new PlayerNameAndIcon();

        int index = Random.Range(0, playerNameList.Count);

        playerNameAndIcon.icon = playerNameList[index].icon;
        playerNameAndIcon.name = playerNameList[index].names[Random.Range(0, playerNameList[index].names.Length)];

        return playerNameAndIcon;
    }

    internal List<PlayerNameAndIcon> GetRandomPlayerNameAndIcons(int num)
    {
        List<PlayerNameAndIcon> listToReturn = new List<PlayerNameAndIcon>();

        for (int i = 0; i < num; i++)
        {
            var temp = GetRandomPlayerNameAndIcon();

            // Redraws until the icon is unused in the list. The loop only ends if num is no larger
            // than the number of distinct icons.
            while (listToReturn.FirstOrDefault(x => x.icon == temp.icon) != null)
            {
                temp = GetRandomPlayerNameAndIcon();
            }

            listToReturn.Add(temp);
        }

        return listToReturn;
    }
}
