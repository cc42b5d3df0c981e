/*
 * Runs rewarded and interstitial video ads through Unity Ads, then grants rewards on the main
 * loop. Each Show method checks connectivity, sets a purpose flag (extra babies, free stars or
 * double coins) and shows the matching placement with AdReward as the callback. AdReward only sets
 * giveReward or cancelAd. Update polls those flags, applies the reward for whichever purpose flag
 * is set, then clears every flag and saves the level data. In the editor no ad is shown:
 * giveReward is set at once, so the reward arrives on the next frame.
 */
using System.Collections;
using ToastPlugin;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class AdsManager : MonoBehaviour
{
    public bool loadShowAdsValue; 
    public bool showAds = true;

    public int watchAdBabyGain;
    public int watchAdStarsRewardValue;

    internal bool adsForFreeStars;
    internal bool adForExtraBabies;
    internal bool adForDoubleCoins;
    internal bool giveReward;
    internal bool cancelAd;
    internal bool requestInterstitial;

    private int playCount;
    private bool rewardedVideoPlayed;

    internal static AdsManager Instance { get; set; }

    private void Awake()
    {
        Instance = this;
    }


    /// <summary>
    /// Keeps the rewarded-ad menu hidden until the extra-babies placement reports ready, checking
    /// once per frame.
    /// </summary>
    private IEnumerator Start()
    {
        UiManager.Instance.rewardedAdMenuGo.SetActive(false);

        yield return new WaitUntil(() => IsRewardedAdForExtraBabiesReady());

        UiManager.Instance.rewardedAdMenuGo.SetActive(true);
    }

    /// <summary>
    /// showAds is read from PlayerPrefs only when loadShowAdsValue is set; a missing key defaults
    /// to 1, which means ads on.
    /// </summary>
    internal void LoadGame()
    {
        if (loadShowAdsValue)
        {
            showAds = PlayerPrefs.GetInt("showAds", 1) == 1;
        }
    }
    
    internal void SaveGame()
    {
        PlayerPrefs.SetInt("showAds", showAds ? 1 : 0);
    }

    /// <summary>
    /// Nothing in the shown code resets rewardedVideoPlayed to false, so once any rewarded ad has
    /// been requested, interstitials stay off for this component's lifetime.
    /// </summary>
    internal void ShowInterstitialAd(float delay = .1f)
    {
        if (!showAds || rewardedVideoPlayed)
            return;

        if (Advertisement.IsReady("video"))
        {
            Advertisement.Show("video");
        }
    }

    public void ShowRewardedAdForExtraBabies()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ToastHelper.ShowToast("No Internet Connectivity", false);

            return;
        }

        // Set before availability is checked, so even a request that finds no ad still turns off
        // interstitials.
        rewardedVideoPlayed = true;

        adForExtraBabies = true;

        // The editor skips the ad and marks the reward as earned; Update grants it next frame.
        if (Application.isEditor)
        {
            giveReward = true;

            return;
        }

        if (Advertisement.IsReady("rewardedVideoStartingBabies"))
        {
            var options = new ShowOptions { resultCallback = AdReward };

            Advertisement.Show("rewardedVideoStartingBabies", options);
        }
        else
        {
            // Clearing the purpose flag means a later reward from another placement cannot also
            // grant extra babies.
            ToastHelper.ShowToast("No Ads Available. Try later.", false);

            adForExtraBabies = false;
        }
    }

    public void ShowRewardedAdForFreeStars()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ToastHelper.ShowToast("No Internet Connectivity", false);
            
            return;
        }

        rewardedVideoPlayed = true;
        
        adsForFreeStars = true;

        if (Application.isEditor)
        {
            giveReward = true;

            return;
        }

        if (Advertisement.IsReady("rewardedVideoMenuCoconuts"))
        {
            var options = new ShowOptions { resultCallback = AdReward };

            Advertisement.Show("rewardedVideoMenuCoconuts", options);
        }
        else
        {
            ToastHelper.ShowToast("No Ads Available. Try later.", false);

            adsForFreeStars = false;
        }
    }

    public void ShowRewardedAdForDoubleCoins()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ToastHelper.ShowToast("No Internet Connectivity", false);

            return;
        }

        rewardedVideoPlayed = true;
        
        adForDoubleCoins = true;

        if (Application.isEditor)
        {
            giveReward = true;

            return;
        }

        if (Advertisement.IsReady("rewardedVideoDoubleCoconuts"))
        {
            var options = new ShowOptions { resultCallback = AdReward };

            Advertisement.Show("rewardedVideoDoubleCoconuts", options);
        }
        else
        {
            ToastHelper.ShowToast("No Ads Available. Try later.", false);

            adForDoubleCoins = false;
        }
    }


    /// <summary>
    /// Skipped and Failed only raise cancelAd when no reward is pending, so a finished result is
    /// never turned into a cancel. For example, if Finished has set giveReward and Update has not
    /// yet run, a later Failed leaves cancelAd false.
    /// </summary>
    private void AdReward(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                giveReward = true;
                break;
            case ShowResult.Skipped:
                cancelAd = !giveReward;
                break;
            case ShowResult.Failed:
                cancelAd = !giveReward;
                break;
        }
    }

    /// <summary>
    /// Each readiness check returns true in the editor, matching the Show methods, which grant the
    /// reward there without an ad.
    /// </summary>
    internal bool IsRewardedAdForStarsReady()
    {
        if (Application.isEditor)
        {
            return true;
        }

        return Advertisement.IsReady("rewardedVideoMenuCoconuts");
    }

    internal bool IsRewardedAdForExtraBabiesReady()
    {
        if (Application.isEditor)
        {
            return true;
        }

        return Advertisement.IsReady("rewardedVideoStartingBabies");
    }

    internal bool IsRewardedAdForDoubleStarsReady()
    {
        if (Application.isEditor)
        {
            return true;
        }

        return Advertisement.IsReady("rewardedVideoDoubleCoconuts");
    }


    void Update()
    {
        // Rewards are applied here rather than in AdReward, so all game and UI changes happen
        // inside Update.
        if (giveReward)
        {
            giveReward = false;

            AudioManager.Instance.PlaySound(AudioManager.Instance.purchase);
            
            if (adForExtraBabies)
            {
                LevelManager.Instance.parents[0].SpawnChildren(watchAdBabyGain);

                LevelManager.Instance.startWithSpeed = true;

                UiManager.Instance.rewardedAdMenuGo.SetActive(false);
            }

            if (adForDoubleCoins)
            {
                rewardedVideoPlayed = true;

                UiManager.Instance.rewardedAdFinalRankingGo.SetActive(false);

                // The shown reward text is parsed, and a failed parse gives 0. Adding that amount
                // again doubles the reward: with the text "15", 15 shells are added and the text
                // counts up from 15 to 30 over one second. The "00" format pads to at least two
                // digits.
                int.TryParse(UiManager.Instance.levelFinishRewardText.text, out var coins);
                LevelManager.Instance.AddShells(coins);

                LeanTween.value(coins, coins * 2, 1f).setOnUpdate((float updatedVal) =>
                {
                    UiManager.Instance.levelFinishRewardText.text = ((int)updatedVal).ToString("00");
                });
            }

            if (adsForFreeStars)
            {
                rewardedVideoPlayed = true;

                LevelManager.Instance.AddShells(watchAdStarsRewardValue);
            }

            // All purpose flags are cleared even when only one was set, so each reward is granted
            // once.
            playCount = 0;
            cancelAd = false;

            adForExtraBabies = false;
            adForDoubleCoins = false;
            adsForFreeStars = false;

            LevelManager.Instance.SaveGame();
        }
        else if (cancelAd)
        {
            cancelAd = false;

            adForExtraBabies = false;
            adForDoubleCoins = false;
            adsForFreeStars = false;
        }
    }
}
