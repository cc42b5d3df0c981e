/*
 * Runs the skin shop: it builds a row of preview models, scrolls between them, buys or selects
 * skins, keeps lock state and the selection in PlayerPrefs, and assigns skins to the player and
 * opponents. Awake sorts skins by cost and lays them out, and LoadGame then restores state and
 * positions the row. Skin indices everywhere refer to that sorted order. Buying or selecting gives
 * the player the chosen skin and each other parent one chosen by GetUnusedSkin.
 */
using FSG.MeshAnimator;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class SkinsManager : MonoBehaviour
{
	public Transform skinPlacementTransform;
	public float distanceBetweenEachSkin;
	public GameObject buySkinButtonGo;
	public GameObject selectSkinButtonGO;
	public GameObject selectedSkinLabelGO;
	public GameObject costWrapper;
	public TextMeshProUGUI costText;
	/// <summary>
	/// The last spacing applied to the previews; Update compares against it to detect changes.
	/// </summary>
	float oldDistance;

	/// <summary>
	/// shopIndex is the skin on display and selectedSkinIndex the one in use; they differ while
	/// browsing.
	/// </summary>
	int shopIndex;
	internal int selectedSkinIndex;

	public Image[] speedStars;
	public int[] planeSpeeds;

	public List<Skin> skins;
	[SerializeField]
	internal List<Skin> usedSkins;

	public bool runUpdate;

	List<GameObject> shopScreenObjects;

	internal static SkinsManager Instance { get; set; }
	private void Awake()
	{
		usedSkins = new List<Skin>();
		shopScreenObjects = new List<GameObject>();
		Instance = this;

		Quaternion skinRot = Quaternion.Euler(0, -42, 11.38f);
		// Sorting happens before layout, so preview positions and the saved selected index both
		// follow cost order.
		skins.Sort();
		for (int i = 0; i < skins.Count; i++)
		{
			// speedIndex must be a valid index into planeSpeeds.
			skins[i].speed = planeSpeeds[skins[i].speedIndex];

			var go = Instantiate(skins[i].parentSkin, skinPlacementTransform);
			go.transform.GetChild(0).GetComponent<MeshAnimator>().updateWhenOffscreen = true;
			var pos = Vector3.zero;
			// Preview i sits at i times the spacing along local x.
			pos.x = i * distanceBetweenEachSkin;
			go.transform.localPosition = pos;
			go.transform.localRotation = skinRot;
			go.SetActive(true);
			// Turns off emission on every particle system under this manager, inactive ones
			// included, so previews stay still in the shop.
			foreach (var item in GetComponentsInChildren<ParticleSystem>(true))
			{
				var em = item.emission;
				em.enabled = false;
			}
			shopScreenObjects.Add(go);
		}
		oldDistance = distanceBetweenEachSkin;
	}

	internal void LoadGame()
	{
		int index = 0;
		foreach (var item in skins)
		{
			if (PlayerPrefs.HasKey("skinLocked_" + item.skinId))
			{
				item.isLocked = PlayerPrefs.GetInt("skinLocked_" + item.skinId) == 1;
			}
			item.index = index++;
		}


		// Both indices start at the saved selection, default 0, so the shop opens on the skin in
		// use.
		shopIndex = selectedSkinIndex = PlayerPrefs.GetInt("selectedSkinIndex", 0);//shown skin is the selected one on loading
		SetSpeedStars(shopIndex);

		Vector3 pos = skinPlacementTransform.localPosition;
		// Shifting the row by minus index times spacing brings that preview to the origin; index 3
		// with spacing 2 gives x = -6.
		pos.x = -shopIndex * distanceBetweenEachSkin;
		skinPlacementTransform.localPosition = pos;
	}



	internal void SaveGame()
	{
		PlayerPrefs.SetInt("selectedSkinIndex", selectedSkinIndex);

		foreach (var item in skins)
		{
			// Lock state is keyed by skinId rather than index, so it does not depend on the order
			// of the list.
			PlayerPrefs.SetInt("skinLocked_" + item.skinId, item.isLocked ? 1 : 0);
		}
	}



	/// <summary>
	/// Picks an opponent skin that is unlocked, no faster than the player's, not yet used and with
	/// an untaken colorId. When none is left, the cheapest skin not yet used. usedSkins must be
	/// non-empty.
	/// </summary>
	internal Skin GetUnusedSkin()
	{
		Skin rand = usedSkins[0];//don't really care about this one cuz of use "do while"
		List<Skin> cpySkins = new List<Skin>(skins);
		// The first candidate, usedSkins[0], is already in usedSkins, so the loop always runs at
		// least once.
		while (rand.speed > LevelManager.Instance.parents[0].skin.speed || usedSkins.Contains(rand) || rand.isLocked || usedSkins.FirstOrDefault(x => x.colorId == rand.colorId) != null)
		{
			// Each rejected candidate leaves the copy, so the loop ends after at most skins.Count
			// tries.
			cpySkins.Remove(rand);
			if (cpySkins.Count == 0)
				return skins.First(x => !usedSkins.Contains(x));
			rand = cpySkins[UnityEngine.Random.Range(0, cpySkins.Count)];
		}
		return rand;
	}

	public void BuyOrSelectSkin()
	{
		var parents = LevelManager.Instance.parents;
		Skin skin = skins[shopIndex];
		if (skin.isLocked)
		{
			// A false result from AddShells stops the purchase, leaving the skin locked.
			if (!LevelManager.Instance.AddShells(-skin.cost))
				return;

			skin.isLocked = false;
			buySkinButtonGo.SetActive(false);
			costWrapper.SetActive(false);
		}

		AudioManager.Instance.PlaySound(AudioManager.Instance.purchase);

		selectedSkinIndex = shopIndex;

		// Skins are reassigned from scratch: the player first, then each other parent through
		// GetUnusedSkin.
		usedSkins.Clear();
		parents[0].SetSkin(skin);
		for (int i = 1; i < parents.Length; i++)
		{
			parents[i].SetSkin(GetUnusedSkin());
		}
		LevelManager.Instance.SaveGame();
		selectSkinButtonGO.SetActive(false);
		selectedSkinLabelGO.SetActive(true);
	}

	private void SetSpeedStars(int index)
	{
		int no = skins[index].speedIndex;
		// Stars 0 through speedIndex are lit and the rest are off, so speedIndex 2 lights three
		// stars.
		for (int i = 0; i <= no; i++)
		{
			speedStars[i].enabled = true;
		}
		for (int i = no + 1; i < speedStars.Length; i++)
		{
			speedStars[i].enabled = false;
		}
	}

	public void NextSkin()
	{
		ChangeSkin(1);
	}

	public void PreviousSkin()
	{
		ChangeSkin(-1);
	}
	private void ChangeSkin(int dir)
	{
		// Browsing stops at both ends instead of wrapping around.
		if (shopIndex + dir < 0 || shopIndex + dir >= skins.Count)
			return;

		AudioManager.Instance.PlayClickSound();

		shopIndex += dir;

		selectedSkinLabelGO.SetActive(shopIndex == selectedSkinIndex);
		// The skin in use shows only its label; any other skin shows the buy button and price if
		// locked, or the select button if not.
		if (shopIndex != selectedSkinIndex)
		{
			selectSkinButtonGO.SetActive(!skins[shopIndex].isLocked);
			buySkinButtonGo.SetActive(skins[shopIndex].isLocked);
			costWrapper.SetActive(skins[shopIndex].isLocked);
		}
		else
		{
			selectSkinButtonGO.SetActive(false);
			buySkinButtonGo.SetActive(false);
			costWrapper.SetActive(false);
		}

		SetSpeedStars(shopIndex);

		Vector3 vec = skinPlacementTransform.localPosition;

		// Cancelling first stops an older tween from competing over the position during fast
		// browsing; the new one eases x from its current value to -shopIndex times spacing over
		// 0.6 seconds, keeping y and z.
		LeanTween.cancel(skinPlacementTransform.gameObject);
		LeanTween.value(skinPlacementTransform.gameObject, vec.x, -shopIndex * distanceBetweenEachSkin, .6f).setEaseOutQuad().setOnUpdate((float val) =>
		{
			vec.x = val;
			skinPlacementTransform.localPosition = vec;
		});

		costText.text = skins[shopIndex].cost.ToString();
	}


	/// <summary>
	/// Only while runUpdate is set, the previews are laid out again when the spacing changes; the
	/// row offset itself is left as it is.
	/// </summary>
	private void Update()
	{
		if (runUpdate)
		{
			if (oldDistance != distanceBetweenEachSkin)
			{
				for (int i = 0; i < skins.Count; i++)
				{
					var pos = Vector3.zero;
					pos.x = i * distanceBetweenEachSkin;
					shopScreenObjects[i].transform.localPosition = pos;
				}

				oldDistance = distanceBetweenEachSkin;
			}
		}
	}
}
