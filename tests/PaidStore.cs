using System.Linq;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

/// <summary>
/// A store for the tests alone: it holds the game's products and reports each purchase as paid, or
/// as failed for the reason set.
/// </summary>
sealed class PaidStore : IStoreController, IExtensionProvider
{
    internal PurchaseFailureReason? failWith;

    PaidStore()
    {
        IAPManager iap = IAPManager.Instance;
        products = new ProductCollection(new[] { iap.coins1, iap.coins2, iap.coins3, iap.speed, iap.shield, iap.removeAds, iap.starterPack }
            .Select(item => new Product(new ProductDefinition(item.itemStoreID, item == iap.removeAds ? ProductType.NonConsumable : ProductType.Consumable), new ProductMetadata("EUR", 1.09m))));
    }

    public ProductCollection products { get; }

    public void InitiatePurchase(Product product)
    {
        IStoreListener listener = BackendVariables.Instance;
        if (failWith == null) listener.ProcessPurchase(new PurchaseEventArgs(product));
        else listener.OnPurchaseFailed(product, failWith.Value);
    }

    public T GetExtension<T>() where T : IStoreExtension { return default(T); }

    /// <summary>Hands the store to the game as the billing service's initialisation does.</summary>
    internal static PaidStore Open()
    {
        var store = new PaidStore();
        ((IStoreListener)BackendVariables.Instance).OnInitialized(store, store);
        return store;
    }
}
