/*
 * Checks game rules directly by setting values on live objects and calling game methods: ranking
 * and rewards, extra-baby prices, starter-pack conditions, level titles, the back key across
 * popups, paid products and rewarded ads. Purchases go through PaidStore.Open, which hands the
 * game a store that pays or fails as set. Ad outcomes are fed by calling the non-public AdReward
 * method through reflection. Each test launches on its own saved ints, so coconut counts start
 * from known values.
 */
using System.Linq;
using System.Reflection;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;

public class RuleTests : GameTest
{
    [Fact]
    public void Leaders_rank_by_babies_then_by_survival_and_are_rewarded_by_rank()
    {
        Launch();
        StartRound(1);
        ParentController[] p = Level.parents;
        // Active leaders sort by health, 75, 55, 35, 25, 15 and 5, giving p[1], p[5], p[0], p[6],
        // p[7] and p[2]. The two out at 0 come last: the one that lasted 60 s ahead of the one at
        // 30 s.
        int[] health = { 35, 75, 5, 0, 0, 55, 25, 15 };
        for (int i = 0; i < 8; i++) p[i].curHealth = health[i];
        p[3].survivalTime = 30;
        p[4].survivalTime = 60;
        p[3].gameObject.SetActive(false);
        p[4].gameObject.SetActive(false);
        // The wait runs past the one-second round. SetRanking is then called on the set values,
        // and 1.5 s later the result screen shows.
        Wait(1.1f);
        Level.SetRanking();
        Wait(1.5f);
        Assert.Equal(GameStates.RESULT_SCREEN, State);
        var rows = UiManager.Instance.finalRankingParent.Cast<UnityEngine.Transform>().Select(t => t.GetComponent<FinalRankingInfo>()).ToArray();
        Assert.Equal(new[] { p[1], p[5], p[0], p[6], p[7], p[2], p[4], p[3] }.Select(x => x.nameAndIcon.name), rows.Select(r => r.nameText.text));
        // Rewards go by place, from 30 for first down to 3 for sixth and below. The player, p[0]
        // at 35, places third and gets 15.
        Assert.Equal(new[] { "30", "24", "15", "09", "06", "03", "03", "03" }, rows.Select(r => r.shellRewardText.text));
        Assert.Equal(UiManager.Instance.topRankIcons, rows.Take(3).Select(r => r.rankIcon.sprite));
        Assert.Equal("4th", rows[3].curRankText.text);
        // The last two rows, both leaders out, show the death icon, and the first-placed leader
        // shows the conch.
        Assert.All(rows.Skip(6), r => Assert.Same(UiManager.Instance.deathIcon, r.rankIcon.sprite));
        Assert.Equal(3, p[0].rank);
        Assert.Equal(15, Level.curShells);
        Assert.True(p[1].conch.activeSelf);
    }

    [Fact]
    public void Extra_babies_cost_more_every_two_and_coconuts_never_go_below_zero()
    {
        Launch(false, ("shells", 10));
        int[] babies = { 0, 1, 2, 4, 6, 8, 10, 12, 40 };
        // The price is 10 for the first two babies and then doubles every two: 2 gives 20, 4 gives
        // 40, and from 10 on it stays at 320.
        int[] costs = { 10, 10, 20, 40, 80, 160, 320, 320, 320 };
        for (int i = 0; i < babies.Length; i++)
        {
            Level.startingBabies = babies[i];
            Assert.Equal(costs[i], Level.GetExtraBabyCost());
        }
        // With exactly 10 coconuts, one baby spends them all. AddShells(-1) at zero must return
        // false and leave 0.
        Level.startingBabies = 0;
        Do("tap UiManager.BuyExtraStartingBaby");
        Assert.Equal(0, Level.curShells);
        Assert.False(Level.AddShells(-1));
        Assert.Equal(0, Level.curShells);
    }

    [Fact]
    public void The_starter_pack_waits_for_the_menu_a_threshold_and_no_purchase()
    {
        Launch(false, ("starterPackRoundValue", 4));
        BackendVariables backend = BackendVariables.Instance;
        Assert.Equal(GameStates.MENU_SCREEN, State);
        Do("tap UiManager.ShowSettingsPopup true");
        // A saved round value of 4 with a session value of 3 makes the pack due. It must still not
        // show while settings is open or after a purchase, and shows only once both are clear,
        // which zeroes both counters.
        backend.starterPackSessionValue = 3;
        backend.ShowStarterPackPopupIfAvailable();
        Assert.DoesNotContain("StarterPack", Screen);
        Do("tap UiManager.ShowSettingsPopup false");
        backend.starterPackBought = true;
        backend.ShowStarterPackPopupIfAvailable();
        Assert.DoesNotContain("StarterPack", Screen);
        backend.starterPackBought = false;
        backend.ShowStarterPackPopupIfAvailable();
        Assert.Contains("StarterPack", Screen);
        Assert.Equal(0, backend.starterPackSessionValue + backend.starterPackRoundValue);

        Do("tap UiManager.ShowStarterPackPopup false");
        // With the popup closed and the round value set back to 4, the restarted menu must open
        // straight on the starter pack.
        backend.starterPackRoundValue = 4;
        Do("tap UiManager.RestartGame");
        Wait(4);
        Assert.Equal(GameStates.STARTER_PACK_POPUP, State);
    }

    [Fact]
    public void A_win_levels_up_with_the_title_only_at_a_milestone()
    {
        Launch(false, ("numWins", 2), ("gamesPlayed", 2));
        StartRound(1);
        // Two saved wins and sixty extra children win the one-second round. The third win levels
        // up to the next title.
        Player.SpawnChildren(60);
        Wait(3);
        Assert.Equal(GameStates.LEVEL_UP_SCREEN, State);
        Assert.Contains("Title: FLEDGLING", Screen);
        Assert.Contains("Wins: 3", Screen);
        // Escape leaves the level-up screen for the results.
        Do("key Escape");
        Assert.Equal(GameStates.RESULT_SCREEN, State);
        Assert.DoesNotContain("LevelUp", Screen);

        Do("tap UiManager.RestartGame");
        Wait(4);
        Assert.Contains("Title: FLEDGLING", Screen);
        // Four wins show no milestone. Nine gives FLYER and 25 gives LEGEND, the title for 20 wins
        // and up.
        Level.numWins = 4;
        ProgressManager.Instance.ShowLevelUpScreen(true);
        Assert.DoesNotContain("Milestone", Screen);
        Level.numWins = 9;
        ProgressManager.Instance.SetMenuValues();
        Assert.Contains("Title: FLYER", Screen);
        Level.numWins = 25;
        ProgressManager.Instance.SetMenuValues();
        Assert.Contains("Title: LEGEND", Screen);
    }

    [Fact]
    public void Back_closes_each_remaining_popup_and_leaves_the_screens_it_lists()
    {
        // 200 coconuts let the speed purchase succeed, so its popup opens. Each case opens one
        // screen or popup, and Escape must bring back the menu state.
        Launch(false, ("shells", 200));
        (string open, GameStates after)[] cases =
        {
            ("tap UiManager.ShowRateUsPopup", GameStates.MENU_SCREEN),
            ("tap UiManager.ShowStatsPopup true", GameStates.MENU_SCREEN),
            ("tap UiManager.ShowLevelChartPopup true", GameStates.MENU_SCREEN),
            ("tap UiManager.ShowSkinShop", GameStates.MENU_SCREEN),
            ("tap UiManager.BuySpeed", GameStates.MENU_SCREEN),
            ("tap UiManager.ShowStarterPackPopup true", GameStates.MENU_SCREEN),
        };
        foreach (var c in cases)
        {
            Do(c.open);
            Assert.NotEqual(GameStates.MENU_SCREEN, State);
            Do("key Escape");
            Assert.Equal(c.after, State);
        }
        Assert.DoesNotContain("Popup", Screen);
        Assert.Contains("Menu", Screen);
        // The tutorial popup cannot be closed with Escape, so only the toast appears.
        GameState.Instance.SetState(GameStates.TUTORIAL_POPUP);
        Do("key Escape");
        Assert.Contains("[toast] You cannot go back at this stage", Printed);
    }

    [Fact]
    public void Paid_products_give_coconuts_powers_no_ads_and_the_starter_pack()
    {
        Launch();
        Do("tap UiManager.ShowIapShopScreen");
        PaidStore.Open();
        // The test store prices every product at EUR 1.09, and the shop must show that price.
        Assert.Contains("Price: EUR 1.09", Screen);
        // From the checks: the small coconut pack gives 300 and each power pack 10. The starter
        // pack gives 500 coconuts and 5 shields and marks itself bought. remove_ads turns ads off
        // and saves that.
        Do("tap IAPManager.BuyItem coconuts_small");
        Assert.Equal(300, Level.curShells);
        Assert.Contains("Message: Purchase Successful.", Screen);
        Do("tap IAPManager.ClosePopup");
        Do("tap IAPManager.BuyItem speed_pack");
        Do("tap IAPManager.ClosePopup");
        Do("tap IAPManager.BuyItem shield_pack");
        Do("tap IAPManager.ClosePopup");
        Do("tap IAPManager.BuyItem remove_ads");
        Assert.Equal(10, Level.speedPowerCount);
        Assert.Contains("ShieldCount: 10", Screen);
        Assert.False(AdsManager.Instance.showAds);
        Assert.Contains("\"showAds\":0", SavedPrefs);
        Do("tap UiManager.ShowMenuScreen");
        Do("tap UiManager.ShowStarterPackPopup true");
        Do("tap IAPManager.BuyItem starter_pack");
        Assert.Equal(800, Level.curShells);
        Assert.Equal(15, Level.shieldPowerCount);
        Assert.True(BackendVariables.Instance.starterPackBought);
        Assert.DoesNotContain("StarterPack", Screen);
        Assert.Contains("StoreMenuPopup", Screen);
        Assert.Contains("\"starterPackBought\":1", SavedPrefs);
    }

    [Fact]
    public void A_failed_purchase_says_why_and_a_duplicate_is_restored()
    {
        Launch();
        Do("tap UiManager.ShowIapShopScreen");
        // Cancelled and unavailable purchases each show their reason and give nothing. A duplicate
        // transaction counts as a success, so only the third case pays.
        PaidStore store = PaidStore.Open();
        (PurchaseFailureReason reason, string message)[] cases =
        {
            (PurchaseFailureReason.UserCancelled, "Transaction Cancelled by User."),
            (PurchaseFailureReason.ProductUnavailable, "Store Error: | ProductUnavailable."),
            (PurchaseFailureReason.DuplicateTransaction, "Purchase Successful."),
        };
        foreach (var c in cases)
        {
            store.failWith = c.reason;
            Do("tap IAPManager.BuyItem coconuts_medium");
            Assert.Contains("Message: " + c.message, Screen);
            Do("tap IAPManager.ClosePopup");
        }
        // That single success of the medium pack brings the coconuts to 800.
        Assert.Equal(800, Level.curShells);
        // An unknown product id is reported as not found.
        Do("tap IAPManager.BuyItem nothing_such");
        Assert.Contains("Message: Product not found.", Screen);
        Do("tap IAPManager.ClosePopup");
        Do("tap UiManager.ShowMenuScreen");
        // A declined starter-pack payment shows the store error in the store popup.
        store.failWith = PurchaseFailureReason.PaymentDeclined;
        Do("tap UiManager.ShowStarterPackPopup true");
        Do("tap IAPManager.BuyItem starter_pack");
        Assert.Equal(GameStates.STORE_MENU_POPUP, State);
        Assert.Contains("Message: Store Error: Payment Declined.", Screen);
    }

    [Fact]
    public void A_skipped_or_failed_ad_gives_nothing_unless_it_had_finished()
    {
        Launch();
        // AdReward is reached through reflection and called with each outcome right after an ad is
        // started.
        MethodInfo adReward = typeof(AdsManager).GetMethod("AdReward", BindingFlags.Instance | BindingFlags.NonPublic);
        // Skipped and failed results give nothing. A finished result gives 25, and a skipped
        // result after it does not take that away.
        foreach (ShowResult result in new[] { ShowResult.Skipped, ShowResult.Failed })
        {
            Do("tap AdsManager.ShowRewardedAdForFreeStars");
            adReward.Invoke(AdsManager.Instance, new object[] { result });
            Wait(1);
            Assert.Equal(0, Level.curShells);
        }
        Do("tap AdsManager.ShowRewardedAdForFreeStars");
        adReward.Invoke(AdsManager.Instance, new object[] { ShowResult.Finished });
        adReward.Invoke(AdsManager.Instance, new object[] { ShowResult.Skipped });
        Wait(1);
        Assert.Equal(25, Level.curShells);
    }
}
