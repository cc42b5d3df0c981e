/*
 * Drives the main menu through command strings against a fresh save in each test: naming, the skin
 * shop, extra babies, powers, settings, stats, the level chart, the back key and quitting. Each
 * test seeds saved ints through Launch and taps UI methods by name. It then checks the rendered
 * screen, the game's live objects, the console log and the saved preferences file. Relaunch quits
 * and starts again on the same data folder, so the tests that use it check what a restart reads
 * back from the save rather than what was held in memory.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void The_name_goes_to_the_field_ranking_and_indicator_and_an_empty_one_becomes_Player()
    {
        Launch();
        // The name arrives as the deselect handler's argument. The checks below follow it into
        // every place it is shown and into the save, and expect naming to sign in to the
        // leaderboard.
        Do("tap UiManager.OnNameInputDeselect Ann");
        Assert.Contains("NameField: Ann", Screen);
        Assert.Equal("Ann", Player.rankingInfo.nameText.text);
        Assert.Equal("Ann", UiManager.Instance.playerOutSideTopThreeRankingInfo.nameText.text);
        Assert.Equal("Ann", Player.indicatorInfo.onScreenPlayerNameText.text);
        Assert.Contains("[leaderboard] signed in", Printed);
        Assert.Contains("\"playerName\":\"Ann\"", SavedPrefs);
        Assert.Contains("\"GoogleLeaderboardsLoggedIn\":1", SavedPrefs);

        Do("tap UiManager.OnNameInputDeselect");
        Assert.Contains("NameField: Player", Screen);
        Assert.Equal("Player", Level.playerNameAndIcon.name);
        // Clearing the name turns it back into the default. Assert.Single over the printed lines
        // proves that only the first naming signed in, not this one.
        Assert.Single(Printed.Split('\n'), l => l.StartsWith("[leaderboard] signed in"));
    }

    [Fact]
    public void The_skin_shop_browses_buys_and_dresses_the_player_and_opponents()
    {
        // A save with one of the free skins locked leaves the seven opponents six skins that fit.
        Launch(false, ("shells", 350), ("skinLocked_blue", 1));
        // Eight leaders with eight distinct colours: even with one free skin locked, the player
        // and the seven opponents each get their own colour.
        Assert.Equal(8, Level.parents.Select(p => p.skin.colorId).Distinct().Count());
        Do("tap UiManager.ShowSkinShop");
        Assert.Contains("SkinShop", Screen);
        // One step back and twelve forward end eleven steps on from the opening skin. That page
        // must show the star skin priced at 900 coconuts.
        Do("tap SkinsManager.PreviousSkin");
        for (int i = 0; i < 12; i++) Do("tap SkinsManager.NextSkin");
        Assert.Contains("Coconuts: 900", Screen);
        Assert.Contains("Star 4: [Star]", Screen);
        // 350 is short of 900, so the buy is refused: the skin stays locked and no coconuts are
        // spent.
        Do("tap SkinsManager.BuyOrSelectSkin");
        Assert.True(SkinsManager.Instance.skins[10].isLocked);
        Assert.Equal(350, Level.curShells);

        // Two steps back reach the gold skin at index 8. Its price is 300, shown by the coconuts
        // going from 350 to 50.
        for (int i = 0; i < 2; i++) Do("tap SkinsManager.PreviousSkin");
        Do("tap SkinsManager.BuyOrSelectSkin");
        Skin gold = SkinsManager.Instance.skins[8];
        Assert.Equal("gold", gold.skinId);
        Assert.False(gold.isLocked);
        Assert.Equal(50, Level.curShells);
        Assert.Same(gold, Player.skin);
        // Once the player wears gold, the opponents are dressed again. There are still eight
        // distinct colours, and each opponent wears an unlocked skin no faster than gold.
        Assert.Equal(8, Level.parents.Select(p => p.skin.colorId).Distinct().Count());
        Assert.All(Level.parents.Skip(1), p => Assert.True(p.skin.speed <= gold.speed && !p.skin.isLocked));
        Assert.Contains("\"selectedSkinIndex\":8", SavedPrefs);
        Assert.Contains("\"skinLocked_gold\":0", SavedPrefs);
        // Stepping away and back redraws the gold page. For the selected skin it must show
        // Selected and no Buy, Select or Cost line.
        Do("tap SkinsManager.NextSkin");
        Do("tap SkinsManager.PreviousSkin");
        string screen = Screen;
        Assert.Contains("Selected", screen);
        Assert.DoesNotMatch(@"\n\s*(Buy|Select|Cost)\b", screen);
        // Leaving the shop must put the game back in the menu state.
        Do("tap UiManager.ShowMenuScreen");
        Assert.Equal(GameStates.MENU_SCREEN, State);
        Assert.Contains("Menu", Screen);
    }

    [Fact]
    public void An_extra_starting_baby_costs_coconuts_and_too_few_shows_the_popup()
    {
        Launch(false, ("shells", 30));
        Wait(1);
        // The first two buys cost 10 each, taking 30 down to 10, and bring health to 3. The price
        // then shows 20, so a third buy with only 10 left must open the not-enough-coconuts popup
        // and change nothing.
        Do("tap UiManager.BuyExtraStartingBaby");
        Do("tap UiManager.BuyExtraStartingBaby");
        Assert.Equal(3, Player.curHealth);
        Assert.Equal(10, Level.curShells);
        Assert.Contains("ExtraBabyCost: 20", Screen);
        Do("tap UiManager.BuyExtraStartingBaby");
        Assert.Equal(GameStates.INSUFFCIENT_COCONUTS_POPUP, State);
        Assert.Contains("NotEnoughCoconuts", Screen);
        Assert.Equal(3, Player.curHealth);
        // Hiding the popup must return the state to the menu, not leave the popup state behind.
        Do("tap UiManager.HideNotEnoughCoconutsPopup");
        Assert.DoesNotContain("NotEnoughCoconuts", Screen);
        Assert.Equal(GameStates.MENU_SCREEN, State);
    }

    [Fact]
    public void Powers_cost_a_hundred_coconuts_for_five()
    {
        // 150 coconuts buys one 100-coconut pack of five speed boosts, leaving 50. That is short
        // of the 100 a shield pack costs, so the shield buy is refused.
        Launch(false, ("shells", 150));
        Do("tap UiManager.BuySpeed");
        Assert.Equal(5, Level.speedPowerCount);
        Assert.Contains("SpeedCount: 5", Screen);
        Assert.Contains("Message: Purchased 5 Speed Boosts", Screen);
        Assert.Equal(GameStates.STORE_MENU_POPUP, State);
        // The purchase message opens the store popup, which is closed before the next tap.
        Do("tap IAPManager.CloseMenuPopup");
        Do("tap UiManager.BuyShield");
        Assert.Equal(0, Level.shieldPowerCount);
        Assert.Contains("NotEnoughCoconuts", Screen);
        Assert.Equal(50, Level.curShells);
    }

    [Fact]
    public void Settings_toggle_sound_vibration_and_music_and_are_kept_for_the_next_launch()
    {
        Launch();
        Do("tap UiManager.ShowSettingsPopup true");
        Assert.Equal(GameStates.SETTINGS_POPUP, State);
        // Each toggle flips one setting. The screen rows, the audio flag and the haptic flag must
        // all agree, and the music line reads off instead of a track name.
        Do("tap UiManager.SoundToggle");
        Do("tap UiManager.VibrationToggle");
        Do("tap UiManager.MusicToggle");
        Assert.Contains("Sound: [SoundOff]\n  Vibration: [VibrationOff]\n  Music: [MusicOff]\n", Screen);
        Assert.False(AudioManager.Instance.soundOn);
        Assert.Contains("music: off\n", Screen);
        Assert.False(HapticFeedback.vibrationOn);
        Do("tap UiManager.ShowSettingsPopup false");
        Assert.Equal(GameStates.MENU_SCREEN, State);

        // After the relaunch the three settings come back from the save: sound and vibration stay
        // off, music does not start, and the vibration button shows its off sprite.
        Relaunch();
        Assert.False(AudioManager.Instance.soundOn);
        Assert.False(AudioManager.Instance.musicAS.isPlaying);
        Assert.False(HapticFeedback.vibrationOn);
        Assert.Same(UiManager.Instance.vibrationOffSprite, UiManager.Instance.vibrationToggleImage.overrideSprite);
        // Turning music back on must start the menu track again.
        Do("tap UiManager.MusicToggle");
        Assert.Contains("music: Menu\n", Screen);
    }

    [Fact]
    public void Stats_show_the_saved_counts_and_the_average_babies()
    {
        // AverageBabies is 86 collected over 4 games, which is 21.5. It is shown as 21, so the
        // fraction is dropped rather than rounded up.
        Launch(false, ("bestScore", 40), ("totalScore", 90), ("gamesPlayed", 4), ("numWins", 2), ("topThree", 3), ("enemiesKilled", 5), ("totalBabiesCollected", 86));
        Do("tap UiManager.ShowStatsPopup true");
        Assert.Equal(GameStates.STATS_POPUP, State);
        string screen = Screen;
        foreach (string line in new[] { "Best: 40", "Total: 90", "Games: 4", "Wins: 2", "TopThree: 3", "Kills: 5", "AverageBabies: 21" })
            Assert.Contains(line, screen);
        // Closing the popup removes every Stats line and returns to the menu state.
        Do("tap UiManager.ShowStatsPopup false");
        Assert.DoesNotContain("Stats", Screen);
        Assert.Equal(GameStates.MENU_SCREEN, State);
    }

    [Fact]
    public void The_level_chart_lists_titles_and_after_the_first_win_the_level_tutorial_shows()
    {
        // With one saved win the menu opens on the level tutorial and the first title. Opening the
        // chart hides the tutorial.
        Launch(false, ("numWins", 1));
        Assert.Contains("LevelTutorial", Screen);
        Assert.Contains("Title: HATCHLING", Screen);
        Do("tap UiManager.ShowLevelChartPopup true");
        string screen = Screen;
        Assert.DoesNotContain("LevelTutorial", screen);
        // The chart lists a range of wins for each title, from 1 TO 2 up to an open range starting
        // at 20 for LEGEND.
        Assert.Contains("Wins: 1 TO 2", screen);
        Assert.Contains("Wins: 20 TO ", screen);
        Assert.Contains("Title: LEGEND", screen);
        Do("tap UiManager.ShowLevelChartPopup false");
        Assert.DoesNotContain("LevelChart", Screen);
        // Once the chart has been seen, the tutorial must not come back on the next launch.
        Relaunch();
        Assert.DoesNotContain("LevelTutorial", Screen);
    }

    [Fact]
    public void Back_closes_popups_changes_screens_or_says_it_cannot()
    {
        Launch();
        Do("tap UiManager.ShowSettingsPopup true");
        // Escape on a popup closes it. On the paid shop screen it goes back to the menu.
        Do("key Escape");
        Assert.DoesNotContain("Settings", Screen);
        Do("tap UiManager.ShowIapShopScreen");
        Do("key Escape");
        Assert.Equal(GameStates.MENU_SCREEN, State);
        Assert.Contains("Menu", Screen);
        Do("tap IAPManager.BuyItem coconuts_small");
        Do("tap UiManager.ShowIapShopScreen");
        // With a purchase started inside the shop, Escape is refused with a toast. After 0.2 s the
        // next Escape leaves the game in the shop state.
        Do("tap IAPManager.BuyItem coconuts_small");
        Do("key Escape");
        Assert.Contains("[toast] You cannot go back at this stage", Printed);
        Wait(0.2f);
        Do("key Escape");
        Assert.Equal(GameStates.IAP_STORE, State);
        // Two more presses leave the shop for the menu and then open the quit popup. A third press
        // closes it again.
        Do("key Escape");
        Do("key Escape");
        Assert.Equal(GameStates.QUIT_POPUP, State);
        Do("key Escape");
        Assert.Equal(GameStates.MENU_SCREEN, State);

        // During a one-second round, Escape sets the menu state, yet the round still runs out into
        // the result screen. Escape there reloads the Main scene, so the log shows two Main loads.
        StartRound(1);
        Do("key Escape");
        Assert.Equal(GameStates.MENU_SCREEN, State);
        Wait(3);
        Assert.Equal(GameStates.RESULT_SCREEN, State);
        Do("key Escape");
        Wait(2);
        Assert.Equal(2, Printed.Split("[scene] Main").Length - 1);
    }

    [Fact]
    public void Quit_asks_first_then_ends_with_the_game_saved()
    {
        Launch();
        Do("key Escape");
        Assert.Contains("Question: Quit the game?", Screen);
        // Declining the quit popup closes it and keeps the menu.
        Do("tap UiManager.ShowQuitPopup false");
        Assert.DoesNotContain("QuitPopup", Screen);
        Assert.Equal(GameStates.MENU_SCREEN, State);
        // A rewarded free-coconuts ad is watched first. Its 25 coconuts must be in the save
        // written on quitting.
        Do("tap AdsManager.ShowRewardedAdForFreeStars");
        Wait(0.1f);
        Do("key Escape");
        // The confirm button only sets the quitting flag. Program.Quit then carries out the
        // shutdown, which logs it and writes the save.
        Do("tap UiManager.Quit");
        Assert.True(Application.quitting);
        Program.Quit();
        Assert.Contains("[app] quit", Printed);
        Assert.Contains("\"shells\":25", SavedPrefs);
    }

    [Fact]
    public void A_second_run_on_the_same_data_keeps_the_progress()
    {
        // 410 coconuts pays 100 for a speed pack and 10 for the first starting baby. The remaining
        // 300 buys the gold skin eight steps into the shop, so if every buy succeeds the coconuts
        // end at 0.
        Launch(false, ("shells", 410));
        Do("tap UiManager.OnNameInputDeselect Ann");
        Do("tap UiManager.BuySpeed");
        Do("tap UiManager.BuyExtraStartingBaby");
        Do("tap UiManager.ShowSkinShop");
        for (int i = 0; i < 8; i++) Do("tap SkinsManager.NextSkin");
        Do("tap SkinsManager.BuyOrSelectSkin");
        Do("tap UiManager.ShowMenuScreen");
        Do("tap UiManager.MusicToggle");
        int coconuts = Level.curShells;

        // Everything done before the relaunch must come back from the save alone: the name,
        // coconuts, powers, starting babies, the selected and unlocked skin, and music off.
        Relaunch();
        Assert.Contains("NameField: Ann", Screen);
        Assert.Equal(coconuts, Level.curShells);
        Assert.Contains("Coconuts: " + coconuts, Screen);
        Assert.Equal(5, Level.speedPowerCount);
        Assert.Equal(1, Level.startingBabies);
        Assert.Equal("gold", Player.skin.skinId);
        Assert.False(SkinsManager.Instance.skins[8].isLocked);
        Assert.False(AudioManager.Instance.musicAS.isPlaying);
        // Only the log after the last Main load is searched, so the sign-in must happen again on
        // the relaunch with the saved name.
        Assert.Contains("[leaderboard] signed in", Printed.Substring(Printed.LastIndexOf("[scene] Main")));
    }
}
