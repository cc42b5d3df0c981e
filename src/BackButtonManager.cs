/*
 * Handles the hardware back key, which Unity reports as Escape on Android. It sends the press to a
 * close or navigate action chosen by the current GameState. Only the first instance sets Instance
 * and enables the key. Any later instance keeps canUseBackButton false, so its Update ignores the
 * key. Popups that must not be dismissed show a toast instead, and states not listed in the switch
 * ignore the press.
 */
using ToastPlugin;
using UnityEngine;

public class BackButtonManager : MonoBehaviour
{
    public static BackButtonManager Instance { get; set; }

    /// <summary>
    /// Other code can clear this flag to block the key, for example during transitions.
    /// </summary>
    internal bool canUseBackButton;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            canUseBackButton = true;
        }
    }


    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && canUseBackButton)
        {
            BackPressed();
        }
    }

    /// <summary>
    /// Public so a UI button can trigger the same action as the hardware key.
    /// </summary>
    public void BackPressed()
    {
        switch (GameState.Instance.GetState())
        {
            case GameStates.TUTORIAL_POPUP:
            case GameStates.LEVEL_TUTORIAL_POPUP:
            case GameStates.STORE_CONNECTING_POPUP:
                ToastHelper.ShowToast("You cannot go back at this stage", false);
                break;
            case GameStates.MENU_SCREEN:
                UiManager.Instance.ShowQuitPopup(true);
                break;
            case GameStates.SETTINGS_POPUP:
                UiManager.Instance.ShowSettingsPopup(false);
                break;
            case GameStates.RATE_POPUP:
                UiManager.Instance.CloseRateUsPopup();
                break;
            case GameStates.IAP_STORE:
                UiManager.Instance.ShowMenuScreen();
                break;
            case GameStates.LEADERBOARDS:
                UiManager.Instance.ShowMenuScreen();
                break;
            case GameStates.SKIN_SHOP:
                UiManager.Instance.ShowMenuScreen();
                break;
            case GameStates.STATS_POPUP:
                UiManager.Instance.ShowStatsPopup(false);
                break;
            case GameStates.INSUFFCIENT_COCONUTS_POPUP:
                UiManager.Instance.HideNotEnoughCoconutsPopup();
                break;
            case GameStates.QUIT_POPUP:
                UiManager.Instance.ShowQuitPopup(false);
                break;
            case GameStates.LEVEL_CHART_POPUP:
                UiManager.Instance.ShowLevelChartPopup(false);
                break;
            case GameStates.STORE_POPUP:
                IAPManager.Instance.ClosePopup();
                break;
            case GameStates.STORE_MENU_POPUP:
                IAPManager.Instance.CloseMenuPopup();
                break;
            case GameStates.STARTER_PACK_POPUP:
                UiManager.Instance.ShowStarterPackPopup(false);
                break;
            // Both end-of-round screens restart the game instead of going back to the menu.
            case GameStates.RESULT_SCREEN:
                UiManager.Instance.RestartGame();
                break;
            case GameStates.DEFEAT_SCREEN:
                UiManager.Instance.RestartGame();
                break;
            case GameStates.LEVEL_UP_SCREEN:
                ProgressManager.Instance.ShowLevelUpScreen(false);
                break;
        }
    }
}
