/*
 * These tests drive the game only through GameTest helpers. Launch and Relaunch start each case,
 * Do sends tap, key, net, pause and resume commands, and Wait lets time pass. Results are read
 * from the Screen text dump, the Printed log, SavedPrefs or live objects. Each fact covers one
 * service or scene behaviour: rewarded ads, the store, the starter pack, the rate prompt, the
 * leaderboard, screenshot sharing, notifications, the egg cheat, and road and camera effects.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using U3DNative;
using UnityEngine;
using Xunit;

public class ServiceTests : GameTest
{
    [Fact]
    public void Watching_an_ad_on_the_result_screen_doubles_the_round_reward()
    {
        Launch();
        // This is the same ad the menu-ad test checks, which raises health to 11 before the round
        // starts.
        Do("tap AdsManager.ShowRewardedAdForExtraBabies");
        Wait(1);
        StartRound(2);
        Wait(4);
        Assert.Contains("DoubleRewardAd", Screen);
        // The reward is read before the ad so the doubled value can be compared. A reward of 7
        // must become 14, and a reward of 3 must show as "06" because of the "00" format.
        int reward = Level.curShells;
        Do("tap AdsManager.ShowRewardedAdForDoubleCoins");
        Assert.Contains("[ad] rewardedVideoDoubleCoconuts", Printed);
        Wait(1.5f);
        Assert.Equal(2 * reward, Level.curShells);
        Assert.Equal((2 * reward).ToString("00"), UiManager.Instance.levelFinishRewardText.text);
        Assert.DoesNotContain("DoubleRewardAd", Screen);
        // The doubled total must also reach persistence, as the JSON "shells" field in the saved
        // prefs.
        Assert.Contains("\"shells\":" + 2 * reward, SavedPrefs);
    }

    [Fact]
    public void The_store_shows_prices_declines_payment_restores_and_needs_the_internet()
    {
        Launch();
        Do("tap UiManager.ShowIapShopScreen");
        Assert.Equal(GameStates.IAP_STORE, State);
        // Only lines whose trimmed text equals the price exactly are counted, so six listed items
        // must carry that price.
        Assert.Equal(6, Screen.Split('\n').Count(l => l.Trim() == "Price: USD 0.99"));
        Assert.Contains("Description: Pack of 300 Coconuts", Screen);
        Do("tap IAPManager.BuyItem coconuts_small");
        Assert.Equal(GameStates.STORE_CONNECTING_POPUP, State);
        Assert.Contains("Message: Connecting...", Screen);
        // After 0.1 s the connecting message is replaced by the decline, and the shell count stays
        // at its starting zero.
        Wait(0.1f);
        Assert.Contains("Message: Store Error: Payment Declined.", Screen);
        Assert.Equal(0, Level.curShells);
        Do("tap IAPManager.ClosePopup");
        Assert.DoesNotContain("StorePopup", Screen);
        Do("tap IAPManager.RestorePurchases");
        Wait(0.1f);
        Assert.Contains("Message: Purchases Restored.", Screen);
        Do("tap IAPManager.ClosePopup");
        // With the network off, the purchase is refused up front: a toast is printed and the state
        // stays IAP_STORE instead of moving to the connecting popup.
        Do("net off");
        Do("tap IAPManager.BuyItem coconuts_small");
        Assert.Contains("[toast] No Internet Connectivity", Printed);
        Assert.Equal(GameStates.IAP_STORE, State);
    }

    [Fact]
    public void An_ad_on_the_menu_gives_extra_babies_and_a_speedy_start()
    {
        Launch();
        Assert.Contains("ExtraBabiesAd", Screen);
        Do("net off");
        Do("tap AdsManager.ShowRewardedAdForExtraBabies");
        Assert.Contains("[toast] No Internet Connectivity", Printed);
        Do("net on");
        Do("tap AdsManager.ShowRewardedAdForExtraBabies");
        Assert.Contains("[ad] rewardedVideoStartingBabies", Printed);
        Wait(0.5f);
        // The ad reward takes effect only after the wait; health is expected to reach 11.
        Assert.Equal(11, Player.curHealth);
        Assert.DoesNotContain("ExtraBabiesAd", Screen);
        StartRound();
        // The speedy start is checked through both the player flag and the timer shown on screen.
        Assert.True(Player.isOnTurbo);
        Assert.Contains("SpeedTimer", Screen);
    }

    [Fact]
    public void An_ad_for_free_coconuts_adds_and_saves_them()
    {
        Launch();
        Do("tap AdsManager.ShowRewardedAdForFreeStars");
        Assert.Contains("[ad] rewardedVideoMenuCoconuts", Printed);
        Wait(1);
        // From a fresh launch the ad adds exactly 25, so counter, label and saved prefs must all
        // show 25.
        Assert.Equal(25, Level.curShells);
        Assert.Contains("Coconuts: 25", Screen);
        Assert.Contains("\"shells\":25", SavedPrefs);
    }

    [Fact]
    public void The_starter_pack_is_offered_on_the_third_launch_and_closes()
    {
        Launch();
        // The first relaunch is the second launch and must not show the pack; the next relaunch,
        // the third, must.
        Relaunch();
        Assert.DoesNotContain("StarterPack", Screen);
        Relaunch();
        Assert.Equal(GameStates.STARTER_PACK_POPUP, State);
        // The search starts at "StarterPack" so the price must come from the popup, not from any
        // earlier text.
        Assert.Contains("Price: USD 0.99", Screen.Substring(Screen.IndexOf("StarterPack")));
        Do("tap UiManager.ShowStarterPackPopup false");
        Assert.DoesNotContain("StarterPack", Screen);
        Assert.Equal(GameStates.MENU_SCREEN, State);
    }

    [Fact]
    public void Rate_us_comes_every_tenth_game_opens_the_store_and_never_asks_again()
    {
        // gamesPlayed is seeded to 9, so the round below finishes the tenth game and the prompt is
        // due.
        Launch(false, ("gamesPlayed", 9));
        StartRound(1);
        Wait(3);
        Assert.Contains("RateUs", Screen);
        Do("tap UiManager.Rate");
        Assert.Contains("[app] open market://details?id=", Printed);
        Assert.DoesNotContain("RateUs", Screen);
        Assert.Equal(GameStates.RESULT_SCREEN, State);
        Do("tap UiManager.RestartGame");
        Wait(4);
        Assert.True(Level.hasRated);
        // 19 makes the next round the twentieth, another multiple of ten, yet hasRated must keep
        // the prompt away.
        Level.gamesPlayed = 19;
        StartRound(1);
        Wait(3);
        Assert.DoesNotContain("RateUs", Screen);
    }

    [Fact]
    public void The_leaderboard_shows_the_reported_score_and_switches_tabs()
    {
        Launch();
        Do("tap UiManager.OnNameInputDeselect Ann");
        Do("tap AdsManager.ShowRewardedAdForExtraBabies");
        Wait(1);
        StartRound(1);
        Wait(4);
        Do("tap UiManager.ShowLeaderboardUI");
        // The reported score is the player's health when the round has ended.
        int score = Player.curHealth;
        string board = "[leaderboard] 1 Local User " + score + "\n";
        Assert.Contains(board, Printed);
        Do("net off");
        Do("tap UiManager.ShowLeaderboardUI");
        // EndsWith shows the toast was the last line printed, so no leaderboard line followed it
        // while offline. Carriage returns are stripped so line endings do not matter.
        Assert.EndsWith("[toast] No Internet Connectivity\n", Printed.Replace("\r", ""));
        Do("tap UiManager.ShowGlobal");
        Assert.True(UiManager.Instance.globalDisplay.activeSelf && !UiManager.Instance.friendsDisplay.activeSelf);
        // The tab button for the tab already shown is not interactable.
        Assert.False(UiManager.Instance.globalLeaderboardButton.interactable);
        Do("tap UiManager.ShowFriends");
        Assert.True(UiManager.Instance.friendsDisplay.activeSelf && !UiManager.Instance.globalDisplay.activeSelf);

        Do("net on");
        Relaunch();
        Do("tap UiManager.ShowLeaderboardUI");
        Assert.EndsWith(board, Printed.Replace("\r", ""));
        // \s+ allows any indentation in the screen dump, and the score is placed into the pattern
        // as plain digits.
        string row = @"\n\s+Rank: 1\n\s+Icon: \[sprite\]\n\s+IconBG: \[image\]\n\s+Name: Local User\n\s+Score: " + score + "\n";
        string screen = Screen;
        Assert.Matches(@"Friends\n\s+Content\n\s+LeaderboardRow: \[FriendsBG\]" + row, screen);
        // Exactly one row must exist, so the relaunch must not duplicate the entry.
        Assert.Single(screen.Split('\n'), l => l.Contains("LeaderboardRow"));
        Do("tap UiManager.ShowGlobal");
        screen = Screen;
        Assert.Matches(@"Global\n\s+Content\n\s+LeaderboardRow: \[GlobalBG\]" + row, screen);
        Assert.Single(screen.Split('\n'), l => l.Contains("LeaderboardRow"));

        // A player with no avatar still gets the row, once the wait for the avatar gives up.
        ((UnityEngine.SocialPlatforms.LocalUser)Social.localUser).image = null;
        Do("tap UiManager.RestartGame");
        // Ten seconds is waited before the tab is opened, and the icon line then reads [image]
        // rather than [sprite].
        Wait(10);
        Do("tap UiManager.ShowGlobal");
        Assert.Matches(@"LeaderboardRow: \[GlobalBG\]\n\s+Rank: 1\n\s+Icon: \[image\]\n\s+IconBG: \[image\]\n\s+Name: Local User\n", Screen);
    }

    [Fact]
    public void A_screenshot_is_written_as_a_png_and_shared()
    {
        Launch();
        Do("tap ScreenshotManager.TakeScreenshot");
        Wait(0.2f);
        byte[] png = File.ReadAllBytes(Path.Combine(dataPath, "screenshot.png"));
        // These are the first four bytes of the PNG file signature (0x89 'P' 'N' 'G').
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
        string share = Assert.Single(Printed.Split('\n'), l => l.StartsWith("[share]"));
        // The line must be the tag, one non-space token, then the exact file path. Regex.Escape
        // keeps separators and dots in the path literal.
        Assert.Matches(@"^\[share\] \S+ " + Regex.Escape(Path.Combine(dataPath, "screenshot.png")) + "$", share);
        Assert.Contains("ShareScore: 1", Screen);
        // The test also needs UiManager to exist and the screenshot camera to be switched off
        // after capture.
        Assert.False(UiManager.Instance == null || ScreenshotManager.Instance.screenshotCamera.enabled);
    }

    [Fact]
    public void Pausing_schedules_two_reminders_and_resuming_cancels_them()
    {
        Launch();
        Do("tap AdsManager.ShowRewardedAdForFreeStars");
        Wait(0.1f);
        Do("pause");
        // Keys are sorted so the check does not depend on the order of scheduling.
        Assert.Equal(new[] { 1, 2 }, LocalNotification.scheduled.Keys.OrderBy(k => k));
        Assert.Matches(@"\[notification\] 1 in 600000: .+ - Your birds need exercise! Get back now!\n", Printed);
        Assert.Contains("\"shells\":25", SavedPrefs);
        Do("resume");
        Assert.Empty(LocalNotification.scheduled);
        // Quitting schedules both reminders again after resume cleared them.
        Program.Quit();
        Assert.Equal(2, LocalNotification.scheduled.Count);
    }

    [Fact]
    public void The_egg_cheat_estimates_the_eggs_and_the_next_round_spawns_by_it()
    {
        Launch(true);
        Do("tap UiManager.ShowEggSpawnCheatPopup true");
        Do("tap UiManager.OnGoldenEggChanceValueChanged 0");
        Do("tap UiManager.OnEggsPerSecondValueChanged 0");
        // With golden chance and eggs per second both set to 0, the total equals the starting
        // eggs: 300.
        Do("tap UiManager.OnStartingEggsValueChanged 300");
        Assert.Contains("TotalEggs: 300", Screen);
        Assert.Contains("StartingEggs: 300", Screen);
        Do("tap UiManager.ShowEggSpawnCheatPopup false");
        Wait(4);
        Assert.True(UiManager.Instance.isCheatOn);
        // A range is asserted rather than exactly 300, and no egg may be golden since the chance
        // was 0.
        Assert.InRange(EggSpawner.Instance.spawnedEggs.Count, 250, 300);
        Assert.All(EggSpawner.Instance.spawnedEggs, e => Assert.False(e.isGoldenEgg));
        StartRound();
        Wait(3);
        Assert.InRange(EggSpawner.Instance.spawnedEggs.Count, 250, 300);
    }

    [Fact]
    public void Cars_drive_the_blur_follows_the_keys_and_billboards_face_the_camera()
    {
        Launch();
        Transform road = Engine.objects.First(o => o.name == "Road 1").transform;
        // The car, child 1, must already sit to the right of the road's origin.
        Assert.True(road.GetChild(1).position.x > road.position.x);
        Do("key Up 2");
        Assert.Equal(2f, BlurValue(), 3);
        Do("key Down");
        // One Down step lowers the value by 1/30: 2 − 0.0333 ≈ 1.967, compared to three decimals.
        Assert.Equal(2f - 1f / 30, BlurValue(), 3);
        Assert.Contains("FPS: FPS : 29", Screen);
        Transform sign = Engine.objects.First(o => o.name == "Sign").transform;
        Vector3 toCamera = (Camera.main.transform.position - sign.position).normalized;
        // A dot product above 0.99 keeps the sign's forward within about 8 degrees of the
        // direction to the camera.
        Assert.True(Vector3.Dot(sign.forward, toCamera) > 0.99f);
        PlayerIndicatorInfo indicator = Player.indicatorInfo;
        indicator.offScreenIndicator.transform.localRotation = Quaternion.Euler(0, 0, 30);
        Wait(0.1f);
        // A 30° tilt of the indicator must be undone on its background: −30°, reported as 330.
        Assert.Equal(330f, indicator.offScreenHealthBG.transform.localRotation.eulerAngles.z, 2);
    }

    static float BlurValue()
    {
        // The first line starting "gui: " is taken, and First throws if there is none. 15 is the
        // length of "Current value: ", and the invariant culture makes the decimal point parse the
        // same on any locale.
        string gui = Screen.Split('\n').First(l => l.StartsWith("gui: "));
        return float.Parse(gui.Substring(gui.IndexOf("Current value: ") + 15), System.Globalization.CultureInfo.InvariantCulture);
    }
}
