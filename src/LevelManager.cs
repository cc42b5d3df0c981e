/*
 * Runs one timed round of the game and keeps the player's saved progress between rounds. Awake
 * shuffles the spawn points, places every parent and gives each enemy its own physics layer. Start
 * then loads the saved values from PlayerPrefs and assigns skins and names. StartGame starts
 * movement, the spawners and a one-second countdown that ends in LevelFinished, which stops
 * movement, ranks the parents, pays rewards and saves. A single static Instance is shared with
 * other scripts, and parents[0] is treated as the player throughout; shells, extra-baby purchases,
 * throttled feedback effects and pause notifications also go through here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using AppAdvisory.social;
using U3DNative;


/// <summary>
/// Handles all game and level level API calls
/// </summary>
public class LevelManager : MonoBehaviour {

    /// <summary>
    /// Duration of game play(in seconds).
    /// </summary>
    
    internal int playTime = 120; /// Play time (in seconds)

    /// <summary>
    /// Awake copies playTimeAndroid into playTime, so the inline default of 120 is replaced before
    /// any round starts.
    /// </summary>
    public int playTimeAndroid;
    public int playTimeIos;
    
    /// <summary>
    /// Reference game parents.
    /// </summary>
    public ParentController[] parents;


    public int killRewardValue = 10;
    public int goldenEggRewardValue = 10;
    /// <summary>
    /// Indexed by the player's rank minus one, so it needs at least as many entries as there are
    /// parents; rank 1 pays 30 and rank 8 pays 3.
    /// </summary>
    public int[] finalRewardsBasedOnRank = new int[]{30, 24, 15, 9, 6, 3, 3, 3};
    /// <summary>
    /// Price tiers for bought starting babies; GetExtraBabyCost moves one tier up for every two
    /// babies already owned.
    /// </summary>
    public int[] extraStartingBabiesCost = new int[]{10, 20, 40, 80, 160, 320};
    

    /// <summary>
    /// Added to gamesPlayed in the difficulty denominator so that early wins raise difficulty only
    /// slowly; StartGame increments it once per round.
    /// </summary>
    private float difficultyModifier = 15;
    /// <summary>
    /// Reference to the EggPs pooler.
    /// </summary>
    public PoolerScript eggCollectedPsPooler;
    public PoolerScript eggGoldenCollectedPsPooler;
    public PoolerScript parentDeathPSPooler;

    public PoolerScript plusOnePooler;
    public PoolerScript plusTenPooler;

    public PlayerNameAndIcon playerNameAndIcon;

    public ParticleSystem killRewardPS;
    public float timeBetweenChildLoss = 0.01f;
    private bool canPlayBabyStolenEffect = true;
    private bool canPlayBabyLostEffect = true;

    /// <summary>
    /// Layer for each enemy, where enemyLayers[i - 1] belongs to parents[i]; the layer's name also
    /// becomes that enemy's object name.
    /// </summary>
    public int[] enemyLayers;

    /// <summary>
    /// Remaining game play time
    /// </summary>
    internal int playTimeRemaining;
    public int curShells;
    public int speedPowerCount;
    public int shieldPowerCount;
    internal bool gameRunning;
    internal bool startWithSpeed;
    public int startingBabies;

    internal bool isFirstTime;
    internal bool hasRated;
    internal bool isLeaderBoardUpdated;
    internal bool hasSeenTutorial;
    internal bool hasSeenLevelTutorial;
    private int killCount;
    public float checkDistanceDelay;

    public float checkVelocityDelay;

    internal float difficulty;
    /// <summary>
    /// Instance of LevelManager Class
    /// </summary>
    internal static LevelManager Instance { get; set; }
    public GameObject stageIOS;
    public Transform[] spawnPointsIOS;
    Transform[] spawnPoints;
    public Transform topLeftTransformIOS;
    public Transform bottomRightTransformIOS;
    Transform topLeftTransform;
    Transform bottomRightTransform;
    internal int numWins;
    internal int gamesPlayed;
    internal int totalScore;
    int bestScore;
    int topThree;
    int enemiesKilled;
    int totalBabiesCollected;
    int previousBestScore;
    /// <summary>
    /// One-slot buffer for the obstacle overlap test, which only needs to know whether any collider
    /// was hit.
    /// </summary>
    Collider[] emptySpaceResults;
    /// <summary>
    /// Shared 0.01 second wait that reopens the collected and lost sound/vibration gates.
    /// </summary>
    WaitForSeconds babyLostStolendelay;
    /// <summary>
    /// Reused buffer for rank sorting; every sort overwrites it, so callers must not keep the
    /// returned array across calls.
    /// </summary>
    ParentController[] rankingTempParents;

    private void Awake() {
        // Other scripts reach this object through Instance, so it is set before anything else in
        // Awake.
        Instance = this;

        playTime = playTimeAndroid;
        spawnPoints = spawnPointsIOS;
        topLeftTransform = topLeftTransformIOS;
        bottomRightTransform = bottomRightTransformIOS;

        // Fisher-Yates shuffle: each position from the end swaps with a random index at or below
        // it, so each parent gets a random spawn point. Parent i then uses spawnPoints[i], which
        // needs at least as many spawn points as parents.
        for (int i = spawnPoints.Length - 1; i > 0; --i) {
            int j = UnityEngine.Random.Range(0, i + 1);
            //switches array locations
            Transform tempTransform = spawnPoints[i];
            spawnPoints[i] = spawnPoints[j];
            spawnPoints[j] = tempTransform;
        }

        // Requires UiManager.Instance to be assigned already, because each parent gets a screen
        // indicator created under its indicator parent.
        parents[0].indicatorInfo = Instantiate(UiManager.Instance.playerIndicatorPrefab, UiManager.Instance.playerIndicatorParent).GetComponent<PlayerIndicatorInfo>();
        parents[0].parentIndex = 0;
        Vector3 pos = spawnPoints[0].position;
        // Only x and z come from the spawn point; the parent keeps its own height.
        pos.y = parents[0].transform.position.y;

        parents[0].transform.position = pos;

        for (int i = 1; i < parents.Length; i++) {
            parents[i].indicatorInfo = Instantiate(UiManager.Instance.playerIndicatorPrefab, UiManager.Instance.playerIndicatorParent).GetComponent<PlayerIndicatorInfo>();
            parents[i].parentIndex = i;
            parents[i].name = LayerMask.LayerToName(enemyLayers[i - 1]);
            
            // Passing true includes inactive children, so objects enabled later also carry the
            // enemy layer.
            Transform[] parentTransforms = parents[i].transform.GetComponentsInChildren<Transform>(true);

            for (int j = 0; j < parentTransforms.Length; j++) {
                parentTransforms[j].gameObject.layer = enemyLayers[i - 1];
            }
            
            pos = spawnPoints[i].position;
            pos.y = parents[i].transform.position.y;

            parents[i].transform.position = pos;
        }

        babyLostStolendelay = new WaitForSeconds(0.01f);
        emptySpaceResults = new Collider[1];
        rankingTempParents = new ParentController[parents.Length];
    }

    /// <summary>
    /// Every key read here has a matching write in SaveGame. A missing key falls back to the
    /// default shown, so a fresh install gets isFirstTime and isLeaderBoardUpdated as true and
    /// every counter as zero.
    /// </summary>
    private void LoadGame() {
        playerNameAndIcon.name = PlayerPrefs.GetString("playerName", "Player");
        hasRated = PlayerPrefs.GetInt("hasRated", 0) == 1;
        hasSeenTutorial = PlayerPrefs.GetInt("hasSeenTutorial", 0) == 1;
        hasSeenLevelTutorial = PlayerPrefs.GetInt("hasSeenLevelTutorial", 0) == 1;

        // Passing true sets the shell counter text with a zero-length tween instead of counting up
        // from the old value.
        SetShellsValue(PlayerPrefs.GetInt("shells", 0), true);
        
        bestScore = PlayerPrefs.GetInt("bestScore", 0);
        totalScore = PlayerPrefs.GetInt("totalScore", 0);
        speedPowerCount = PlayerPrefs.GetInt("speedPowerCount", 0);
        shieldPowerCount = PlayerPrefs.GetInt("shieldPowerCount", 0);

        parents[0].startingNumOfChildren = startingBabies = PlayerPrefs.GetInt("startingBabies", 0);
        isFirstTime = PlayerPrefs.GetInt("isFirstTime", 1) == 1;
        isLeaderBoardUpdated = PlayerPrefs.GetInt("isLeaderBoardUpdated", 1) == 1;
        numWins = PlayerPrefs.GetInt("numWins", 0);
        gamesPlayed = PlayerPrefs.GetInt("gamesPlayed", 0);
        topThree = PlayerPrefs.GetInt("topThree", 0);
        enemiesKilled = PlayerPrefs.GetInt("enemiesKilled", 0);
        totalBabiesCollected = PlayerPrefs.GetInt("totalBabiesCollected", 0);

        // The float denominator makes this a float division, for example 3 wins after 5 games
        // gives 3 / (5 + 15) = 0.15. It is computed only here, so changes to numWins or
        // difficultyModifier during play take effect at the next load.
        difficulty = numWins / (gamesPlayed + difficultyModifier);

        UiManager.Instance.SetStats(bestScore, totalScore, gamesPlayed, numWins, topThree, totalBabiesCollected, enemiesKilled);
        
        SkinsManager.Instance.LoadGame();
        UiManager.Instance.LoadGame();
        AdsManager.Instance.LoadGame();

        // Leaderboards are set up only for returning players whose saved login flag is 1.
        if(!isFirstTime && PlayerPrefs.GetInt("GoogleLeaderboardsLoggedIn", 0) == 1) {
            LeaderboardManager.Init();
            UiManager.Instance.PopulateLeaderboards();
        }

        ProgressManager.Instance.SetMenuValues();
    }

    /// <summary>
    /// Saves the game data to PlayerPrefs
    /// </summary>
    internal void SaveGame() {
        // Writes each key that LoadGame reads, then lets the other managers save their own data.
        // PlayerPrefs.Save at the end flushes everything to disk in one step.
        PlayerPrefs.SetString("playerName", playerNameAndIcon.name);
        PlayerPrefs.SetInt("hasRated", hasRated ? 1 : 0);
        PlayerPrefs.SetInt("hasSeenTutorial", hasSeenTutorial ? 1 : 0);
        PlayerPrefs.SetInt("hasSeenLevelTutorial", hasSeenLevelTutorial ? 1 : 0);
        
        PlayerPrefs.SetInt("shells", curShells);
        
        PlayerPrefs.SetInt("bestScore", bestScore);
        PlayerPrefs.SetInt("totalScore", totalScore);
        PlayerPrefs.SetInt("speedPowerCount", speedPowerCount);
        PlayerPrefs.SetInt("shieldPowerCount", shieldPowerCount);

        PlayerPrefs.SetInt("startingBabies", startingBabies);
        PlayerPrefs.SetInt("isFirstTime", isFirstTime ? 1 : 0);
        PlayerPrefs.SetInt("isLeaderBoardUpdated", isLeaderBoardUpdated ? 1 : 0);
        PlayerPrefs.SetInt("numWins", numWins);
        PlayerPrefs.SetInt("gamesPlayed", gamesPlayed);
        PlayerPrefs.SetInt("topThree", topThree);
        PlayerPrefs.SetInt("enemiesKilled", enemiesKilled);
        PlayerPrefs.SetInt("totalBabiesCollected", totalBabiesCollected);

        SkinsManager.Instance.SaveGame();
        UiManager.Instance.SaveGame();
        AdsManager.Instance.SaveGame();

        BackendVariables.Instance.SaveStarterPackValues();

        PlayerPrefs.Save();
    }
    
    void Start() {
        // LoadGame runs first, so SkinsManager.LoadGame has already been called when
        // selectedSkinIndex is read below.
        LoadGame();
        
        ///Initialize parents
        List<PlayerNameAndIcon> tempPlayerNameAndIcon = PlayerNameAndIconsList.Instance.GetRandomPlayerNameAndIcons(parents.Length - 1);
       
        ///set enemy skins and names
        ///exclude player
        parents[0].SetSkin(SkinsManager.Instance.skins[SkinsManager.Instance.selectedSkinIndex]);
        for(int i = 1; i < parents.Length; i++) {
            Skin tempSkin = SkinsManager.Instance.GetUnusedSkin();
            parents[i].SetSkin(tempSkin);
            parents[i].InitValues(tempPlayerNameAndIcon[i - 1]);
        }
        
        parents[0].InitValues(playerNameAndIcon);


        UiManager.Instance.SetRankingUiReferences(parents);
        EggSpawner.Instance.SpawnInitialEggs();
        
        // The extra-baby tutorial appears only when the player can already afford the cheapest
        // tier.
        if(!hasSeenTutorial && curShells >= extraStartingBabiesCost[0]) {
            UiManager.Instance.ShowExtraBabyTutorialPopup(true);
        }
        if(!hasSeenLevelTutorial && numWins >= 1) {
            UiManager.Instance.ShowLevelTutorialPopup(true);
        }
    }

    //Entry point for the gameplay after the hero has been spawned

    /// <summary>
    /// Starts the game. Entry point for gameplay after the hero has been spawned
    /// </summary>
    internal void StartGame() {
        previousBestScore = bestScore;
        gameRunning = true;

        // Counted at round start, so a round that is left before its end still counts as played.
        gamesPlayed++;
        difficultyModifier++;
        playTimeRemaining = playTime;
        StartCoroutine(LevelTimeRoutine());
        
        foreach(ParentController pc in parents) {
            if(!pc.isPlayer) {
                // Enemies move at their skin speed and the player at skin speed plus 5; in both
                // cases child movement copies that speed.
                pc.childMovementSpeed = pc.GetComponent<EnemyMovementScript>().movementSpeed = pc.skin.speed;
                pc.canMoveChildren = true;
                pc.GetComponent<EnemyMovementScript>().StartMovement();
            }

            else {
                pc.childMovementSpeed = pc.GetComponent<PlayerMovement>().movementSpeed = pc.skin.speed + 5;
                pc.GetComponent<PlayerMovement>().StartMovement();
            }
        }

        EggSpawner.Instance.StartEggSpawner();
        PowerSpawner.Instance.StartPowerSpawner();

        if(startWithSpeed) {
            parents[0].UseSpeedPower(PowerSpawner.Instance.nitrogenPowerDuration);
        }

        SetRanking();
    }

    /// <summary>
    /// Counts down from playTime through 0 and shows each value, so a 120 second round shows 121
    /// values. The loop exits once the count drops to -1, and then the level ends.
    /// </summary>
    private IEnumerator LevelTimeRoutine() {
        WaitForSeconds delay = new WaitForSeconds(1f);
        while(playTimeRemaining >= 0) {
            UiManager.Instance.SetRemainingTime(playTimeRemaining);
            yield return delay;
            playTimeRemaining--;
        }
        LevelFinished();
    }

    /// <summary>
    /// Ends game and shows the gameover UI screen
    /// </summary>
    void LevelFinished() {
        BackButtonManager.Instance.canUseBackButton = true;
        GameState.Instance.SetState(GameStates.RESULT_SCREEN);   
        // Every parent stops before ranking, so the final order cannot change while results are
        // shown.
        foreach(ParentController p in parents) {
            p.canMoveChildren = false;
            if(!p.isPlayer) {
                p.GetComponent<EnemyMovementScript>().StopMovement();
            }

            else {
                p.GetComponent<PlayerMovement>().StopMovement();
            }
        }

        SetRanking();
        // Rewards and stats are granted only when the player's survivalTime is -1. The shell
        // reward comes from the player's rank, for example rank 2 adds finalRewardsBasedOnRank[1]
        // = 24.
        if (parents[0].survivalTime == -1) {
            UpdateStats();
            AddShells(finalRewardsBasedOnRank[parents[0].rank - 1]);
            AddToTotalScore(parents[0].curHealth);
        }

        gameRunning = false;
        
        // The rating prompt appears every tenth game (10, 20, ...) until the player has rated.
        if(!hasRated && gamesPlayed % 10 == 0) {
            UiManager.Instance.ShowRateUsPopup();
        }

        UiManager.Instance.ShowFinalRankings(SortParentsBasedOnRank());
        UiManager.Instance.playerIndicatorParent.gameObject.SetActive(false);
        EggSpawner.Instance.StopAllCoroutines();
        AudioManager.Instance.PlaySound(AudioManager.Instance.levelFinished);

        HapticFeedback.Vibrate(UIFeedbackType.ImpactHeavy);
        SaveGame();
    }

    internal void UpdateStats() {
        if(parents[0].rank == 1) {
            numWins++;
            ProgressManager.Instance.ShowLevelUpScreen(true);
        }

        if(parents[0].rank <= 3) {
            topThree++;
        }
        

        if(parents[0].curHealth > 0) {
            // One is subtracted from curHealth before it is added as collected babies, for example
            // a curHealth of 12 adds 11; zero or negative health adds nothing.
            totalBabiesCollected += parents[0].curHealth - 1;
        }
        if(parents[0].curHealth > bestScore) {
            bestScore = parents[0].curHealth;
        }
        // Adds this session's running kill count.
        enemiesKilled += killCount;
    }

    internal void SetLeaderboardValues() {
        StartCoroutine(SetLeaderboards());
    }

    /// <summary>
    /// Reports totalScore after a 0.2 second wait.
    /// </summary>
    private IEnumerator SetLeaderboards() {
        yield return new WaitForSeconds(0.2f);
        LeaderboardManager.ReportScore(totalScore);
    }

    internal Vector3 GetPlayerSpawnPoint(int index) {
        return spawnPoints[index].position;
    }

    /// <summary>
    /// Picks a uniform random x and z inside the rectangle set by the two corner transforms, with y
    /// at 0. It tries up to 1000 points and stops at the first one with no Obstacles-layer collider
    /// within radius 2. If every try hits an obstacle, it returns the last point anyway, so the
    /// result may overlap an obstacle.
    /// </summary>
    internal Vector3 GetRandomObstacleFreePoint() {
        Vector3 pos;
        Vector3 topLeft = topLeftTransform.position;
        Vector3 bottomRight = bottomRightTransform.position;
        pos = new Vector3(UnityEngine.Random.Range(topLeft.x, bottomRight.x), 0, UnityEngine.Random.Range(topLeft.z, bottomRight.z));
        
        for(int attempts = 0; attempts < 1000; attempts++) {
            if(Physics.OverlapSphereNonAlloc(pos, 2, emptySpaceResults, 1 << LayerMask.NameToLayer("Obstacles")) <= 0) {
                break;
            }

            pos = new Vector3(UnityEngine.Random.Range(topLeft.x, bottomRight.x), 0, UnityEngine.Random.Range(topLeft.z, bottomRight.z));
                
        }
        return pos;
    }

    /// <summary>
    /// Array.Sort relies on ParentController's own comparison and puts the highest parent last, so
    /// rank counts down from the end. With 8 parents, index 7 gets rank 1 and index 0 gets rank 8.
    /// Only the rank 1 parent shows its conch.
    /// </summary>
    private ParentController[] SortParentsBasedOnRank() {
        parents.CopyTo(rankingTempParents, 0);
        Array.Sort(rankingTempParents);
        for(int i = 0; i < rankingTempParents.Length; i++) {
            rankingTempParents[i].rank = rankingTempParents.Length - i;
            rankingTempParents[i].conch.SetActive(rankingTempParents[i].rank == 1);
        }

        return rankingTempParents;
    }

    internal void SetRanking() {
        ParentController[] sortedParents = SortParentsBasedOnRank();
        // Ranks and conches are updated on every call, even when the UI is not accepting a new
        // ranking.
        if(UiManager.Instance.canSetRanking) {
            UiManager.Instance.SetRanking(sortedParents);
        }
    }

    internal void AddToTotalScore(int score) {
        totalScore += score;
        // Clears the flag so the saved data records that the leaderboard still needs the new
        // total.
        isLeaderBoardUpdated = false;
        SetLeaderboardValues();
    }

    internal bool AddShells(int val) {
        // A change that would leave the balance negative is refused and nothing is changed, which
        // is how AddPlayerBaby rejects a purchase the player cannot afford.
        if(curShells + val < 0) {
            return false;
        }
        SetShellsValue(curShells + val);
        return true;
    }

    internal void SetShellsValue(int val, bool setInstantly = false) {
        // Cancels any running counter tween so that two animations cannot write the text at once.
        // curShells takes the new value at once, while the text counts up to it over 0.5 seconds.
        LeanTween.cancel(UiManager.Instance.curShellsText.gameObject);
        LeanTween.value(UiManager.Instance.curShellsText.gameObject, curShells, val, setInstantly ? 0 : 0.5f).setOnUpdate((float value) => {

            UiManager.Instance.curShellsText.text = ((int)value).ToString();

        });
        curShells = val;
    }

    internal void RewardShellsOnKill(Vector3 pos) {
        // The reward grows with each kill: the first pays 10, the second 20 and the third 30, so
        // three kills give 60 shells.
        killCount += 1;
        AddShells(killCount * killRewardValue);
        ShowShellBurstEffect(pos);
    }

    internal void RewardShellsOnGoldenEgg(Vector3 pos) {
        AddShells(goldenEggRewardValue);
        ShowShellBurstEffect(pos);
    }

    internal void ShowShellBurstEffect(Vector3 pos) {
        killRewardPS.transform.position = pos;
        killRewardPS.Play();
        // Emits 30 extra particles at once on top of the system's normal playback.
        killRewardPS.Emit(30);
    }

    internal int GetExtraBabyCost() {
        // Two owned babies move the price up one tier, for example 0 or 1 costs 10, 4 or 5 costs
        // 40, and 12 or more stays at the last price of 320.
        if(startingBabies / 2 >= extraStartingBabiesCost.Length) {
            return extraStartingBabiesCost[extraStartingBabiesCost.Length - 1];
        }

        else {
            return extraStartingBabiesCost[startingBabies / 2];
        }
    }

    internal bool AddPlayerBaby() {
        // The cost is passed as a negative amount, so a failed AddShells means nothing is spent
        // and no child appears. On success the purchase is saved at once.
        if (AddShells(-GetExtraBabyCost())) {
            AudioManager.Instance.PlaySound(AudioManager.Instance.purchase);
            parents[0].SpawnChild();
            startingBabies++;
            SaveGame();
            return true;
        }
        return false;
    }

    internal void BabyCollectedEffect(Vector3 pos, AudioClip ac) {
        ShowPlusOneEffect(pos);
        // The +1 popup always shows, but sound and vibration play at most once per 0.01 second
        // window; both collect methods share the same gate.
        if(canPlayBabyStolenEffect){
            StartCoroutine(BabyCollectedRoutine(ac));
        }
    }

    internal void BabiesCollectedEffect(Vector3 pos, AudioClip ac) {
        ShowPlusTenEffect(pos);
        if(canPlayBabyStolenEffect){
            StartCoroutine(BabyCollectedRoutine(ac));
        }
    }

    private IEnumerator BabyCollectedRoutine(AudioClip ac) {
        // Closes the gate before playing, so calls made during the wait add no sound or vibration.
        canPlayBabyStolenEffect = false;
        AudioManager.Instance.PlaySound(ac);
        HapticFeedback.Vibrate(UIFeedbackType.ImpactLight);
        yield return babyLostStolendelay;
        canPlayBabyStolenEffect = true;
    }

    internal void BabyLostEffect() {
        if(canPlayBabyLostEffect){
            StartCoroutine(BabyLostRoutine());
        }
    }

    /// <summary>
    /// Uses its own gate, so losses are throttled apart from collections.
    /// </summary>
    private IEnumerator BabyLostRoutine() {
        canPlayBabyLostEffect = false;
        AudioManager.Instance.PlaySound(AudioManager.Instance.babyLost);
        HapticFeedback.Vibrate(UIFeedbackType.ImpactLight);
        yield return babyLostStolendelay;
        canPlayBabyLostEffect = true;
    }

    internal void ShowPlusOneEffect(Vector3 pos) {
        GameObject plusOne = plusOnePooler.GetPooledObject();
        plusOne.transform.position = pos;
        plusOne.SetActive(true);
    }

    internal void ShowPlusTenEffect(Vector3 pos) {
        GameObject plusTen = plusTenPooler.GetPooledObject();
        plusTen.transform.position = pos;
        plusTen.SetActive(true);
    }

    /// <summary>
    /// Going to the background schedules the reminders and saves. Coming back cancels reminders 1
    /// and 2 so they do not fire while the game is open.
    /// </summary>
    private void OnApplicationPause(bool pause) {
        if(pause) {
            SetNotifications();
        }

        else {
            LocalNotification.CancelNotification(1);
            LocalNotification.CancelNotification(2);
        }
    }

    private void OnApplicationQuit() {
        SetNotifications();
    }

    private void SetNotifications() {
        // Cancelling both IDs first keeps repeated pauses from stacking duplicate reminders.
        LocalNotification.CancelNotification(1);
        LocalNotification.CancelNotification(2);
        LocalNotification.SendNotification(1, 600000, "Dragon Wars", "Your birds need exercise! Get back now!", new Color32(0xff, 0x44, 0x44, 255), true, true, true, "");
        LocalNotification.SendNotification(2, 86400000, "Dragon Wars", "Time to wake up your birds and play a round!", new Color32(0xff, 0x44, 0x44, 255), true, true, true, "");

        SaveGame();
    }

    /// <summary>
    /// Computes the length in double precision and divides each part by it, for example (3, 0, 4)
    /// has length 5 and becomes (0.6, 0, 0.8). Any length at or below 1E-05 returns the zero vector
    /// instead of dividing by a near-zero value.
    /// </summary>
    public static Vector3 CustomNormalize(Vector3 v) {
        double length = Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
        if(length > 1E-05f) {
            float f = (float)length;
            v.x /= f;
            v.y /= f;
            v.z /= f;
            return v;
        }
        return Vector3.zero;
    }
}
