/*
 * Sets up third-party services and frame pacing once per app run: the first instance survives
 * scene loads and later copies destroy themselves. Awake starts the Facebook SDK and LeanTween,
 * and Start waits 0.2 seconds and then, outside the editor, initializes GameAnalytics and Unity
 * Ads.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class SDK_Initialiser : MonoBehaviour
{
	static SDK_Initialiser Instance { get; set; }

	private void Awake()
	{
		if (Instance != null)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;

		QualitySettings.vSyncCount = 0;
		if (!Application.isEditor)
		{
			// The frame cap takes effect because vSync was turned off above.
			Application.targetFrameRate = 30;
		}
		DontDestroyOnLoad(gameObject);

		// Reserves room for up to 1000 simultaneous tweens.
		LeanTween.init(1000);

		if (!Facebook.Unity.FB.IsInitialized)
		{
			// Initialize the Facebook SDK
			Facebook.Unity.FB.Init(InitCallback, OnHideUnity);
		}
		else {
			// Already initialized, signal an app activation App Event
			Facebook.Unity.FB.ActivateApp();
		}

		InitializeUnityAds();
	}

	private void InitCallback()
	{
		if (Facebook.Unity.FB.IsInitialized)
		{
			// Signal an app activation App Event
			Facebook.Unity.FB.ActivateApp();
		}
		else
		{
			Debug.Log("Failed to Initialize the Facebook SDK");
		}
	}

	private void OnHideUnity(bool isUnityShown)
	{
	}

	IEnumerator Start()
	{
		yield return new WaitForSeconds(.2f);
		if (!Application.isEditor)
		{
			InitializeGameAnalytics();
			InitializeUnityAds();
		}
	}

	private void InitializeGameAnalytics()
	{
		GameAnalyticsSDK.GameAnalytics.Initialize();
	}

	private void InitializeUnityAds()
	{
		if (!Application.isEditor)
		{
			// Unity Ads
			UnityEngine.Advertisements.Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");
		}
	}

}
