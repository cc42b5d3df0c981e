/*
 * Runs in-app purchasing for the store screen through Unity IAP, and turns store results into game
 * rewards and popups. StartIAP runs from Start. It either builds the product catalogue and
 * initializes Unity IAP, or reuses a store controller already held in static fields on
 * BackendVariables. Initialization, failure and purchase results come back through
 * BackendVariables events, which are subscribed in OnEnable. Each popup moves GameState to a
 * matching state. Most store messages appear only while the store screen or its connecting popup
 * is active. Completed purchases add coconuts, powerups or the no-ads flag, and then save the
 * game.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using ToastPlugin;

public class IAPManager : MonoBehaviour
{
    [Header("Popups")]
    public GameObject storePopup;
    public GameObject storeMenuPopup;
    public GameObject connectingPopup;
    public GameObject restoreButtonGO;

    public TextMeshProUGUI storePopupText;
    public TextMeshProUGUI storeMenuPopupText;

    [Header("Items")]
    public StoreItem coins1;
    public StoreItem coins2;
    public StoreItem coins3;
    public StoreItem speed;
    public StoreItem shield;
    public StoreItem removeAds;
    public StoreItem starterPack;

    public TextMeshProUGUI starterPackCoconutsValueText, starterPackSpeedValueText, starterPackShieldValueText;
    public int starterPackCoconuts, starterPackSpeed, starterPackShield;

    /// <summary>
    /// Starts true and becomes false once initialization succeeds, gives up, or is skipped because
    /// there is no internet.
    /// </summary>
    internal bool initializing = true;
    /// <summary>
    /// Reset to zero by StartIAP and RestorePurchases before each new initialization attempt, and
    /// incremented on every initialization failure.
    /// </summary>
    int tryConnectionCounter;


    internal bool userPurchase = false;

    int productindex;

    /// <summary>
    /// Set in Awake, so other scripts can reach this manager without a scene reference.
    /// </summary>
    internal static IAPManager Instance { get; set; }

    private void Awake()
    {
        starterPackCoconutsValueText.text = starterPackCoconuts.ToString();
        starterPackSpeedValueText.text = starterPackSpeed.ToString();
        starterPackShieldValueText.text = starterPackShield.ToString();

        // Builds the description labels from each item's amount, so an amount of 500 shows "Pack
        // of 500 Coconuts".
        coins1.descriptionText.text = "Pack of " + coins1.amount.ToString() + " Coconuts";
        coins2.descriptionText.text = "Pack of " + coins2.amount.ToString() + " Coconuts";
        coins3.descriptionText.text = "Pack of " + coins3.amount.ToString() + " Coconuts";
        speed.descriptionText.text = "Get " + speed.amount.ToString() + " Speed powerups";
        shield.descriptionText.text = "Get " + shield.amount.ToString() + " Shield powerups";
       
        // Set in Awake, which runs before any Start, so the singleton exists before StartIAP is
        // reached.
        Instance = this;
        if (restoreButtonGO != null)
            restoreButtonGO.SetActive(false);
    }
    /// <summary>
    /// These handlers are attached only while this component is enabled, so store events that fire
    /// while it is disabled are not handled here.
    /// </summary>
    private void OnEnable()
    {
        BackendVariables.onInitialized += OnInitialized;
        BackendVariables.onInitializeFailed += OnInitializeFailed;
        BackendVariables.onPurchaseFailed += OnPurchaseFailed;
        BackendVariables.processPurchase += ProcessPurchase;
    }

    private void OnDisable()
    {
        BackendVariables.onInitialized -= OnInitialized;
        BackendVariables.onInitializeFailed -= OnInitializeFailed;
        BackendVariables.onPurchaseFailed -= OnPurchaseFailed;
        BackendVariables.processPurchase -= ProcessPurchase;
    }

    void Start()
    {
        StartIAP();
    }

    internal void StartIAP()
    {
        print("----------Start IAP");
        // The store controller is static on BackendVariables, so it can already exist when this
        // component starts again. In that case only the price labels are refreshed.
        if (BackendVariables.m_StoreController == null)
        {
            tryConnectionCounter = 0;

            // Placeholder labels stay visible until real localized prices arrive. The starter pack
            // shows nothing until then.
            coins1.priceText.text = "Buy";
            coins2.priceText.text = "Buy";
            coins3.priceText.text = "Buy";
            removeAds.priceText.text = "Buy";
            speed.priceText.text = "Buy";
            shield.priceText.text = "Buy"; 
            starterPack.priceText.text = "";

            // With no network, initialization is skipped entirely and nothing here retries it. The
            // labels keep "Buy".
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                print("----------Initializing IAP Failed, No Internet");
                initializing = false;
                return;
            }
            InitializePurchasing();
        }
        else
        {
            OnInitialized();
        }
    }


    public void InitializePurchasing()
    {
        print("----------Initializing IAP");
        // Needs both the controller and the extension provider, which are stored together in
        // OnInitialized.
        if (IsInitialized())
        {
            print("----------Already Initialized IAP");
            return;
        }
        // Shows the connecting spinner only if the player is currently on the store screen.
        ShowConnectingPopup();
        var module = StandardPurchasingModule.Instance();
        var builder = ConfigurationBuilder.Instance(module);

        // Every StoreItem's itemStoreID must be registered here, or WithID in OnInitialized and
        // BuyItem will not find it. Only removeAds is non-consumable, so it is the only item that
        // keeps a receipt and can be blocked as already purchased.
        builder.AddProduct(coins1.itemStoreID, ProductType.Consumable);
        builder.AddProduct(coins2.itemStoreID, ProductType.Consumable);
        builder.AddProduct(coins3.itemStoreID, ProductType.Consumable);
        builder.AddProduct(removeAds.itemStoreID, ProductType.NonConsumable);
        builder.AddProduct(starterPack.itemStoreID, ProductType.Consumable);
        builder.AddProduct(speed.itemStoreID, ProductType.Consumable);
        builder.AddProduct(shield.itemStoreID, ProductType.Consumable);

        // Initialization is asynchronous. Its result comes back through the BackendVariables event
        // handlers.
        UnityPurchasing.Initialize(BackendVariables.Instance, builder);
    }
    /// <summary>
    /// Stores the controller and extensions statically, which makes IsInitialized true. It returns
    /// the store screen from the connecting state only if the player is still in it.
    /// </summary>
    public int OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        connectingPopup.SetActive(false);
        if (GameState.Instance.GetState() == GameStates.STORE_CONNECTING_POPUP)
        {
            GameState.Instance.SetState(GameStates.IAP_STORE);
        }
        BackendVariables.m_StoreController = controller;
        BackendVariables.m_StoreExtensionProvider = extensions;
        OnInitialized();
        return 0;
    }
    /// <summary>
    /// Also used when the controller already existed. It relies on
    /// BackendVariables.m_StoreController being set.
    /// </summary>
    void OnInitialized()
    {
        print("----------Initialized IAP");
        initializing = false;

        BackendVariables.Instance.ShowStarterPackPopupIfAvailable();


        // The label is the ISO currency code, a space, then the localized price, for example "USD"
        // and 0.99 give "USD 0.99".
        coins1.priceText.text = BackendVariables.m_StoreController.products.WithID(coins1.itemStoreID).metadata.isoCurrencyCode + " " + BackendVariables.m_StoreController.products.WithID(coins1.itemStoreID).metadata.localizedPrice;
        coins2.priceText.text = BackendVariables.m_StoreController.products.WithID(coins2.itemStoreID).metadata.isoCurrencyCode + " " + BackendVariables.m_StoreController.products.WithID(coins2.itemStoreID).metadata.localizedPrice;
        coins3.priceText.text = BackendVariables.m_StoreController.products.WithID(coins3.itemStoreID).metadata.isoCurrencyCode + " " + BackendVariables.m_StoreController.products.WithID(coins3.itemStoreID).metadata.localizedPrice;
        speed.priceText.text = BackendVariables.m_StoreController.products.WithID(speed.itemStoreID).metadata.isoCurrencyCode + " " + BackendVariables.m_StoreController.products.WithID(speed.itemStoreID).metadata.localizedPrice;
        shield.priceText.text = BackendVariables.m_StoreController.products.WithID(shield.itemStoreID).metadata.isoCurrencyCode + " " + BackendVariables.m_StoreController.products.WithID(shield.itemStoreID).metadata.localizedPrice;
        removeAds.priceText.text = BackendVariables.m_StoreController.products.WithID(removeAds.itemStoreID).metadata.isoCurrencyCode + " " + BackendVariables.m_StoreController.products.WithID(removeAds.itemStoreID).metadata.localizedPrice;
        starterPack.priceText.text = BackendVariables.m_StoreController.products.WithID(starterPack.itemStoreID).metadata.isoCurrencyCode + " " + BackendVariables.m_StoreController.products.WithID(starterPack.itemStoreID).metadata.localizedPrice;

    }
    /// <summary>
    /// Clears the initializing flag and shows an error popup when the condition holds. Otherwise it
    /// starts initialization again.
    /// </summary>
    public int OnInitializeFailed(InitializationFailureReason error)
    {

        if ((++tryConnectionCounter) >= 1 || error == InitializationFailureReason.AppNotKnown || error == InitializationFailureReason.PurchasingUnavailable)
        {
            initializing = false;
            print("----------Initializing IAP Failed");

            ShowPopup("Unable to connect.\nTry again Later.");
        }
        else
        {
            InitializePurchasing();
        }
        return 0;
    }
    bool IsInitialized()
    {
        return BackendVariables.m_StoreController != null && BackendVariables.m_StoreExtensionProvider != null;
    }
    void ShowConnectingPopup()
    {
        // The state changes only from IAP_STORE, so calls made from other screens leave both the
        // state and the popup unchanged.
        if (GameState.Instance.GetState() == GameStates.IAP_STORE)
        {
            GameState.Instance.SetState(GameStates.STORE_CONNECTING_POPUP);
            connectingPopup.SetActive(true);
        }
    }
    public void ClosePopup()
    {
        // Always returns to the store screen state, whatever state was active before the popup
        // opened.
        GameState.Instance.SetState(GameStates.IAP_STORE);

        storePopup.SetActive(false);
    }

    public void CloseMenuPopup()
    {
        // Returns to whatever state preceded the menu popup, because this popup can be opened
        // outside the store screen.
        GameState.Instance.SetPreviousState();

        storeMenuPopup.SetActive(false);
    }

    void ShowPopup(string msg)
    {

        // Messages are dropped silently unless the store screen or its connecting popup is active.
        // The connecting popup is hidden first, so the two never overlap.
        if (GameState.Instance.GetState() == GameStates.IAP_STORE || GameState.Instance.GetState() == GameStates.STORE_CONNECTING_POPUP)
        {
            connectingPopup.SetActive(false);
            GameState.Instance.SetState(GameStates.STORE_POPUP);
            storePopupText.text = msg;
            storePopup.SetActive(true);
        }
    }
    /// <summary>
    /// Unlike ShowPopup, this shows regardless of the current state. It is used for starter pack
    /// results, which can arrive away from the store screen.
    /// </summary>
    internal void ShowMenuPopup(string msg) 
    {
        GameState.Instance.SetState(GameStates.STORE_MENU_POPUP);
        storeMenuPopupText.text = msg;
        storeMenuPopup.SetActive(true);
    }
    public void RestorePurchases()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ToastHelper.ShowToast("No Internet Connectivity", false);
            return;
        }
        // If the store is not ready, this only starts initialization and returns. The restore
        // itself needs another call once initialization has finished.
        if (!IsInitialized())
        {
            tryConnectionCounter = 0;
            InitializePurchasing();
            return;
        }
        ShowConnectingPopup();
        // Fetch the Apple store-specific subsystem.
        var apple = BackendVariables.m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

        // Begin the asynchronous process of restoring purchases.
        apple.RestoreTransactions((result) =>
        {
            // The callback reports only success or failure. Restored products themselves are
            // delivered through ProcessPurchase.
            if (!result)
            {
                ShowPopup("Restore Failed\nPlease try later.");
                return;
            }

            ShowPopup("Purchases Restored.");
        });
    }

    public void BuyItem(string itemStoreID)
    {
        // Without a network only a toast appears, because the store popups may not be showing.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ToastHelper.ShowToast("No Internet Connectivity", false);
            return;
        }


        try
        {
            if (IsInitialized())
            {
                print("1");
                Product product = BackendVariables.m_StoreController.products.WithID(itemStoreID);
                print("2");
                // The starter pack skips the connecting popup because its results are shown with
                // ShowMenuPopup instead.
                if (product != null && !string.Equals(product.definition.id, starterPack.itemStoreID, StringComparison.Ordinal))
                {
                    ShowConnectingPopup();
                }
                if (product == null)
                {
                    ShowPopup("Product not found.");
                }
                else if ((product.definition.type == ProductType.NonConsumable) && product.hasReceipt)
                {
                    ShowPopup("Product already purchased.");
                }
                else if (product.availableToPurchase)
                {
                    // The outcome arrives later through ProcessPurchase or OnPurchaseFailed, not
                    // as a return value.
                    BackendVariables.m_StoreController.InitiatePurchase(product);
                }
                else
                {
                    ShowPopup("Product Unavailable.\nTry again Later.");
                }
            }
            else
            {
                // When not ready, the purchase is dropped and only initialization is started. The
                // player has to tap buy again afterwards.
                ShowPopup("Initializing Store...");
                InitializePurchasing();
            }
        }
        catch (Exception e)
        {
            ShowPopup("Unknown Error. Contact Support.");
            Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
        }
    }
    void AddCoins(int val)
    {
        LevelManager.Instance.AddShells(val);
    }
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        return ProcessPurchase(e.purchasedProduct);
    }
    /// <summary>
    /// Returning Complete tells Unity IAP that the transaction is finished, so it is not delivered
    /// again.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(UnityEngine.Purchasing.Product purchasedProduct)
    {
        CompletePurchase(purchasedProduct);
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Matches the product id by exact ordinal comparison. An id that matches no item grants
    /// nothing, but still shows success and saves.
    /// </summary>
    void CompletePurchase(Product purchasedProduct)
    {
        AudioManager.Instance.PlaySound(AudioManager.Instance.purchase, 1, false);
        if (string.Equals(purchasedProduct.definition.id, coins1.itemStoreID, StringComparison.Ordinal))
        {
            AddCoins(coins1.amount);
        }
        else if (string.Equals(purchasedProduct.definition.id, coins2.itemStoreID, StringComparison.Ordinal))
        {
            AddCoins(coins2.amount);
        }
        else if (string.Equals(purchasedProduct.definition.id, coins3.itemStoreID, StringComparison.Ordinal))
        {
            AddCoins(coins3.amount);
        }
        else if (string.Equals(purchasedProduct.definition.id, removeAds.itemStoreID, StringComparison.Ordinal))
        {
            AdsManager.Instance.showAds = false;
        }
        else if (string.Equals(purchasedProduct.definition.id, speed.itemStoreID, StringComparison.Ordinal))
        {
            LevelManager.Instance.speedPowerCount += speed.amount;
            // The counter label is updated by hand here, because only the count field is changed.
            UiManager.Instance.speedCountText.text = LevelManager.Instance.speedPowerCount.ToString();
        }
        else if (string.Equals(purchasedProduct.definition.id, shield.itemStoreID, StringComparison.Ordinal))
        {
            LevelManager.Instance.shieldPowerCount += shield.amount;
            UiManager.Instance.shieldCountText.text = LevelManager.Instance.shieldPowerCount.ToString();
        }
        else if (string.Equals(purchasedProduct.definition.id, starterPack.itemStoreID, StringComparison.Ordinal))
        {
            LevelManager.Instance.shieldPowerCount += starterPackShield;
            UiManager.Instance.shieldCountText.text = LevelManager.Instance.shieldPowerCount.ToString();

            LevelManager.Instance.speedPowerCount += starterPackSpeed;
            UiManager.Instance.speedCountText.text = LevelManager.Instance.speedPowerCount.ToString();

            AddCoins(starterPackCoconuts);

            // Marks the starter pack as bought and hides its offer popup, so it is not offered
            // again.
            BackendVariables.Instance.starterPackBought = true;
            UiManager.Instance.ShowStarterPackPopup(false);
        }

        // Starter pack results go to the menu popup, and everything else goes to the store popup.
        if (string.Equals(purchasedProduct.definition.id, starterPack.itemStoreID, StringComparison.Ordinal))
        {
            ShowMenuPopup("Purchase Successful.");
        }
        else
        {
            ShowPopup("Purchase Successful.");
        }
        // Saves after every completed purchase so the grant is persisted.
        LevelManager.Instance.SaveGame();
    }
    public int OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        if (string.Equals(product.definition.id, starterPack.itemStoreID, StringComparison.Ordinal))
        {
            // A duplicate transaction runs through the same grant path as a successful purchase
            // before its message is shown.
            if (failureReason == PurchaseFailureReason.DuplicateTransaction)
            {
                ProcessPurchase(product);
                ShowMenuPopup("Purchase Restored.");
            }
            else if (failureReason == PurchaseFailureReason.PaymentDeclined)
            {
                ShowMenuPopup("Store Error: Payment Declined.");
            }
            else if (failureReason == PurchaseFailureReason.UserCancelled)
            {
                ShowMenuPopup("Transaction Cancelled by User.");
            }
            else
            {
                // Any other reason is shown by its enum name, for example "Store
                // Error:\nProductUnavailable.".
                ShowMenuPopup("Store Error:\n" + failureReason + ".");
            }
        }
        else
        {
            if (failureReason == PurchaseFailureReason.DuplicateTransaction)
            {
                ProcessPurchase(product);
                ShowPopup("Purchase Restored.");
            }
            else if (failureReason == PurchaseFailureReason.PaymentDeclined)
            {
                ShowPopup("Store Error: Payment Declined.");
            }
            else if (failureReason == PurchaseFailureReason.UserCancelled)
            {
                ShowPopup("Transaction Cancelled by User.");
            }
            else
            {
                ShowPopup("Store Error:\n" + failureReason + ".");
            }
        }

        return 0;
    }
}
