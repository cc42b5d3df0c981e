/// <summary>
/// The states that GameState holds and BackButtonManager switches on.
/// </summary>
public enum GameStates
{
    MENU_SCREEN,
    SETTINGS_POPUP,
    RATE_POPUP,
    IAP_STORE,
    LEADERBOARDS,
    SKIN_SHOP,
    STATS_POPUP,
    INSUFFCIENT_COCONUTS_POPUP,
    QUIT_POPUP,
    LEVEL_CHART_POPUP,
    STORE_POPUP,
    STORE_MENU_POPUP,
    STORE_CONNECTING_POPUP,
    STARTER_PACK_POPUP,
    TUTORIAL_POPUP,
    LEVEL_TUTORIAL_POPUP,
    RESULT_SCREEN,
    DEFEAT_SCREEN,
    LEVEL_UP_SCREEN
}
