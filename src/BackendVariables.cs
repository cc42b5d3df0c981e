/*
 * Persists the starter-pack counters and decides when to offer the pack. It also acts as the Unity
 * Purchasing IStoreListener, forwarding each callback to a static delegate that other code must
 * assign before purchasing starts. It is a persistent singleton, and duplicates destroy
 * themselves. The session counter grows by one each time a first instance wakes.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

public class BackendVariables : MonoBehaviour, IStoreListener
{
    internal int starterPackSessionValue, starterPackRoundValue;
    internal bool starterPackBought;

    public int starterPackSessionCount, starterPackRoundCount;

    internal static BackendVariables Instance { get; set; }

    internal static IStoreController m_StoreController;          // The Unity Purchasing system.
    internal static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
    /// <summary>
    /// These delegates are invoked without a null check, so they must be set before the matching
    /// callback fires. The int results are discarded.
    /// </summary>
    internal static Func<IStoreController, IExtensionProvider, int> onInitialized;
    internal static Func<InitializationFailureReason, int> onInitializeFailed;
    internal static Func<Product, PurchaseFailureReason, int> onPurchaseFailed;
    internal static Func<PurchaseEventArgs, PurchaseProcessingResult> processPurchase;
    

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            starterPackRoundValue = PlayerPrefs.GetInt("starterPackRoundValue", 0);
            // Adding 1 here counts the current launch as a session; the new value is saved only by
            // SaveStarterPackValues.
            starterPackSessionValue = PlayerPrefs.GetInt("starterPackSessionValue", 0) + 1;
            starterPackBought = PlayerPrefs.GetInt("starterPackBought", 0) == 1;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    internal void SaveStarterPackValues()
    {
        PlayerPrefs.SetInt("starterPackSessionValue", starterPackSessionValue);
        PlayerPrefs.SetInt("starterPackRoundValue", starterPackRoundValue);
        PlayerPrefs.SetInt("starterPackBought", starterPackBought ? 1 : 0);
    }

    internal void ShowStarterPackPopupIfAvailable()
    {
        if (GameState.Instance.GetState() != GameStates.MENU_SCREEN)
        {
            return;
        }

        if (starterPackBought)
        {
            return;
        }

        // Either threshold is enough to show the pack. With starterPackSessionCount 3, the third
        // launch shows it even if no rounds were played.
        if (starterPackSessionValue >= starterPackSessionCount
            || starterPackRoundValue >= starterPackRoundCount)
        {
            // Both counters restart from zero after the popup is shown, but they are written to
            // PlayerPrefs only when SaveStarterPackValues is called.
            starterPackRoundValue = 0;
            starterPackSessionValue = 0;

            UiManager.Instance.ShowStarterPackPopup(true);
        }
    }

    #region UNITY_PURCHASING

    void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
    {
        onInitializeFailed(error);
    }

    PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e)
    {
        return processPurchase(e);
    }

    void IStoreListener.OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        onPurchaseFailed(i, p);
    }

    void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        onInitialized(controller, extensions);
    }

    #endregion
}
