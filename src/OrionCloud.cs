using System.Collections.Generic;
using System.Globalization;
using LORDAVIO.AppUpdates.API;
using LORDAVIO.Cloud.API;
using UnityEngine;

/// <summary>
/// The game's link to the cloud: save sync, store products, user attributes and the email
/// account. One lives for the whole game; a copy found in a later scene removes itself.
/// </summary>
public class OrionCloud : MonoBehaviour
{
    private const string SYNC_DATA_TYPE = "orion_sync";
    private const string PREF_AMOUNT_SPENT = "_orion_amount_spent";
    private const string PREF_LINKED_EMAIL = "_orion_linked_email";

    /// <summary>
    /// Null until LoadProducts succeeds.
    /// </summary>
    public List<CloudIapProduct> products;

    private bool _loadingProducts = false;
    private long _restoredTimestamp = 0;
    private static OrionCloud _instance;

    void Awake()
    {
        if (_instance && _instance != this)
        {
            // Deactivated first, so FindObjectOfType no longer finds the copy this frame.
            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        cxCloud.Authenticate();
    }

    /// <summary>
    /// Runs call once authenticated; a failed authentication goes to failed.
    /// </summary>
    private void Authenticated(System.Action call, System.Action<CloudResult> failed)
    {
        cxCloud.Authenticate(result => call(), failed);
    }

    /// <summary>
    /// Stores the bundle unless the server holds a newer one (by timestamp), which is answered as
    /// a restore instead. A restored save counts as this phone's own from then on, as its cache
    /// is stamped with this device's clock. forceClientOverride stores the bundle whatever the
    /// server holds.
    /// </summary>
    public void Sync(SmartphoneOS.SYNC_DATA_BUNDLE bundle, System.Action<SmartphoneOS.SYNC_RESULT> completed, bool forceClientOverride)
    {
        if (cxAppUpdates.latestUpdateStatus == UpdateStatus.UpdateRequired)
        {
            completed(SyncResult(SmartphoneOS.SyncStatus.SyncVersionError, bundle));
            return;
        }

        System.Action<CloudResult> failed = error => completed(SyncResult(SmartphoneOS.SyncStatus.SyncError, bundle));
        Authenticated(() => cxCloud.GetUserSingeltonData(SYNC_DATA_TYPE, server =>
        {
            // An empty result means the server holds no save yet.
            if (!forceClientOverride && !string.IsNullOrEmpty(server.result))
            {
                SmartphoneOS.SYNC_DATA_BUNDLE serverBundle = new SmartphoneOS.SYNC_DATA_BUNDLE();
                serverBundle.ImportJson(server.result);
                if (serverBundle.timestamp > bundle.timestamp && serverBundle.timestamp != _restoredTimestamp)
                {
                    _restoredTimestamp = serverBundle.timestamp;
                    completed(SyncResult(SmartphoneOS.SyncStatus.SyncServerRestore, serverBundle));
                    return;
                }
            }
            cxCloud.UpdateUserSingeltonData(SYNC_DATA_TYPE, bundle.ExportJson(),
                stored => completed(SyncResult(SmartphoneOS.SyncStatus.SyncCommit, bundle)), failed);
        }, failed), failed);
    }

    private SmartphoneOS.SYNC_RESULT SyncResult(SmartphoneOS.SyncStatus status, SmartphoneOS.SYNC_DATA_BUNDLE bundle)
    {
        return new SmartphoneOS.SYNC_RESULT() { status = status, bundle = bundle };
    }

    public void LoadProducts(System.Action succeeded, System.Action<CloudResult> failed)
    {
        _loadingProducts = true;
        System.Action<CloudResult> loadFailed = error =>
        {
            _loadingProducts = false;
            if (failed != null) failed(error);
        };
        Authenticated(() => cxCloud.GetIapProducts(result =>
        {
            products = result.products;
            _loadingProducts = false;
            if (succeeded != null) succeeded();
        }, loadFailed), loadFailed);
    }

    public bool IsLoadingProducts()
    {
        return _loadingProducts;
    }

    public CloudIapProduct GetLoadedProduct(string productId)
    {
        if (products != null)
        {
            foreach (CloudIapProduct product in products)
            {
                if (product.productId == productId) return product;
            }
        }
        return null;
    }

    /// <summary>
    /// A verified purchase adds its price to the amount spent before succeeded is called.
    /// </summary>
    public void PurchaseProduct(CloudIapProduct product, System.Action<CloudIapProduct> succeeded, System.Action<CloudResult> failed)
    {
        Authenticated(() => cxCloud.PurchaseProduct(product, p =>
        {
            PlayerPrefs.SetString(PREF_AMOUNT_SPENT, (GetAmountSpent() + p.price).ToString(CultureInfo.InvariantCulture));
            PlayerPrefs.Save();
            if (succeeded != null) succeeded(p);
        }, failed), failed);
    }

    /// <summary>
    /// The total price of all purchases on this device, kept in PlayerPrefs.
    /// </summary>
    public decimal GetAmountSpent()
    {
        decimal spent;
        decimal.TryParse(PlayerPrefs.GetString(PREF_AMOUNT_SPENT), NumberStyles.Number, CultureInfo.InvariantCulture, out spent);
        return spent;
    }

    public void GetUserAttributes(System.Action<Dictionary<string, string>> succeeded, System.Action<CloudResult> failed)
    {
        Authenticated(() => cxCloud.GetUserAttributes(result => succeeded(result.keyPairs), failed), failed);
    }

    public void UpdateUserAttribute(string name, string value, System.Action succeeded, System.Action<CloudResult> failed)
    {
        Authenticated(() => cxCloud.UpdateUserAttribute(name, value, result => succeeded(), failed), failed);
    }

    public void LinkEmailAccount(string email, string password, System.Action succeeded, System.Action<CloudResult> failed)
    {
        AccountEmailPassword account = new AccountEmailPassword();
        account.SetCredentials(email, password);
        Authenticated(() => cxCloud.LinkAccount(account, result =>
        {
            CacheLinkedEmailAccount(email);
            succeeded();
        }, failed), failed);
    }

    /// <summary>
    /// Signs in to the email account's profile. The local save is dropped without a server
    /// reset, so the next start restores the account's save from the server.
    /// </summary>
    public void RestoreEmailAccount(string email, string password, System.Action succeeded, System.Action<CloudResult> failed)
    {
        AccountEmailPassword account = new AccountEmailPassword();
        account.SetCredentials(email, password);
        Authenticated(() => cxCloud.RestoreAccount(account, result =>
        {
            CacheLinkedEmailAccount(email);
            SmartphoneOS.ClearStorage(false);
            succeeded();
        }, failed), failed);
    }

    public void ResetPasswordEmailAccount(string email, System.Action succeeded, System.Action<CloudResult> failed)
    {
        Authenticated(() => new AccountEmailPassword().ResetPassword(email, succeeded, failed), failed);
    }

    public string GetCachedLinkedEmailAccount()
    {
        return PlayerPrefs.GetString(PREF_LINKED_EMAIL);
    }

    private void CacheLinkedEmailAccount(string email)
    {
        PlayerPrefs.SetString(PREF_LINKED_EMAIL, email);
        PlayerPrefs.Save();
    }
}
