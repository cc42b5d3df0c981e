/*
 * A serializable record that pairs a store item ID and amount with its price and description text.
 */
using TMPro;
using UnityEngine;

[System.Serializable]
public class StoreItem
{
	public string itemStoreID;
	public int amount;
	public TextMeshProUGUI priceText;
	public TextMeshProUGUI descriptionText;
}
