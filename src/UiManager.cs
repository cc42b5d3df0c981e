/*
 * Drives the game's interface as a scene-wide singleton. It switches which top-level screen is
 * visible, feeds the in-match display (countdown popups, kill popup, live rankings, power
 * buttons), and shows the end-of-match results and the death screen. Menu popups move the shared
 * GameState between states. Start shows a loading image for two seconds and then the menu.
 * StartGame and RestartGame bracket a match, and RestartGame saves through LevelManager before
 * reloading through a buffer scene. Most game data lives on LevelManager.Instance, and this class
 * reads it, writes player-facing values back and calls its SaveGame; sound, vibration, music and
 * debug egg settings go through PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SocialPlatforms;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using AppAdvisory.social;
using ToastPlugin;
using UnityEngine.Networking;
using GameAnalyticsSDK;

public class UiManager : MonoBehaviour
{
    /// <summary>
    /// Built in Start. ShowScreen walks this list, so it must not be called before Start has
    /// assigned it.
    /// </summary>
    private List<GameObject> screenList;

    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one every caller reaches.
    /// </summary>
    internal static UiManager Instance { get; set; }

    [Header("Cameras")]
    public Camera mainCam;
    public Camera skinShopCam;

    [Header("Screens")]
    public GameObject menuScreen;
    public GameObject playScreen;
    public GameObject finalRankingsScreen;
    public GameObject youDiedScreen;
    public GameObject skinShopScreen;
    public GameObject loadingScreenImageGO;
    public GameObject loadingScreen3dGo;
    public GameObject iapShopScreenUI;

    [Header("Rate Us")]
    public GameObject rateUsPopup;

    [Header("Skin Shop")]
    public GameObject skinShopGo;

    [Header("Menu")]
    public TMP_InputField nameInputField;
    public TextMeshProUGUI curShellsText;
    public TextMeshProUGUI extraBabyCostText;
    public TextMeshProUGUI watchAdCoconutAmountText;
    public GameObject rewardedAdMenuGo;
    public GameObject currencyDisplayGo;
    public GameObject buyExtraBabyPopup;
    public GameObject levelTutorialPopup;
    public Animator buyExtraBabyButtonAnimator;
    public GameObject notEnoughCoconutsPopup;
    public GameObject quitPopup;
    public GameObject levelChartPopup;
    public GameObject starterPackPopup;
    public Sprite friendsLeaderboardBG;
    public Sprite globalLeaderboardBG;
    public Button friendsLeaderboardButton;
    public Button globalLeaderboardButton;
    public GameObject friendsDisplay;
    public GameObject globalDisplay;
    public GameObject leaderboardListLabelPrefab;
    public Transform friendsContentParent;
    public Transform globalContentParent;

    [Header("Settings")]
    public GameObject settingsPopupGo;
    public Image soundToggleImage;
    public Image vibrationToggleImage;
    public Image musicToggleImage;
    public Sprite soundOffSprite;
    public Sprite vibrationOffSprite;
    public Sprite musicOffSprite;

    /// <summary>
    /// All three flags start on. LoadGame turns one off only by calling the matching toggle method,
    /// so each flag and its icon sprite change together.
    /// </summary>
    internal bool soundOn = true;
    internal bool vibrationOn = true;
    internal bool musicOn = true;

    [Header("Stats")]
    public GameObject statsPopupGo;
    public TextMeshProUGUI bestScoreStatText;
    public TextMeshProUGUI totalScoreStatText;
    public TextMeshProUGUI gamesPlayedStatText;
    public TextMeshProUGUI gamesWonStatText;
    public TextMeshProUGUI toppThreeStatText;
    public TextMeshProUGUI enemiesKilledStatText;
    public TextMeshProUGUI avgBabiesStatText;

    [Header("In Game Ranking")]
    public GameObject rankingPrefab;
    public Transform rankingParent;
    /// <summary>
    /// An extra ranking row pinned outside the top-three list. It is shown only while the player's
    /// rank is greater than 3.
    /// </summary>
    public RankingInfo playerOutSideTopThreeRankingInfo;

    [Header("Play Screen")]
    public GameObject handTutorialGO;
    public TextMeshProUGUI remainingTimeText;
    public Animator remainingTimePopupAnim;
    public Animator playerKilledPopupAnim;
    public TextMeshProUGUI remainingTimePopupText;
    public TextMeshProUGUI playerKilledText;
    public Transform playerIndicatorParent;
    public GameObject playerIndicatorPrefab;
    public TextMeshProUGUI tutorialText;
    public string[] tutorialTextStrings;
    public float delayBetweenTutorialText;
    public GameObject shieldPowerButtonGo;
    public GameObject nitrogenPowerButtonGo;
    public GameObject shieldPowerGo;
    public GameObject nitrogenPowerGo;
    public Image shieldDurationImage;
    public Image nitrogenDurationImage;
    public TextMeshProUGUI shieldCountText;
    public TextMeshProUGUI speedCountText;

    [Header("Final Rankings")]
    public GameObject finalRankingPrefab;
    public Transform finalRankingParent;
    public Sprite enemyBg;
    public Sprite playerBg;
    public Sprite deathIcon;
    /// <summary>
    /// Only indexes 0 to 2 are read, for the top three surviving rows in ShowFinalRankings.
    /// </summary>
    public Sprite[] topRankIcons;
    FinalRankingInfo[] finalRankingInfos;
    public TextMeshProUGUI levelFinishRewardText;

    public TextMeshProUGUI finalRankMessageText;
    /// <summary>
    /// Indexed by rank minus one. Ranks beyond the array's end reuse its last message.
    /// </summary>
    public string[] finalRankMessageStrings;
    public GameObject rewardedAdFinalRankingGo;

    [Header("Death Screen")]
    public TextMeshProUGUI killedByPlayerNameText;
    public TextMeshProUGUI deathRankText;
    public TextMeshProUGUI deathRewardText;

    [Header("Egg Spawn Cheat")]
    public GameObject eggSpawnCheatGo;
    public GameObject eggSpawnCheatButton;
    /// <summary>
    /// Set in the inspector. When on, Awake reveals the cheat button, and LoadGame and SaveGame
    /// also read and write the egg settings.
    /// </summary>
    public bool isCheatOn;
    public TMP_InputField startingEggsIF;
    public TMP_InputField eggsPerSecondIF;
    public TMP_InputField goldenEggChanceIF;
    public TMP_InputField startingBabiesIF;

    internal int startingEggs;
    internal int goldenEggChance;
    internal int totalEggs;
    internal int startingBabies;
    internal float eggsPerSecond;
    public TextMeshProUGUI totalEggsText;
    /// <summary>
    /// Seconds-remaining values at which SetRemainingTime shows or refreshes the countdown popup.
    /// The popup hides again at the matching timeToStop values, so at 60 it slides in and at 58 it
    /// slides out. From 5 down to 0 there is no stop value, so it stays in until the end.
    /// </summary>
    List<int> timeToPlay = new List<int> { 60, 30, 15, 5, 4, 3, 2, 1, 0 };
    List<int> timeToStop = new List<int> { 58, 28, 13 };

    /// <summary>
    /// Closing the popup restarts the game, so the values just entered apply to a freshly loaded
    /// level.
    /// </summary>
    public void ShowEggSpawnCheatPopup(bool show)
    {
        eggSpawnCheatGo.SetActive(show);
        if (!show)
            RestartGame();
    }

    public void OnStartingEggsValueChanged(string val)
    {
        // If parsing fails, int.TryParse writes 0 into the field, so invalid text counts as zero
        // eggs.
        int.TryParse(val, out startingEggs);
        // Estimated egg total, truncated to int. Worked example with 100 starting eggs, 8% golden
        // chance, 1 egg per second and playTime 120: 100 + 72 + 120 + 86.4 = 378.4, shown as 378.
        // The last term always uses 120 seconds rather than playTime.
        totalEggs = (int)(startingEggs + (startingEggs * goldenEggChance * 9 / 100f) + (eggsPerSecond * LevelManager.Instance.playTime) + (eggsPerSecond * 120f * goldenEggChance * 9f / 100));
        totalEggsText.text = totalEggs.ToString();
    }
    public void OnStartingBabiesValueChanged(string val)
    {
        // Unlike the egg fields, the baby count is pushed straight into LevelManager.
        int.TryParse(val, out startingBabies);
        LevelManager.Instance.startingBabies = startingBabies;
    }
    public void OnEggsPerSecondValueChanged(string val)
    {
        // As with the other fields, a failed parse leaves 0.
        float.TryParse(val, out eggsPerSecond);
        totalEggs = (int)(startingEggs + (startingEggs * goldenEggChance * 9 / 100f) + (eggsPerSecond * LevelManager.Instance.playTime) + (eggsPerSecond * 120f * goldenEggChance * 9f / 100));
        totalEggsText.text = totalEggs.ToString();
    }
    public void OnGoldenEggChanceValueChanged(string val)
    {
        int.TryParse(val, out goldenEggChance);
        // Clamped to the range 0 to 100 before it feeds the estimate.
        if (goldenEggChance < 0)
            goldenEggChance = 0;
        if (goldenEggChance > 100)
            goldenEggChance = 100;
        totalEggs = (int)(startingEggs + (startingEggs * goldenEggChance * 9 / 100f) + (eggsPerSecond * LevelManager.Instance.playTime) + (eggsPerSecond * 120f * goldenEggChance * 9f / 100));
        totalEggsText.text = totalEggs.ToString();
    }

    /// <summary>
    /// Creates the WaitForSeconds once, so SetRankingDelay can reuse it without allocating a new
    /// one each time. The currency display stays hidden until the loading image goes away in Start.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        if (isCheatOn)
            eggSpawnCheatButton.SetActive(true);
        currencyDisplayGo.SetActive(false);
        rankingDelay = new WaitForSeconds(1);
    }

    /// <summary>
    /// Runs as a coroutine. The back button is disabled for the whole two-second loading period and
    /// enabled again only after the menu is initialised.
    /// </summary>
    private IEnumerator Start()
    {
        GameState.Instance.SetState(GameStates.MENU_SCREEN);
        screenList = new List<GameObject>() { menuScreen, playScreen, finalRankingsScreen, youDiedScreen, skinShopScreen, iapShopScreenUI };
        BackButtonManager.Instance.canUseBackButton = false;

        loadingScreenImageGO.SetActive(true);
        // Null matches no listed screen, so every screen is hidden and only the loading image
        // shows.
        ShowScreen(null);

        yield return new WaitForSeconds(2);
        loadingScreenImageGO.SetActive(false);
        currencyDisplayGo.SetActive(true);
        ShowScreen(menuScreen);
        InitUi(LevelManager.Instance.playerNameAndIcon.name);

        watchAdCoconutAmountText.text = "+" + AdsManager.Instance.watchAdStarsRewardValue;

        BackButtonManager.Instance.canUseBackButton = true;
    }

    /// <summary>
    /// Each saved flag defaults to 1 (on). When a flag is 0, calling the toggle flips it off and
    /// swaps its icon. When vibration stays on, haptics are enabled explicitly and give one light
    /// tap, the same as VibrationToggle does.
    /// </summary>
    internal void LoadGame()
    {
        if (PlayerPrefs.GetInt("soundOn", 1) == 0)
            SoundToggle();
        if (PlayerPrefs.GetInt("vibrationOn", 1) == 0)
            VibrationToggle();
        else
        {
            HapticFeedback.SetVibrationOn(true);
            HapticFeedback.Vibrate(UIFeedbackType.ImpactLight);
        }
        if (PlayerPrefs.GetInt("musicOn", 1) == 0)
            MusicToggle();

        // The egg settings are restored only in cheat mode, and the input fields are filled to
        // match. Eggs per second is shown with two decimals.
        if (isCheatOn)
        {
            startingEggs = PlayerPrefs.GetInt("startingEggs", 100);
            goldenEggChance = PlayerPrefs.GetInt("goldenEggChance", 8);
            eggsPerSecond = PlayerPrefs.GetFloat("eggsPerSecond", 1);
            startingBabies = PlayerPrefs.GetInt("startingBabies", 100);

            startingEggsIF.text = startingEggs.ToString();
            eggsPerSecondIF.text = eggsPerSecond.ToString("F2");
            goldenEggChanceIF.text = goldenEggChance.ToString();
            startingBabiesIF.text = startingBabies.ToString();
        }
        shieldCountText.text = LevelManager.Instance.shieldPowerCount.ToString();
        speedCountText.text = LevelManager.Instance.speedPowerCount.ToString();
    }

    /// <summary>
    /// Stores the flags as 1 or 0, which matches the default of 1 that LoadGame reads.
    /// </summary>
    internal void SaveGame()
    {
        PlayerPrefs.SetInt("soundOn", soundOn ? 1 : 0);
        PlayerPrefs.SetInt("vibrationOn", vibrationOn ? 1 : 0);
        PlayerPrefs.SetInt("musicOn", musicOn ? 1 : 0);

        if (isCheatOn)
        {
            PlayerPrefs.SetInt("startingEggs", startingEggs);
            PlayerPrefs.SetInt("goldenEggChance", goldenEggChance);
            PlayerPrefs.SetFloat("eggsPerSecond", eggsPerSecond);
            PlayerPrefs.SetInt("startingBabies", startingBabies);
        }
    }

    /// <summary>
    /// Activates the given screen and deactivates every other screen in screenList. If the argument
    /// is null or not in the list, all of them are hidden. Popups are not in the list and are left
    /// as they are.
    /// </summary>
    void ShowScreen(GameObject curScreen)
    {
        foreach (GameObject screen in screenList)
        {
            if (screen == curScreen)
                screen.SetActive(true);
            else
                screen.SetActive(false);
        }
    }

    /// <summary>
    /// Power buttons appear only if the player owns at least one of that power. The hand tutorial
    /// is always destroyed 3.5 s after the start. Tutorial texts run during the first five games
    /// (gamesPlayed 0 to 4); after that their panel is destroyed immediately. The analytics start
    /// event is sent only outside the editor.
    /// </summary>
    public void StartGame()
    {
        BackButtonManager.Instance.canUseBackButton = false;
        shieldPowerButtonGo.SetActive(LevelManager.Instance.shieldPowerCount > 0);
        nitrogenPowerButtonGo.SetActive(LevelManager.Instance.speedPowerCount > 0);

        AudioManager.Instance.PlayGameMusic();
        AudioManager.Instance.PlayClickSound();

        Destroy(handTutorialGO, 3.5f);
        if (LevelManager.Instance.gamesPlayed < 5)
            StartCoroutine(ShowTutorialTexts());
        else
            Destroy(tutorialText.transform.parent.gameObject);
        LevelManager.Instance.StartGame();
        ShowScreen(playScreen);

        if (!Application.isEditor)
        {
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "game");
        }
    }


    /// <summary>
    /// Shows each tutorial string for delayBetweenTutorialText seconds and then destroys the panel.
    /// With 4 strings and a 2 s delay, the panel is gone after 8 s.
    /// </summary>
    IEnumerator ShowTutorialTexts()
    {
        for (int j = 0; j < tutorialTextStrings.Length; j++)
        {
            tutorialText.text = tutorialTextStrings[j];
            yield return new WaitForSeconds(delayBetweenTutorialText);
        }
        Destroy(tutorialText.transform.parent.gameObject);
    }

    /// <summary>
    /// If a match is still running, this records a failed progression, using the player's health as
    /// the score, and saves. parents[0] is treated as the player throughout this class. The
    /// starter-pack round counter goes up on every restart.
    /// </summary>
    public void RestartGame()
    {
        AudioManager.Instance.PlayMenuMusic();
        if (LevelManager.Instance.gameRunning)
        {
            if (!Application.isEditor)
            {
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, "game", LevelManager.Instance.parents[0].curHealth);
            }
            LevelManager.Instance.SaveGame();
        }

        BackendVariables.Instance.starterPackRoundValue++;
        ShowScreen(null);
        currencyDisplayGo.SetActive(false);
        loadingScreenImageGO.SetActive(true);
        StartCoroutine(SaveAndRestart());
    }

    /// <summary>
    /// Saves again and waits 0.2 s of scaled time before starting the async load. If Time.timeScale
    /// were 0, the wait would never end.
    /// </summary>
    IEnumerator SaveAndRestart()
    {
        LevelManager.Instance.SaveGame();
        yield return new WaitForSeconds(0.2f);
        SceneManager.LoadSceneAsync("BufferScene");
    }

    /// <summary>
    /// For first-time players, the name field's Select method is invoked by name after 0.2 s, so
    /// the field gets focus once the menu is up.
    /// </summary>
    internal void InitUi(string playerName)
    {
        nameInputField.text = playerName;
        SetExtraBabyCost();
        if (LevelManager.Instance.isFirstTime)
        {
            nameInputField.Invoke("Select", 0.2f);
        }
    }


    /// <summary>
    /// The average uses integer division, so 25 babies over 4 games shows 6. With zero games it
    /// shows "0" and never divides.
    /// </summary>
    internal void SetStats(int bestScore, int totalScore, int numGames, int numWins, int topThree, int babiesCollected, int enemiesKilled)
    {
        bestScoreStatText.text = bestScore.ToString();
        totalScoreStatText.text = totalScore.ToString();
        gamesPlayedStatText.text = numGames.ToString();
        gamesWonStatText.text = numWins.ToString();
        toppThreeStatText.text = topThree.ToString();
        enemiesKilledStatText.text = enemiesKilled.ToString();
        avgBabiesStatText.text = numGames > 0 ? (babiesCollected / numGames).ToString() : "0";
    }

    /// <summary>
    /// Formats the time as mm:ss, so 75 shows "01:15". The animator's isIn bool records whether the
    /// popup is already in, which stops repeated "in" and "out" triggers during the final seconds.
    /// </summary>
    internal void SetRemainingTime(int t)
    {
        if (timeToPlay.Contains(t))
        {
            remainingTimePopupText.text = t.ToString("00");
            if (!remainingTimePopupAnim.GetBool("isIn"))
            {
                remainingTimePopupAnim.SetTrigger("in");
                remainingTimePopupAnim.SetBool("isIn", true);
            }
            AudioManager.Instance.PlaySound(AudioManager.Instance.timerPopup);
        }
        if (timeToStop.Contains(t))
        {
            if (remainingTimePopupAnim.GetBool("isIn"))
            {
                remainingTimePopupAnim.SetTrigger("out");
                remainingTimePopupAnim.SetBool("isIn", false);
            }
        }
        remainingTimeText.text = (t / 60).ToString("00") + ":" + (t % 60).ToString("00");
    }

    /// <summary>
    /// Stops and restarts the coroutine by its string name, because StopCoroutine(string) only
    /// stops coroutines that were started with a string. A new kill therefore restarts the 2 s
    /// display.
    /// </summary>
    internal void ShowPlayerKilledPopup(string playerKilled)
    {
        playerKilledText.text = playerKilled;
        StopCoroutine("ShowPlayerKilledPopupRoutine");
        StartCoroutine("ShowPlayerKilledPopupRoutine");
    }

    /// <summary>
    /// If the popup is already in, it stays in. It always leaves 2 s after the most recent call.
    /// </summary>
    IEnumerator ShowPlayerKilledPopupRoutine()
    {
        if (!playerKilledPopupAnim.GetBool("isIn"))
        {
            playerKilledPopupAnim.SetTrigger("in");
            playerKilledPopupAnim.SetBool("isIn", true);
        }
        yield return new WaitForSeconds(2);
        playerKilledPopupAnim.SetTrigger("out");
        playerKilledPopupAnim.SetBool("isIn", false);
    }

    /// <summary>
    /// A survivalTime of -1 marks a parent that lasted to the end. Only in that case does the
    /// player's result show a reward, the double-reward ad button (if an ad is ready) and a
    /// progression event, which counts as complete for ranks 1 to 3 and as failed otherwise. Ranks
    /// are 1-based, so the reward index is rank minus one.
    /// </summary>
    internal void ShowFinalRankings(ParentController[] sortedParents)
    {
        int playerRank = LevelManager.Instance.parents[0].rank;

        rewardedAdFinalRankingGo.SetActive(false);
        if (LevelManager.Instance.parents[0].survivalTime == -1)
        {
            levelFinishRewardText.text = LevelManager.Instance.finalRewardsBasedOnRank[playerRank - 1].ToString("00");
            rewardedAdFinalRankingGo.SetActive(AdsManager.Instance.IsRewardedAdForDoubleStarsReady());

            if (!Application.isEditor)
            {
                if (playerRank <= 3)
                {
                    GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "game", LevelManager.Instance.parents[0].curHealth);
                }
                else
                {
                    GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, "game", LevelManager.Instance.parents[0].curHealth);
                }
            }
        }

        // The message index is clamped, so rank 7 with 5 messages uses index 4.
        int msgIndex = playerRank - 1;
        if (msgIndex >= finalRankMessageStrings.Length)
            msgIndex = finalRankMessageStrings.Length - 1;
        finalRankMessageText.text = finalRankMessageStrings[msgIndex];

        AudioManager.Instance.PlayPlaneSound();

        finalRankingInfos = new FinalRankingInfo[sortedParents.Length];
        // Reverses the caller's array in place. After this, index 0 gets rank 1, the first reward
        // and the first top icon.
        System.Array.Reverse(sortedParents);
        for (int i = 0; i < sortedParents.Length; i++)
        {
            finalRankingInfos[i] = Instantiate(finalRankingPrefab, finalRankingParent).GetComponent<FinalRankingInfo>();

            Sprite icon = null;
            // Survivors in the first three rows get a rank icon, and survivors below them get
            // none. Anyone who died gets the death icon whatever their row.
            if (sortedParents[i].survivalTime == -1)
            {
                if (i < 3)
                    icon = topRankIcons[i];
            }
            else
            {
                icon = deathIcon;
            }
            // The player's row uses the player background and a white tint, while enemies are
            // tinted with their skin colour. Each row's reward is read by row index.
            finalRankingInfos[i].Init((sortedParents[i].isPlayer) ? playerBg : enemyBg, LevelManager.Instance.finalRewardsBasedOnRank[i], icon, i + 1, sortedParents[i].curHealth, sortedParents[i].nameAndIcon.name, sortedParents[i].nameAndIcon.icon, (sortedParents[i].isPlayer) ? Color.white : sortedParents[i].skin.color);
        }

        // Refreshes the in-match ranking rows for the final order, including the extra player row
        // when the rank is greater than 3.
        foreach (ParentController parent in sortedParents)
        {
            parent.rankingInfo.rankingtransform.SetAsFirstSibling();
            parent.rankingInfo.UpdateValues(parent.rank, parent.curHealth);
            if (parent.isPlayer)
            {
                if (parent.rank > 3)
                {
                    playerOutSideTopThreeRankingInfo.gameObject.SetActive(true);
                    playerOutSideTopThreeRankingInfo.UpdateValues(parent.rank, parent.curHealth);
                }
                else
                {
                    playerOutSideTopThreeRankingInfo.gameObject.SetActive(false);
                }
            }
        }
        ShowScreen(finalRankingsScreen);
    }

    /// <summary>
    /// Starts the purchase system before the shop is shown, and marks the state as IAP_STORE.
    /// </summary>
    public void ShowIapShopScreen()
    {
        IAPManager.Instance.StartIAP();
        GameState.Instance.SetState(GameStates.IAP_STORE);
        ShowScreen(iapShopScreenUI);
    }

    /// <summary>
    /// Creates one in-match ranking row per parent, starting at rank i+1 with a value of 1. The
    /// player's name and icon are also copied into the extra off-list row, tinted white.
    /// </summary>
    internal void SetRankingUiReferences(ParentController[] parents)
    {
        for (int i = 0; i < parents.Length; i++)
        {
            parents[i].rankingInfo = Instantiate(rankingPrefab, rankingParent).GetComponent<RankingInfo>();
            parents[i].rankingInfo.Init(i + 1, 1, parents[i].nameAndIcon.name, parents[i].nameAndIcon.icon, parents[i].skin.color);
            if (parents[i].isPlayer)
            {
                playerOutSideTopThreeRankingInfo.Init(i + 1, 1, parents[i].nameAndIcon.name, parents[i].nameAndIcon.icon, Color.white);
            }
        }
    }

    /// <summary>
    /// Throttle flag. SetRanking reorders at most once per second, and calls made during the
    /// cooldown are dropped, not queued.
    /// </summary>
    internal bool canSetRanking = true;
    internal void SetRanking(ParentController[] sortedParents)
    {
        if (canSetRanking)
        {
            // A coroutine runs up to its first yield immediately, so the flag is already false
            // before the loop below runs.
            StartCoroutine(SetRankingDelay());
            foreach (ParentController parent in sortedParents)
            {
                // Each row is moved to the top in turn, so the last parent in the array ends up
                // first on screen.
                parent.rankingInfo.rankingtransform.SetAsFirstSibling();
                parent.rankingInfo.UpdateValues(parent.rank, parent.curHealth);
                if (parent.isPlayer)
                {
                    if (parent.rank > 3)
                    {
                        playerOutSideTopThreeRankingInfo.gameObject.SetActive(true);
                        playerOutSideTopThreeRankingInfo.UpdateValues(parent.rank, parent.curHealth);
                    }
                    else
                    {
                        playerOutSideTopThreeRankingInfo.gameObject.SetActive(false);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Cached one-second wait built in Awake.
    /// </summary>
    WaitForSeconds rankingDelay;
    IEnumerator SetRankingDelay()
    {
        canSetRanking = false;
        yield return rankingDelay;
        canSetRanking = true;
    }

    /// <summary>
    /// The rank is read before UpdateStats runs. Unlike ShowFinalRankings, which only displays the
    /// reward, this credits the reward to the player at once with AddShells and then saves. The
    /// killer's name is shown in the killer's skin colour.
    /// </summary>
    internal void PlayerDied(ParentController killedByParent)
    {
        if (!Application.isEditor)
        {
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, "game", LevelManager.Instance.parents[0].curHealth);
        }

        AudioManager.Instance.PlayPlaneSound();
        killedByPlayerNameText.color = killedByParent.skin.color;
        killedByPlayerNameText.text = killedByParent.nameAndIcon.name;

        int playerRank = LevelManager.Instance.parents[0].rank;
        LevelManager.Instance.UpdateStats();
        deathRankText.text = playerRank.ToString();
        int fr = LevelManager.Instance.finalRewardsBasedOnRank[playerRank - 1];
        deathRewardText.text = fr.ToString("00");
        LevelManager.Instance.AddShells(fr);
        BackButtonManager.Instance.canUseBackButton = true;
        GameState.Instance.SetState(GameStates.DEFEAT_SCREEN);
        ShowScreen(youDiedScreen);
        LevelManager.Instance.SaveGame();
    }

    /// <summary>
    /// A blank or whitespace-only name becomes "Player". The chained assignment writes the same
    /// string to both ranking rows, LevelManager's stored name and the on-screen indicator. On the
    /// first run, the leaderboard is initialised and the first-time flag is cleared before a second
    /// save.
    /// </summary>
    public void OnNameInputDeselect(string val)
    {
        if (val.Trim().Equals(""))
        {
            val = nameInputField.text = "Player";
        }

        playerOutSideTopThreeRankingInfo.nameText.text =
            LevelManager.Instance.parents[0].rankingInfo.nameText.text =
            LevelManager.Instance.playerNameAndIcon.name =
            LevelManager.Instance.parents[0].indicatorInfo.onScreenPlayerNameText.text = val;

        LevelManager.Instance.SaveGame();
        if (LevelManager.Instance.isFirstTime)
        {
            LeaderboardManager.Init();
            LevelManager.Instance.isFirstTime = false;
            LevelManager.Instance.SaveGame();
        }
    }

    void SetExtraBabyCost()
    {
        extraBabyCostText.text = LevelManager.Instance.GetExtraBabyCost().ToString();
    }

    /// <summary>
    /// Dismisses the extra-baby tutorial popup if it is open. AddPlayerBaby returning false is
    /// treated as too few coconuts. On success the cost is read again, because it may have changed.
    /// </summary>
    public void BuyExtraStartingBaby()
    {
        if (buyExtraBabyPopup.activeInHierarchy)
        {
            ShowExtraBabyTutorialPopup(false);
        }

        if (LevelManager.Instance.AddPlayerBaby())
        {
            SetExtraBabyCost();
        }
        else
        {
            GameState.Instance.SetState(GameStates.INSUFFCIENT_COCONUTS_POPUP);
            notEnoughCoconutsPopup.SetActive(true);
        }
    }

    /// <summary>
    /// AddShells(-100) returning false is treated as too few coconuts. On success, 100 coconuts buy
    /// 5 speed boosts and the count label updates.
    /// </summary>
    public void BuySpeed()
    {
        if (LevelManager.Instance.AddShells(-100))
        {
            LevelManager.Instance.speedPowerCount += 5;
            speedCountText.text = LevelManager.Instance.speedPowerCount.ToString();
            IAPManager.Instance.ShowMenuPopup("Purchased 5 Speed Boosts");
        }
        else
        {
            GameState.Instance.SetState(GameStates.INSUFFCIENT_COCONUTS_POPUP);
            notEnoughCoconutsPopup.SetActive(true);
        }
    }

    public void BuyShield()
    {

        // Same pricing as BuySpeed: 100 coconuts for 5 shields.
        if (LevelManager.Instance.AddShells(-100))
        {
            LevelManager.Instance.shieldPowerCount += 5;
            shieldCountText.text = LevelManager.Instance.shieldPowerCount.ToString();
            IAPManager.Instance.ShowMenuPopup("Purchased 5 Shields");
        }
        else
        {
            GameState.Instance.SetState(GameStates.INSUFFCIENT_COCONUTS_POPUP);
            notEnoughCoconutsPopup.SetActive(true);
        }

    }

    /// <summary>
    /// Turns off fog, switches rendering from the main camera to the shop camera and hides the
    /// player indicators. ShowMenuScreen undoes each of these steps.
    /// </summary>
    public void ShowSkinShop()
    {
        RenderSettings.fog = false;
        GameState.Instance.SetState(GameStates.IAP_STORE);
        playerIndicatorParent.gameObject.SetActive(false);
        AudioManager.Instance.PlayClickSound();
        ShowScreen(skinShopScreen);
        skinShopCam.enabled = true;
        skinShopGo.SetActive(true);
        mainCam.enabled = false;
    }



    public void ShowLeaderboardUI()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ToastHelper.ShowToast("No Internet Connectivity", false);
        }
        else
        {
            LeaderboardManager.ShowLeaderboardUI();
        }
    }

    /// <summary>
    /// Besides restoring fog, the cameras and the indicators, this also clears the first-time flag
    /// and saves.
    /// </summary>
    public void ShowMenuScreen()
    {
        GameState.Instance.SetState(GameStates.MENU_SCREEN);
        RenderSettings.fog = true;
        if (LevelManager.Instance.isFirstTime)
        {
            LevelManager.Instance.isFirstTime = false;
            LevelManager.Instance.SaveGame();
        }
        playerIndicatorParent.gameObject.SetActive(true);
        AudioManager.Instance.PlayClickSound();
        ShowScreen(menuScreen);
        skinShopCam.enabled = false;
        skinShopGo.SetActive(false);
        mainCam.enabled = true;
    }

    /// <summary>
    /// Hiding the popup disables the button's animator and resets its scale to one. A disabled
    /// Animator leaves the transform at its last animated pose. Showing the popup marks the
    /// tutorial as seen.
    /// </summary>
    internal void ShowExtraBabyTutorialPopup(bool show)
    {
        buyExtraBabyButtonAnimator.enabled = show;
        buyExtraBabyPopup.SetActive(show);
        if (!show)
        {
            buyExtraBabyButtonAnimator.transform.localScale = Vector3.one;
        }
        else
        {
            LevelManager.Instance.hasSeenTutorial = true;
        }
    }

    internal void ShowLevelTutorialPopup(bool show)
    {
        levelTutorialPopup.SetActive(show);
        if (show)
        {
            LevelManager.Instance.hasSeenLevelTutorial = true;
        }
    }

    /// <summary>
    /// Closing the settings always returns to MENU_SCREEN, not the previous state, and saves.
    /// </summary>
    public void ShowSettingsPopup(bool show)
    {
        AudioManager.Instance.PlayClickSound();
        settingsPopupGo.SetActive(show);
        if (!show)
        {
            GameState.Instance.SetState(GameStates.MENU_SCREEN);
            LevelManager.Instance.SaveGame();
        }
        else
        {
            GameState.Instance.SetState(GameStates.SETTINGS_POPUP);
        }
    }

    public void HideNotEnoughCoconutsPopup()
    {
        GameState.Instance.SetState(GameStates.MENU_SCREEN);
        notEnoughCoconutsPopup.SetActive(false);
    }

    /// <summary>
    /// Closing steps GameState back to whatever it was before, unlike the settings popup.
    /// </summary>
    public void ShowStatsPopup(bool show)
    {
        if (show)
        {
            GameState.Instance.SetState(GameStates.STATS_POPUP);
        }
        else
        {
            GameState.Instance.SetPreviousState();
        }
        AudioManager.Instance.PlayClickSound();
        statsPopupGo.SetActive(show);
    }

    public void ShowRateUsPopup()
    {
        GameState.Instance.SetState(GameStates.RATE_POPUP);
        rateUsPopup.SetActive(true);
    }

    /// <summary>
    /// Opens without changing state, yet CloseRateUsPopup still steps GameState back one.
    /// </summary>
    internal void ShowAutoRateUsPopup()
    {
        rateUsPopup.SetActive(true);
    }

    public void CloseRateUsPopup()
    {
        GameState.Instance.SetPreviousState();
        rateUsPopup.SetActive(false);
    }

    public void DontShowRateUsPopupAgain()
    {
        CloseRateUsPopup();
        LevelManager.Instance.hasRated = true;
    }

    /// <summary>
    /// Marks the game as rated before opening the store page.
    /// </summary>
    public void Rate()
    {
        CloseRateUsPopup();
        LevelManager.Instance.hasRated = true;
        Application.OpenURL("market://details?id=com.fenmelia.dragonwarsislands");
    }

    /// <summary>
    /// The active tab's button is disabled and the other tab's button is enabled again.
    /// </summary>
    public void ShowFriends()
    {
        friendsDisplay.SetActive(true);
        friendsLeaderboardButton.interactable = false;
        globalDisplay.SetActive(false);
        globalLeaderboardButton.interactable = true;
    }

    public void ShowGlobal()
    {
        globalDisplay.SetActive(true);
        globalLeaderboardButton.interactable = false;
        friendsDisplay.SetActive(false);
        friendsLeaderboardButton.interactable = true;
    }

    /// <summary>
    /// Set before the asynchronous score request and cleared only when LoadUserAvatars finishes. If
    /// a callback never comes back, later calls return without doing anything.
    /// </summary>
    bool populating;
    internal void PopulateLeaderboards()
    {
        if (populating) return;
        // Destroy is deferred to the end of the frame, so old rows vanish on the next frame.
        foreach (Transform t in friendsContentParent)
        {
            Destroy(t.gameObject);
        }
        foreach (Transform t in globalContentParent)
        {
            Destroy(t.gameObject);
        }

        populating = true;
        ILeaderboard lb = Social.CreateLeaderboard();
        lb.id = "aerowars_total_score";
        // The loaded flag is ignored, and lb.scores is read either way. User ids are collected in
        // score order.
        lb.LoadScores(delegate (bool loaded)
        {
            IScore[] scores = lb.scores;
            string[] uids = new string[scores.Length];

            for (int i = 0; i < scores.Length; i++)
            {
                uids[i] = scores[i].userID;
            }

            // Avatar loading starts once the profiles arrive. users[i] is paired with scores[i] by
            // position.
            Social.LoadUsers(uids, delegate (IUserProfile[] users)
            {
                StartCoroutine(LoadUserAvatars(users, scores));
            });
        });

    }

    /// <summary>
    /// Waits, checking every frame, until every avatar has loaded or 5 unscaled seconds have
    /// passed. Friends and the local user are numbered separately, but each row shows the score at
    /// its global position. For users A (friend), B and C (friend), the friend ranks are 1 and 2
    /// with scores[0] and scores[2], and the global ranks are 1, 2 and 3.
    /// </summary>
    IEnumerator LoadUserAvatars(IUserProfile[] users, IScore[] scores)
    {
        int friendsRank = 1, globalRank = 1;
        // An avatar that is missing or not loaded within 5 s leaves the row's icon as it is.
        float giveUpTime = Time.realtimeSinceStartup + 5f;
        yield return new WaitUntil(() =>
        {
            int numNulls = 0;
            for (int i = 0; i < users.Length; i++)
            {
                if (users[i].image == null)
                {
                    numNulls++;
                }
            }
            return numNulls == 0 || Time.realtimeSinceStartup > giveUpTime;
        });

        for (int i = 0; i < users.Length; i++)
        {
            LeaderboardPlayerDisplayItem item;
            if (users[i].isFriend || users[i].id == Social.localUser.id)
            {
                item = Instantiate(leaderboardListLabelPrefab, friendsContentParent).GetComponent<LeaderboardPlayerDisplayItem>();
                SetLeaderboardItem(item, friendsRank++, scores[globalRank - 1].value, users[i], friendsLeaderboardBG);
            }

            item = Instantiate(leaderboardListLabelPrefab, globalContentParent).GetComponent<LeaderboardPlayerDisplayItem>();
            SetLeaderboardItem(item, globalRank, scores[globalRank - 1].value, users[i], globalLeaderboardBG);
            globalRank++;
        }

        Debug.Log("---------Leaderboard Populated");
        populating = false;
    }

    /// <summary>
    /// Builds a sprite from the whole avatar texture with a centred pivot. If there is no image,
    /// the row keeps the prefab's icon.
    /// </summary>
    void SetLeaderboardItem(LeaderboardPlayerDisplayItem displayItem, int rank, long score, IUserProfile user, Sprite bgSprite)
    {
        displayItem.bg.sprite = bgSprite;
        displayItem.rankText.text = rank.ToString();
        if (user.image != null)
            displayItem.icon.sprite = Sprite.Create(user.image, new Rect(0, 0, user.image.width, user.image.height), Vector2.one * 0.5f);
        displayItem.nameText.text = user.userName;
        displayItem.ScoreText.text = score.ToString();
    }

    /// <summary>
    /// Setting overrideSprite to null restores the image's normal sprite. AudioManager gets the new
    /// flag before the feedback sound is requested.
    /// </summary>
    public void SoundToggle()
    {
        soundOn = !soundOn;
        AudioManager.Instance.soundOn = soundOn;
        soundToggleImage.overrideSprite = soundOn ? null : soundOffSprite;
        AudioManager.Instance.PlaySound(AudioManager.Instance.eggCollected);
    }

    /// <summary>
    /// Passes the new setting to the haptics plugin and then requests one light tap.
    /// </summary>
    public void VibrationToggle()
    {
        vibrationOn = !vibrationOn;
        vibrationToggleImage.overrideSprite = vibrationOn ? null : vibrationOffSprite;
        HapticFeedback.SetVibrationOn(vibrationOn);
        HapticFeedback.Vibrate(UIFeedbackType.ImpactLight);
    }

    public void MusicToggle()
    {
        musicOn = !musicOn;
        musicToggleImage.overrideSprite = musicOn ? null : musicOffSprite;
        AudioManager.Instance.PlayMusic(musicOn);
    }

    /// <summary>
    /// A shield is spent only when one is owned and none is active, so tapping during an active
    /// shield costs nothing. The count is decremented before the check, and the button hides when
    /// it reaches 0.
    /// </summary>
    public void UseShield()
    {
        if (LevelManager.Instance.shieldPowerCount > 0 && !LevelManager.Instance.parents[0].isShieldOn)
        {
            if (--LevelManager.Instance.shieldPowerCount == 0)
            {
                shieldPowerButtonGo.SetActive(false);
            }
            shieldCountText.text = LevelManager.Instance.shieldPowerCount.ToString();
            LevelManager.Instance.parents[0].UseShieldPower(PowerSpawner.Instance.shieldPowerDuration);
        }
    }

    /// <summary>
    /// Same rules as UseShield, for the speed power and its turbo flag.
    /// </summary>
    public void UseSpeed()
    {
        if (LevelManager.Instance.speedPowerCount > 0 && !LevelManager.Instance.parents[0].isOnTurbo)
        {
            if (--LevelManager.Instance.speedPowerCount == 0)
            {
                nitrogenPowerButtonGo.SetActive(false);
            }
            speedCountText.text = LevelManager.Instance.speedPowerCount.ToString();
            LevelManager.Instance.parents[0].UseSpeedPower(PowerSpawner.Instance.nitrogenPowerDuration);
        }
    }

    /// <summary>
    /// Hides the level tutorial popup first if it is showing. Closing the chart steps GameState
    /// back.
    /// </summary>
    public void ShowLevelChartPopup(bool show)
    {
        if (levelTutorialPopup.activeInHierarchy)
            ShowLevelTutorialPopup(false);
        if (show)
        {
            GameState.Instance.SetState(GameStates.LEVEL_CHART_POPUP);
        }
        else
        {
            GameState.Instance.SetPreviousState();
        }

        levelChartPopup.SetActive(show);
    }

    public void ShowQuitPopup(bool show)
    {
        if (show)
        {
            GameState.Instance.SetState(GameStates.QUIT_POPUP);
        }
        else
        {
            GameState.Instance.SetPreviousState();
        }

        quitPopup.SetActive(show);
    }

    /// <summary>
    /// Closing returns to MENU_SCREEN rather than the previous state.
    /// </summary>
    public void ShowStarterPackPopup(bool show)
    {
        if (show)
        {
            GameState.Instance.SetState(GameStates.STARTER_PACK_POPUP);
        }
        else
        {
            GameState.Instance.SetState(GameStates.MENU_SCREEN);
        }

        starterPackPopup.SetActive(show);
    }

    /// <summary>
    /// Application.Quit has no effect in the editor.
    /// </summary>
    public void Quit()
    {
        Application.Quit();
    }
}
