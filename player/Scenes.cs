/*
 * Register saves the cheats flag, fills the layer-name table and maps each scene name to a builder
 * for Engine.Load to run. MainScene builds in a fixed order: Canvas creates the UiManager with its
 * screens and popups and stores the joystick. Stores, Skins and World then hang their objects on
 * those screens and read the cameras and joystick, so Canvas must come first. Templates sit under
 * inactive Prefabs objects, and PoolerScript components under Pools point at them, each with a
 * count. Layer numbers come from L, so they follow the order of Layers.
 */
using System.Collections.Generic;
using FSG.MeshAnimator;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Build;

/// <summary>
/// The game's two scenes, built in code as the editor's scene files would hold them: every script of
/// src/ placed and wired as the game uses it, blank placeholder art, plain inspector values.
/// </summary>
internal static class Scenes
{
    /// <summary>
    /// Entry i is registered as layer 8 + i: Player is 8, Enemy1 to Enemy7 are 9 to 15, Egg is 16,
    /// Power 17, Obstacles 18 and NonObs 19. The masks built in Egg and World depend on this order.
    /// </summary>
    internal static readonly string[] Layers = { "Player", "Enemy1", "Enemy2", "Enemy3", "Enemy4", "Enemy5", "Enemy6", "Enemy7", "Egg", "Power", "Obstacles", "NonObs" };

    /// <summary>
    /// Set by Register before any scene is built; Canvas copies it into UiManager.isCheatOn.
    /// </summary>
    static bool cheats;
    /// <summary>
    /// Set by Canvas and read by Leader for the player's PlayerMovement, which is why World runs
    /// after Canvas.
    /// </summary>
    static FloatingJoystick joystick;

    /// <summary>Fills the layer table from the project's settings and registers both scenes.</summary>
    internal static void Register(bool cheatsOn)
    {
        cheats = cheatsOn;
        LayerMask.names[0] = "Default";
        for (int i = 0; i < Layers.Length; i++) LayerMask.names[8 + i] = Layers[i];
        // Scenes are stored as builder methods; registering again replaces the earlier entries.
        Engine.scenes["BufferScene"] = BufferScene;
        Engine.scenes["Main"] = MainScene;
    }

    static int L(string name) { return LayerMask.NameToLayer(name); }

    static void BufferScene()
    {
        // Program.Start loads this scene first; it holds only the loader, with loadAfter 1, and
        // the SDK initialiser.
        Add<MainSceneLoader>("MainSceneLoader").loadAfter = 1f;
        Add<SDK_Initialiser>("SDK_Initialiser");
    }

    static void MainScene()
    {
        Add<GameState>("GameState");
        Add<BackButtonManager>("BackButtonManager");
        // The scene-level Prefabs root starts inactive, so the templates that Skins and World
        // place under it are never active in the hierarchy.
        GameObject prefabs = Go("Prefabs", null, false);
        // Canvas runs before Audio, Stores, Skins and World because they read screens, popups, the
        // joystick and the main camera from the UiManager it returns.
        UiManager ui = Canvas();
        Audio();
        GameObject backend = Go("BackendVariables");
        BackendVariables bv = backend.AddComponent<BackendVariables>();
        bv.starterPackSessionCount = 3;
        bv.starterPackRoundCount = 5;
        Stores(ui);
        GameObject pools = Go("Pools");
        Skins(ui, prefabs.transform, pools.transform);
        Names();
        World(ui, Add<LevelManager>("LevelManager"), prefabs.transform, pools.transform);
    }

    static UiManager Canvas()
    {
        // Kept at the root and named Canvas because Program.Show finds the screen by that name
        // among root objects.
        GameObject canvas = Go("Canvas");
        Transform c = canvas.transform;
        UiManager ui = canvas.AddComponent<UiManager>();
        ui.isCheatOn = cheats;

        // Loading screens, popups and alternate displays are created inactive; the menu, play,
        // final, defeat and shop screens start active.
        ui.loadingScreenImageGO = Go("Loading", c, false);
        ui.loadingScreen3dGo = Go("Loading3D", c, false);
        ui.currencyDisplayGo = Go("Currency", c);
        ui.curShellsText = Text("Coconuts", ui.currencyDisplayGo.transform, "0");
        ui.speedCountText = Text("SpeedCount", ui.currencyDisplayGo.transform, "0");
        ui.shieldCountText = Text("ShieldCount", ui.currencyDisplayGo.transform, "0");

        // Each screen is assigned to its UiManager field and its transform taken in one
        // expression, so later children land under it.
        Transform menu = (ui.menuScreen = Go("Menu", c)).transform;
        ui.nameInputField = Field("NameField", menu, "OnNameInputDeselect");
        GameObject extraBaby = Button("ExtraBaby", menu);
        ui.buyExtraBabyButtonAnimator = extraBaby.AddComponent<Animator>();
        ui.extraBabyCostText = Text("ExtraBabyCost", extraBaby.transform);
        ui.rewardedAdMenuGo = Button("ExtraBabiesAd", menu);
        ui.watchAdCoconutAmountText = Text("FreeCoconutsAd", Button("FreeCoconuts", menu).transform);
        Transform board = Go("Leaderboard", menu).transform;
        ui.friendsLeaderboardButton = Button("FriendsTab", board).GetComponent<Button>();
        ui.globalLeaderboardButton = Button("GlobalTab", board).GetComponent<Button>();
        ui.friendsDisplay = Go("Friends", board);
        // The friends board starts shown and the global board hidden.
        ui.globalDisplay = Go("Global", board, false);
        ui.friendsContentParent = Go("Content", ui.friendsDisplay.transform).transform;
        ui.globalContentParent = Go("Content", ui.globalDisplay.transform).transform;
        ui.friendsLeaderboardBG = Sprite("FriendsBG");
        ui.globalLeaderboardBG = Sprite("GlobalBG");
        ui.eggSpawnCheatButton = Button("EggCheat", menu, false);

        Transform play = (ui.playScreen = Go("Play", c)).transform;
        ui.remainingTimeText = Text("Time", play);
        GameObject timePopup = Go("TimePopup", play);
        ui.remainingTimePopupAnim = timePopup.AddComponent<Animator>();
        ui.remainingTimePopupText = Text("Seconds", timePopup.transform);
        GameObject killed = Go("KilledPopup", play);
        ui.playerKilledPopupAnim = killed.AddComponent<Animator>();
        ui.playerKilledText = Text("Killed", killed.transform);
        ui.rankingParent = Go("Ranking", play).transform;
        // The player's own row outside the top three uses the same layout as the ranking prefab.
        ui.playerOutSideTopThreeRankingInfo = RankingRow("PlayerRank", play);
        ui.handTutorialGO = Go("HandTutorial", play);
        ui.tutorialText = Text("TutorialText", Go("Tutorial", play).transform);
        ui.tutorialTextStrings = new[] { "Move with the joystick", "Touch eggs to hatch babies", "Touch smaller parties to steal their babies" };
        ui.delayBetweenTutorialText = 3f;
        ui.shieldPowerButtonGo = Button("ShieldButton", play);
        ui.nitrogenPowerButtonGo = Button("SpeedButton", play);
        ui.shieldPowerGo = Go("ShieldTimer", play, false);
        ui.shieldDurationImage = Image("Fill", ui.shieldPowerGo.transform);
        ui.nitrogenPowerGo = Go("SpeedTimer", play, false);
        ui.nitrogenDurationImage = Image("Fill", ui.nitrogenPowerGo.transform);
        // Stored for Leader; it is the only FloatingJoystick these builders create, so Program's
        // stick command drives it.
        joystick = Add<FloatingJoystick>("Joystick", play);

        Transform final = (ui.finalRankingsScreen = Go("FinalRankings", c)).transform;
        ui.finalRankMessageText = Text("Message", final);
        ui.finalRankMessageStrings = new[] { "WINNER!", "SO CLOSE!", "GREAT RUN!", "WELL PLAYED!", "KEEP TRYING!" };
        ui.finalRankingParent = Go("Rows", final).transform;
        ui.levelFinishRewardText = Text("Reward", final);
        ui.rewardedAdFinalRankingGo = Button("DoubleRewardAd", final);
        ui.enemyBg = Sprite("EnemyBG");
        ui.playerBg = Sprite("PlayerBG");
        ui.deathIcon = Sprite("Skull");
        // The icons follow rank order: Gold, Silver, Bronze.
        ui.topRankIcons = new[] { Sprite("Gold"), Sprite("Silver"), Sprite("Bronze") };

        Transform defeat = (ui.youDiedScreen = Go("Defeat", c)).transform;
        ui.killedByPlayerNameText = Text("KilledBy", defeat);
        ui.deathRankText = Text("Rank", defeat);
        ui.deathRewardText = Text("Reward", defeat);

        ui.skinShopScreen = Go("SkinShop", c);
        ui.iapShopScreenUI = Go("IapShop", c);

        ui.rateUsPopup = Go("RateUs", c, false);
        Text("Question", ui.rateUsPopup.transform, "Enjoying the game? Rate us!");
        ui.buyExtraBabyPopup = Go("ExtraBabyTutorial", c, false);
        Text("Hint", ui.buyExtraBabyPopup.transform, "Buy an extra starting baby!");
        ui.levelTutorialPopup = Go("LevelTutorial", c, false);
        Text("Hint", ui.levelTutorialPopup.transform, "Win rounds to earn titles!");
        ui.notEnoughCoconutsPopup = Go("NotEnoughCoconuts", c, false);
        Text("Message", ui.notEnoughCoconutsPopup.transform, "Not enough coconuts!");
        ui.quitPopup = Go("QuitPopup", c, false);
        Text("Question", ui.quitPopup.transform, "Quit the game?");
        ui.levelChartPopup = Go("LevelChart", c, false);
        ui.starterPackPopup = Go("StarterPack", c, false);

        Transform settings = (ui.settingsPopupGo = Go("Settings", c, false)).transform;
        ui.soundToggleImage = Image("Sound", settings);
        ui.vibrationToggleImage = Image("Vibration", settings);
        ui.musicToggleImage = Image("Music", settings);
        ui.soundOffSprite = Sprite("SoundOff");
        ui.vibrationOffSprite = Sprite("VibrationOff");
        ui.musicOffSprite = Sprite("MusicOff");

        Transform stats = (ui.statsPopupGo = Go("Stats", c, false)).transform;
        ui.bestScoreStatText = Text("Best", stats);
        ui.totalScoreStatText = Text("Total", stats);
        ui.gamesPlayedStatText = Text("Games", stats);
        ui.gamesWonStatText = Text("Wins", stats);
        ui.toppThreeStatText = Text("TopThree", stats);
        ui.enemiesKilledStatText = Text("Kills", stats);
        ui.avgBabiesStatText = Text("AverageBabies", stats);

        Transform cheat = (ui.eggSpawnCheatGo = Go("EggCheatPopup", c, false)).transform;
        ui.startingEggsIF = Field("StartingEggs", cheat, "OnStartingEggsValueChanged");
        ui.eggsPerSecondIF = Field("EggsPerSecond", cheat, "OnEggsPerSecondValueChanged");
        ui.goldenEggChanceIF = Field("GoldenEggChance", cheat, "OnGoldenEggChanceValueChanged");
        ui.startingBabiesIF = Field("StartingBabies", cheat, "OnStartingBabiesValueChanged");
        ui.totalEggsText = Text("TotalEggs", cheat);

        ui.playerIndicatorParent = Go("Indicators", c).transform;
        // A second Prefabs holder, this one under the canvas and inactive, keeps the row and
        // indicator templates out of the shown UI; Show skips it because it is not active.
        Transform prefabs = Go("Prefabs", c, false).transform;
        // RankingRow returns the RankingInfo, so the template is that component's GameObject.
        ui.rankingPrefab = RankingRow("RankingRow", prefabs).gameObject;
        ui.finalRankingPrefab = FinalRankingRow(prefabs);
        ui.playerIndicatorPrefab = Indicator(prefabs);
        ui.leaderboardListLabelPrefab = LeaderboardRow(prefabs);
        ui.mainCam = MainCamera();
        // The skin-shop camera is built disabled next to the main one.
        ui.skinShopCam = Add<Camera>("SkinShopCamera");
        ui.skinShopCam.enabled = false;
        return ui;
    }

    /// <summary>An input field whose edit event calls that UiManager method.</summary>
    static TMP_InputField Field(string name, Transform parent, string onEdit)
    {
        // onEdit holds the same Type.Method form a tap command uses, and Program.Tap writes the
        // tapped argument into every field whose onEdit matches before calling the method.
        TMP_InputField field = Add<TMP_InputField>(name, parent);
        field.onEdit = "UiManager." + onEdit;
        return field;
    }

    static RankingInfo RankingRow(string name, Transform parent)
    {
        GameObject row = Go(name, parent);
        RankingInfo info = row.AddComponent<RankingInfo>();
        info.rankingtransform = row.transform;
        info.curRankText = Text("Rank", row.transform);
        info.eggIcon = Image("Egg", row.transform);
        info.xText = Text("X", row.transform, "x");
        info.curHealthText = Text("Babies", row.transform);
        info.nameText = Text("Name", row.transform);
        info.flagIcon = Image("Flag", row.transform);
        return info;
    }

    static GameObject FinalRankingRow(Transform prefabs)
    {
        GameObject row = Go("FinalRankingRow", prefabs);
        FinalRankingInfo info = row.AddComponent<FinalRankingInfo>();
        // The row's background is the Image on the row itself, not on a child.
        info.bg = row.AddComponent<Image>();
        info.rankIcon = Image("RankIcon", row.transform);
        info.curRankText = Text("Rank", row.transform);
        info.flagIcon = Image("Flag", row.transform);
        info.nameText = Text("Name", row.transform);
        info.eggIcon = Image("Egg", row.transform);
        info.xText = Text("X", row.transform, "x");
        info.curHealthText = Text("Babies", row.transform);
        info.shellRewardText = Text("Reward", row.transform);
        return row;
    }

    static GameObject Indicator(Transform prefabs)
    {
        GameObject go = Go("Indicator", prefabs);
        PlayerIndicatorInfo info = go.AddComponent<PlayerIndicatorInfo>();
        Transform on = (info.onScreenIndicator = Go("OnScreen", go.transform)).transform;
        info.onScreenMarker = Image("Marker", on);
        info.onScreenHealthBG = Image("HealthBG", on);
        info.onScreenPlayerNameText = Text("Name", on);
        info.onScreenPlayerHealthText = Text("Babies", on);
        // Only the on-screen half starts active, and the off-screen half has no name text.
        Transform off = (info.offScreenIndicator = Go("OffScreen", go.transform, false)).transform;
        info.offScreenMarker = Image("Marker", off);
        info.offScreenHealthBG = Image("HealthBG", off);
        info.offScreenPlayerHealthText = Text("Babies", off);
        return go;
    }

    static GameObject LeaderboardRow(Transform prefabs)
    {
        GameObject go = Go("LeaderboardRow", prefabs);
        LeaderboardPlayerDisplayItem item = go.AddComponent<LeaderboardPlayerDisplayItem>();
        item.bg = go.AddComponent<Image>();
        item.rankText = Text("Rank", go.transform);
        item.icon = Image("Icon", go.transform);
        item.iconBg = Image("IconBG", go.transform);
        item.nameText = Text("Name", go.transform);
        item.ScoreText = Text("Score", go.transform);
        return go;
    }

    static Camera MainCamera()
    {
        GameObject go = Go("Main Camera");
        Camera cam = go.AddComponent<Camera>();
        // Flagged as main, unlike the skin-shop and screenshot cameras, which stay disabled.
        cam.isMain = true;
        return cam;
    }

    /// <summary>The audio manager keeps its sources and pooler under it, so they persist with it.</summary>
    static void Audio()
    {
        GameObject go = Go("AudioManager");
        AudioManager am = go.AddComponent<AudioManager>();
        am.menuClip = Clip("Menu", 90f);
        am.gameClip = Clip("Game", 120f);
        am.eggCollected = Clip("Egg", 0.3f);
        am.goldenEggCollected = Clip("GoldenEgg", 0.6f);
        am.killEnenmy = Clip("Kill", 0.8f);
        am.levelFinished = Clip("LevelFinished", 2f);
        am.youDied = Clip("YouDied", 2f);
        am.babyCollected = Clip("Baby", 0.3f);
        am.babyLost = Clip("BabyLost", 0.3f);
        am.timerPopup = Clip("Timer", 0.5f);
        am.click = Clip("Click", 0.2f);
        am.purchase = Clip("Purchase", 1f);
        am.shieldCollected = Clip("Shield", 0.8f);
        am.turboCollected = Clip("Turbo", 0.8f);
        // The music source starts on the menu clip and loops, so Show reports it as music while it
        // plays.
        am.musicAS = Add<AudioSource>("Music", go.transform);
        am.musicAS.clip = am.menuClip;
        am.musicAS.loop = true;
        am.planeAS = Add<AudioSource>("Plane", go.transform);
        am.planeAS.playOnAwake = false;
        am.planeAS.loop = true;
        // The pooled AudioSource template sits under an inactive holder, and the pooler gets it
        // with a count of 8 and the name AudioSource.
        GameObject holder = Go("AudioPrefab", go.transform, false);
        AudioSource source = Add<AudioSource>("AudioSource", holder.transform);
        source.playOnAwake = false;
        am.audioSourcePooler = Add<AudioSourcePoolerScript>("AudioSourcePooler", go.transform);
        am.audioSourcePooler.pooledObject = source.gameObject;
        am.audioSourcePooler.pooledObjectName = "AudioSource";
        am.audioSourcePooler.pooledAmount = 8;
    }

    static StoreItem Item(string id, int amount, Transform shop)
    {
        Transform row = Go(id, shop).transform;
        // Each store row is named after its store ID and gets its own Price and Description texts
        // under the shop it is given.
        return new StoreItem { itemStoreID = id, amount = amount, priceText = Text("Price", row), descriptionText = Text("Description", row) };
    }

    static void Stores(UiManager ui)
    {
        AdsManager ads = Add<AdsManager>("AdsManager");
        ads.loadShowAdsValue = true;
        ads.watchAdBabyGain = 10;
        ads.watchAdStarsRewardValue = 25;

        Transform canvas = ui.transform;
        Transform shop = ui.iapShopScreenUI.transform;
        IAPManager iap = Add<IAPManager>("IAPManager");
        iap.coins1 = Item("coconuts_small", 300, shop);
        iap.coins2 = Item("coconuts_medium", 800, shop);
        iap.coins3 = Item("coconuts_large", 2000, shop);
        iap.speed = Item("speed_pack", 10, shop);
        iap.shield = Item("shield_pack", 10, shop);
        // remove_ads carries amount 0 and a fixed description, unlike the packs, whose amounts are
        // 300, 800, 2000, 10 and 10.
        iap.removeAds = Item("remove_ads", 0, shop);
        iap.removeAds.descriptionText.text = "Remove all ads";
        iap.restoreButtonGO = Button("Restore", shop);
        Transform pack = ui.starterPackPopup.transform;
        // The starter pack's price text sits on the starter-pack popup, and its contents are given
        // separately: 500 coconuts, 5 speed and 5 shield.
        iap.starterPack = new StoreItem { itemStoreID = "starter_pack", priceText = Text("Price", pack) };
        iap.starterPackCoconuts = 500;
        iap.starterPackSpeed = 5;
        iap.starterPackShield = 5;
        iap.starterPackCoconutsValueText = Text("Coconuts", pack);
        iap.starterPackSpeedValueText = Text("Speed", pack);
        iap.starterPackShieldValueText = Text("Shield", pack);
        iap.storePopup = Go("StorePopup", canvas, false);
        iap.storePopupText = Text("Message", iap.storePopup.transform);
        iap.storeMenuPopup = Go("StoreMenuPopup", canvas, false);
        iap.storeMenuPopupText = Text("Message", iap.storeMenuPopup.transform);
        iap.connectingPopup = Go("Connecting", canvas, false);
        Text("Message", iap.connectingPopup.transform, "Connecting...");

        ProgressManager pm = Add<ProgressManager>("ProgressManager");
        // Five level names pair by index with five milestones, and the chart below builds five
        // rows to match.
        pm.levelNames = new[] { "HATCHLING", "FLEDGLING", "FLYER", "HUNTER", "LEGEND" };
        pm.levelMilestones = new[] { 1, 3, 5, 10, 20 };
        Transform menu = ui.menuScreen.transform;
        pm.menuStar = Go("Star", menu);
        pm.curLevelMenuText = Text("Wins", pm.menuStar.transform);
        pm.menuLevelName = Go("LevelName", menu);
        pm.curLevelNameMenuText = Text("Title", pm.menuLevelName.transform);
        pm.levelUpScreen = Go("LevelUp", canvas, false);
        pm.curLevelWinScreenText = Text("Wins", pm.levelUpScreen.transform);
        pm.levelUpMilestoneGo = Go("Milestone", pm.levelUpScreen.transform);
        pm.curLevelNameWinScreenText = Text("Title", pm.levelUpMilestoneGo.transform);
        pm.levelChartLevels = new TextMeshProUGUI[5];
        pm.levelChartNames = new TextMeshProUGUI[5];
        // Rows are named Level 1 to Level 5 under the chart popup, and row i fills
        // levelChartNames[i] and levelChartLevels[i].
        for (int i = 0; i < 5; i++)
        {
            Transform row = Go("Level " + (i + 1), ui.levelChartPopup.transform).transform;
            pm.levelChartNames[i] = Text("Title", row);
            pm.levelChartLevels[i] = Text("Wins", row);
        }
    }

    /// <summary>
    /// Eleven names; the index of each one decides whether that skin is locked and what it costs.
    /// </summary>
    static readonly string[] SkinNames = { "Red", "Blue", "Green", "Yellow", "Purple", "Orange", "Pink", "Cyan", "Gold", "Silver", "Black" };

    /// <summary>Eight skins free from the start, three locked ones that cost coconuts and run faster.</summary>
    static void Skins(UiManager ui, Transform prefabs, Transform pools)
    {
        GameObject root = Go("Skins");
        SkinsManager sm = root.AddComponent<SkinsManager>();
        GameObject shop3d = ui.skinShopGo = Go("SkinShop3D", root.transform, false);
        sm.skinPlacementTransform = Go("Placement", shop3d.transform).transform;
        sm.distanceBetweenEachSkin = 3f;
        // Four speeds and four stars; locked skins use speedIndex 1 to 3 and free ones 0, so every
        // index stays inside both arrays.
        sm.planeSpeeds = new[] { 5, 6, 7, 8 };
        Transform screen = ui.skinShopScreen.transform;
        Transform stars = Go("Stars", screen).transform;
        sm.speedStars = new Image[4];
        Sprite star = Sprite("Star");
        // Every star image shares the one Star sprite.
        for (int i = 0; i < 4; i++) (sm.speedStars[i] = Image("Star " + (i + 1), stars)).sprite = star;
        sm.buySkinButtonGo = Button("Buy", screen, false);
        sm.costWrapper = Go("Cost", screen, false);
        sm.costText = Text("Coconuts", sm.costWrapper.transform);
        sm.selectSkinButtonGO = Button("Select", screen, false);
        sm.selectedSkinLabelGO = Go("Selected", screen);
        sm.skins = new List<Skin>();
        for (int i = 0; i < SkinNames.Length; i++)
        {
            // Indices 8 to 10 are locked: Gold costs 300 with speedIndex 1, Silver 600 with 2 and
            // Black 900 with 3, while the first eight cost 0.
            bool locked = i >= 8;
            // The colour shifts with the index: Red at i 0 is (0, 1, 0.5) and Black at i 10 is (1,
            // 0.2, 0.5); skinId is the lowercase name, such as gold.
            var skin = new Skin
            {
                skinId = SkinNames[i].ToLowerInvariant(),
                cost = locked ? (i - 7) * 300 : 0,
                isLocked = locked,
                speedIndex = locked ? i - 7 : 0,
                colorId = i,
                color = new Color(0.1f * i, 1f - 0.08f * i, 0.5f),
                textColor = Color.white,
            };
            GameObject parentSkin = Go("Skin " + SkinNames[i], prefabs);
            GameObject model = Go("Model", parentSkin.transform);
            model.AddComponent<MeshAnimator>();
            model.AddComponent<ParticleSystem>();
            skin.parentSkin = parentSkin;
            // Each skin gets its own baby template and a pool of 20 under Pools.
            skin.babyPooler = Pool("Babies " + SkinNames[i], Baby(SkinNames[i], prefabs), 20, pools);
            sm.skins.Add(skin);
        }
    }

    static GameObject Baby(string skin, Transform prefabs)
    {
        // Baby templates live under the inactive Prefabs root, each with a Model child and a Trail
        // child.
        GameObject baby = Go("Baby " + skin, prefabs);
        baby.AddComponent<Rigidbody>().drag = 2f;
        baby.AddComponent<SphereCollider>().radius = 0.3f;
        baby.AddComponent<ChildController>().rayLength = 1f;
        Go("Model", baby.transform).AddComponent<MeshAnimator>();
        Go("Trail", baby.transform).AddComponent<ParticleSystem>();
        return baby;
    }

    static PoolerScript Pool(string name, GameObject prefab, int amount, Transform pools)
    {
        PoolerScript pool = Add<PoolerScript>(name, pools);
        pool.pooledObject = prefab;
        // The pooled name is taken from the template, so the pool Babies Red holds objects named
        // Baby Red.
        pool.pooledObjectName = prefab.name;
        pool.pooledAmount = amount;
        return pool;
    }

    static void Names()
    {
        // Ten pairs of names, each pair given its own flag sprite, Flag 1 to Flag 10.
        string[][] names =
        {
            new[] { "Ava", "Mia" }, new[] { "Leo", "Max" }, new[] { "Zoe", "Ivy" }, new[] { "Kai", "Ray" }, new[] { "Uma", "Eva" },
            new[] { "Sam", "Tom" }, new[] { "Nia", "Lia" }, new[] { "Oli", "Gus" }, new[] { "Rex", "Jon" }, new[] { "Amy", "Bea" },
        };
        PlayerNameAndIconsList list = Add<PlayerNameAndIconsList>("PlayerNames");
        list.playerNameList = new List<PlayerNamesAndIcon>();
        for (int i = 0; i < names.Length; i++)
            list.playerNameList.Add(new PlayerNamesAndIcon { icon = Sprite("Flag " + (i + 1)), names = names[i] });
    }

    static GameObject Egg(string name, bool golden, Transform prefabs)
    {
        GameObject go = Go(name, prefabs);
        go.layer = L("Egg");
        go.AddComponent<Rigidbody>();
        SphereCollider col = go.AddComponent<SphereCollider>();
        col.isTrigger = true;
        Egg egg = go.AddComponent<Egg>();
        egg.isGoldenEgg = golden;
        egg.checkDelay = 2f;
        egg.movementSpeed = 1f;
        egg.collisionDistance = 0.8f;
        egg.rotationBody = Go("Body", go.transform).transform;
        DestroyOnTriggerEnter dote = go.AddComponent<DestroyOnTriggerEnter>();
        // Only the Obstacles layer, 18, is in the mask, so the mask is 1 << 18 = 262144; NonObs
        // objects such as the palm are left out.
        dote.layerMask = 1 << L("Obstacles");
        dote.deactivateInsteadOfDestroy = true;
        return go;
    }

    static GameObject Power(string name, bool shield, Transform prefabs)
    {
        GameObject go = Go(name, prefabs);
        // Powers use the Power layer, 17, and a trigger sphere of radius 0.8.
        go.layer = L("Power");
        SphereCollider col = go.AddComponent<SphereCollider>();
        col.isTrigger = true;
        col.radius = 0.8f;
        go.AddComponent<Power>().isShield = shield;
        Go("Model", go.transform);
        return go;
    }

    static GameObject Effect(string name, Transform prefabs)
    {
        GameObject go = Go(name, prefabs);
        // The same movement settings serve both the +1 and the +10 pools built in World.
        PlusOneMovement move = go.AddComponent<PlusOneMovement>();
        move.height = 2f;
        move.duration = 0.8f;
        return go;
    }

    static ParentController Leader(string name, bool isPlayer, int mask)
    {
        GameObject go = Go(name);
        // Only the player gets its own layer here; enemies start on Default, and their Enemy
        // layers appear only in LevelManager.enemyLayers.
        go.layer = L(isPlayer ? "Player" : "Default");
        go.AddComponent<Rigidbody>().drag = 2f;
        go.AddComponent<SphereCollider>();
        ParentController pc = go.AddComponent<ParentController>();
        pc.rotationTransform = Go("Rotation", go.transform).transform;
        // Follow points hang under the rotation transform, behind the leader and to either side at
        // x ±0.7 and z -1.5, so they turn with it.
        pc.followPoints = new[] { Go("Follow 1", pc.rotationTransform, V(-0.7f, 0, -1.5f)).transform, Go("Follow 2", pc.rotationTransform, V(0.7f, 0, -1.5f)).transform };
        pc.spawnPoint = Go("SpawnPoint", go.transform, V(0, 0, -1)).transform;
        pc.onScreenIndicatorPos = Go("IndicatorPos", go.transform, V(0, 2, 0)).transform;
        pc.conch = Go("Conch", go.transform, false);
        pc.isPlayer = isPlayer;
        // mask is every leader layer except the leader's own, as World computes it.
        pc.layerMask = mask;
        pc.childMovementSpeed = 5f;
        pc.loseChildSqrMangnitude = 36f;
        // The player is steered by the stored joystick; enemies get an EnemyMovementScript
        // instead.
        if (isPlayer)
        {
            PlayerMovement pm = go.AddComponent<PlayerMovement>();
            pm.joystick = joystick;
            pm.playerModel = pc.rotationTransform;
            pm.rotationSpeed = 10f;
        }
        else
        {
            EnemyMovementScript em = go.AddComponent<EnemyMovementScript>();
            em.checkRadius = 8f;
            em.checkDelay = 0.5f;
        }
        return pc;
    }

    static void World(UiManager ui, LevelManager lm, Transform prefabs, Transform pools)
    {
        // Bits 8 to 15 give 65280; the player's mask drops bit 8 to give 65024, and Enemy3's drops
        // bit 11 to give 63232.
        int leaders = LayerMask.GetMask("Player", "Enemy1", "Enemy2", "Enemy3", "Enemy4", "Enemy5", "Enemy6", "Enemy7");
        lm.playTimeAndroid = lm.playTimeIos = 120;
        lm.enemyLayers = new int[7];
        lm.parents = new ParentController[8];
        // parents[0] is the player; the shield effect, the camera follow and the obstacle hider
        // below all target it.
        lm.parents[0] = Leader("Player", true, leaders & ~(1 << L("Player")));
        for (int i = 1; i < 8; i++)
        {
            // enemyLayers[0] to enemyLayers[6] hold layers 9 to 15, one per enemy.
            lm.enemyLayers[i - 1] = L("Enemy" + i);
            lm.parents[i] = Leader("Enemy " + i, false, leaders & ~(1 << L("Enemy" + i)));
        }
        // The player's name and flag are set directly, apart from the PlayerNames list.
        lm.playerNameAndIcon = new PlayerNameAndIcon { icon = Sprite("Flag Player"), name = "Player" };

        Transform stage = (lm.stageIOS = Go("Stage")).transform;
        lm.spawnPointsIOS = new Transform[8];
        for (int i = 0; i < 8; i++)
        {
            // Eight spawn points sit at 45° steps on a circle of radius 20: i 1 lands at about
            // (14.14, 0, 14.14) and i 2 at about (0, 0, 20).
            float a = i * Mathf2Pi / 8;
            lm.spawnPointsIOS[i] = Go("Spawn " + (i + 1), stage, V(20 * (float)System.Math.Cos(a), 0, 20 * (float)System.Math.Sin(a))).transform;
        }
        // The play area runs from (-40, 40) to (40, -40) in x and z.
        lm.topLeftTransformIOS = Go("TopLeft", stage, V(-40, 0, 40)).transform;
        lm.bottomRightTransformIOS = Go("BottomRight", stage, V(40, 0, -40)).transform;
        var rock = new Material("Rock");
        Vector3[] rocks = { V(-12, 0, 6), V(10, 0, -8), V(4, 0, 14), V(-6, 0, -15), V(28, 0, 24), V(-30, 0, -26) };
        // Six inner rocks share one material and block as Obstacles, while the palm is on NonObs.
        for (int i = 0; i < rocks.Length; i++) Obstacle("Rock " + (i + 1), "Obstacles", rocks[i], 2.5f, rock, stage);
        Obstacle("Palm", "NonObs", V(-25, 3, 20), 1.5f, new Material("Palm"), stage);
        // The island's edge: a closed square of rocks outside the area where eggs and leaders spawn.
        for (int i = 0; i < 92; i += 4)
        {
            // i runs 0, 4, ..., 88, which is 23 steps per side and 92 rocks in all. Each side
            // starts at its own corner, e.g. the top runs from (-46, 46) to (42, 46), and the next
            // side starts at the corner where the last one stops. With 4-unit spacing and radius
            // 2.5, neighbouring spheres overlap.
            Obstacle("Edge", "Obstacles", V(i - 46, 0, 46), 2.5f, rock, stage);
            Obstacle("Edge", "Obstacles", V(46, 0, 46 - i), 2.5f, rock, stage);
            Obstacle("Edge", "Obstacles", V(46 - i, 0, -46), 2.5f, rock, stage);
            Obstacle("Edge", "Obstacles", V(-46, 0, i - 46), 2.5f, rock, stage);
        }

        // Pool sizes are 10 +1 effects, 5 +10 effects and 8 death effects, each death effect
        // having a Feathers child.
        lm.plusOnePooler = Pool("PlusOne", Effect("PlusOne", prefabs), 10, pools);
        lm.plusTenPooler = Pool("PlusTen", Effect("PlusTen", prefabs), 5, pools);
        GameObject death = Go("DeathEffect", prefabs);
        death.AddComponent<ParticleSystem>();
        Go("Feathers", death.transform).AddComponent<ParticleSystem>();
        lm.parentDeathPSPooler = Pool("DeathEffects", death, 8, pools);
        lm.killRewardPS = Add<ParticleSystem>("KillReward");

        EggSpawner es = Add<EggSpawner>("EggSpawner");
        es.eggPooler = Pool("Eggs", Egg("Egg", false, prefabs), 80, pools);
        es.eggGolderPooler = Pool("GoldenEggs", Egg("GoldenEgg", true, prefabs), 10, pools);
        // Android and iOS get the same values: a golden-egg chance of 5, 60 starting eggs and 1
        // egg per second, with pools of 80 eggs and 10 golden ones.
        es.chanceForGoldenEggAndroid = es.chanceForGoldenEggIos = 5;
        es.initialNumEggsAndroid = es.initialNumEggsIos = 60;
        es.eggsPerSecondAndroid = es.eggsPerSecondIos = 1f;
        es.eggMovementLerpVal = 1f;

        PowerSpawner ps = Add<PowerSpawner>("PowerSpawner");
        ps.nitrogenPooler = Pool("SpeedPowers", Power("Speed", false, prefabs), 5, pools);
        ps.shieldPooler = Pool("ShieldPowers", Power("Shield", true, prefabs), 5, pools);
        // Speed and shield both get duration 5, with a player speed multiplier of 1.5, a shield
        // chance of 40 and a delay of 8 between spawns.
        ps.nitrogenPowerDuration = ps.shieldPowerDuration = 5;
        ps.playerSpeedMultiplier = 1.5f;
        ps.chanceForShield = 40;
        ps.delayBetweenSpawns = 8f;
        // The shield effect is an inactive child of the player.
        ps.shieldEffect = Go("ShieldEffect", lm.parents[0].transform, false);

        GameObject cam = ui.mainCam.gameObject;
        CameraFollow follow = cam.AddComponent<CameraFollow>();
        follow.target = lm.parents[0].transform;
        // The camera sits at offset (0, 14, -10) from the player; its height curve runs linearly
        // from 0 at 0 to 20 at 1, with health bounds of 10 and 150.
        follow.offset = V(0, 14, -10);
        follow.minHealthToMoveCamera = 10;
        follow.maxHealthTillCameraMove = 150;
        follow.cameraHeightCurve = AnimationCurve.Linear(0, 0, 1, 20);
        CameraObstacleHider hider = cam.AddComponent<CameraObstacleHider>();
        hider.target = lm.parents[0].transform;
        hider.transparentMat = new Material("Transparent");

        ScreenshotManager sm = Add<ScreenshotManager>("ScreenshotManager");
        sm.screenshotCamera = Add<Camera>("ScreenshotCamera");
        sm.screenshotCamera.enabled = false;
        // The screenshot camera is disabled and renders into a 64 by 64 texture with a 24-bit
        // depth buffer.
        sm.screenshotCamera.targetTexture = new RenderTexture(64, 64, 24);
        sm.scoreText = Text("ShareScore", ui.transform);
        sm.editorScreenshotButtonGO = Button("ScreenshotButton", ui.transform);
        // No editor screen sizes are configured.
        sm.editorScreenSizeIndices = new int[0];

        FPSText fps = Add<FPSText>("FPSCounter");
        fps.fpsText = Text("FPS", ui.transform);
        Add<BillBoard>("Sign", stage).transform.localPosition = V(0, 3, 30);
        GameObject blur = Go("BlurPlane", stage);
        // The blur plane gets a renderer with its own Blur material before BlurControl is added.
        blur.AddComponent<MeshRenderer>().sharedMaterial = new Material("Blur");
        blur.AddComponent<BlurControl>();

        CarMovement cars = Add<CarMovement>("Traffic", stage);
        // The two roads start at (-60, 0, 55) and (60, 0, -55), each with an End child 120 along x
        // in the opposite direction. The roads therefore end at (60, 0, 55) and (-60, 0, -55),
        // outside the ±46 edge.
        cars.carPathStartingTrans = new[] { Go("Road 1", stage, V(-60, 0, 55)).transform, Go("Road 2", stage, V(60, 0, -55)).transform };
        Go("End", cars.carPathStartingTrans[0], V(120, 0, 0));
        Go("End", cars.carPathStartingTrans[1], V(-120, 0, 0));
        GameObject car = Go("Car", prefabs);
        Go("Body", car.transform).AddComponent<MeshRenderer>().sharedMaterial = new Material("Car");
        // A single car template under the inactive Prefabs root.
        cars.carPrefabs = new[] { car };
    }

    /// <summary>
    /// 2π as a float, used for the spawn-circle angles.
    /// </summary>
    const float Mathf2Pi = (float)(2 * System.Math.PI);

    static void Obstacle(string name, string layer, Vector3 position, float radius, Material material, Transform stage)
    {
        GameObject go = Go(name, stage, position);
        go.layer = L(layer);
        // Every obstacle gets a sphere collider of the given radius and a renderer with the
        // material passed in, which is shared among all rocks.
        go.AddComponent<SphereCollider>().radius = radius;
        go.AddComponent<MeshRenderer>().sharedMaterial = material;
    }
}
