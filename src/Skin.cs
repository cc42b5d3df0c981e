/*
 * Serializable data for one purchasable skin; sorting a list of skins orders them by ascending
 * cost through CompareTo.
 */
using UnityEngine;

[System.Serializable]
public class Skin : System.IComparable<Skin>
{
	public string skinId;
	public int cost;
	public bool isLocked;
	public GameObject parentSkin;
	public PoolerScript babyPooler;
	public Color color;
	public Color textColor;//for rankingInfo
	public int colorId;

	/// <summary>
	/// Not serialized; SkinsManager sets it from planeSpeeds at speedIndex.
	/// </summary>
	internal float speed;
	public int speedIndex;
	[SerializeField]
	internal int index;//for testing purpose only
	[SerializeField]
	internal int parentIndex;//for testing purpose only

	public int CompareTo(Skin obj)
	{
		return cost.CompareTo(obj.cost);
	}
}
