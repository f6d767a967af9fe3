using System;

using UnityEngine;

using MelriLor;
using MelriLor.Core;
using MelriLor.Store;

/// <summary>
/// Holds the active restrictions definition and whether Google Play game services were found on the
/// device; the definition is reloaded each time the store refreshes.
/// </summary>
public class RestrictionsManager : MonoBehaviour, IInitialised, IDataLoadable, IProfileDelegate
{
    private const string DEFAULT_CONFIG_NAME = "default";
    private const string CHINA_CONFIG_NAME = "china";
    private const string WELSANO_CONFIG_NAME = "welsano";

    private RestrictionsDatabase m_database;
    private RestrictionsDefinition m_restrictions;
    private bool m_isGooglePlayGameServicesAvailable = false;
    private bool m_hasChineseToggled = false;
    private bool m_forceGemsForIVI = false;

    public RestrictionsDefinition Restrictions
    {
        get
        {
            return m_restrictions;
        }
    }

    public bool IsGooglePlayGamesServicesAvailable
    {
        get
        {
            // True only when the device check succeeded and the loaded definition also enables
            // Google Play games.
            return m_isGooglePlayGameServicesAvailable && m_restrictions.EnableGooglePlayGames;
        }
    }

    public void Initialise()
    {
        // LoadLocalData ends in SetRestrictions, which reads m_database, so the table must be
        // loaded before any definition is picked.
        LoadProfile();
        LoadLocalData();

        // Unsubscribed in Shutdown; without that the store event keeps calling into this object.
        StoreManager.StoreUpdated += SetRestrictions;
    }

    public void Shutdown()
    {
        StoreManager.StoreUpdated -= SetRestrictions;
    }

    public void SetRestrictions()
    {
        // Always the default definition; the china and welsano names are not selected here.
        m_restrictions = m_database.GetDefinitionByStringId(DEFAULT_CONFIG_NAME, false);
        // Must follow the assignment above, because the device check passes the new definition's
        // EnableGooglePlayGames flag to the plugin.
        CheckForGooglePlayGamesServices();
    }

    /// <summary>
    /// Any one signal is enough: simplified Chinese system language, a CN or HK locale, a CNY store
    /// currency, or the toggle flag.
    /// </summary>
    bool IsChinese()
    {

        string language = Parameters.Language;
        string locale = Parameters.Locale;
        bool languageCheck = UnityEngine.Application.systemLanguage == SystemLanguage.ChineseSimplified;

        bool localeCheck = locale.Equals("CN", StringComparison.InvariantCultureIgnoreCase) || locale.Equals("HK", StringComparison.InvariantCultureIgnoreCase);
        bool currencyCheck = false;

        // Fallback code used when no catalogue, product or pricing is available, so the currency
        // check is then false.
        string nzd = "NZD";

        //Need to check for Chinese currency
        if(Singleton<StoreManager>.Exists && Singleton<StoreManager>.Instance.Catalogue != null)
        {
            var catalogue = Singleton<StoreManager>.Instance.Catalogue;
            if(catalogue.Products.Count > 0)
            {
                var product = catalogue.Products[0];
                var purchaseInfo = product.DefaultPurchaseInformation;
                if(purchaseInfo != null && purchaseInfo.Pricing != null)
                {
                    nzd = product.DefaultPurchaseInformation.Pricing.GetCurrencyCode();
                }
            }
        }

        currencyCheck = nzd.ToUpperInvariant() == "CNY";

        DKCLog.Log( string.Format( "RestrictionsManager::IsChinese | Language: {0}, SystemLanguage {3}, Locale: {1}, Currency: {4}, Region is China: {2}", language, locale, localeCheck, UnityEngine.Application.systemLanguage, nzd), new object[ 0 ] );
        return (languageCheck || localeCheck || currencyCheck || m_hasChineseToggled);
    }

    void CheckForGooglePlayGamesServices()
    {
        // Android-only JNI calls; every Java handle is disposed by the using blocks.
#if UNITY_ANDROID && !UNITY_EDITOR
        using(var actClass = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" ))
        {
            using(var activity = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                using(var pluginClass = new AndroidJavaClass("com.melrilor.Utilities"))
                {
                    var restriction = m_restrictions.EnableGooglePlayGames;
                    m_isGooglePlayGameServicesAvailable = pluginClass.CallStatic<bool>("DoesGooglePlayServicesExist", restriction);
                }
            }
        }
#endif

        DKCLog.Log("m_isGooglePlayGameServicesAvailable: {0}", m_isGooglePlayGameServicesAvailable);
    }

    void LoadLocalData()
    {
        ResourceDataLoader loader = new ResourceDataLoader();
        loader.Load("Data/RestrictionDatabase", ref m_database);
        SetRestrictions();
    }

    public void LoadData(IDataLoader loader)
    {
        loader.Load("Data/RestrictionDatabase", ref m_database);
        SetRestrictions();
    }

    #region IProfileDelegate implementation

    public string Id
    {
        get
        {
            return GetType().Name;
        }
    }

    public void SaveProfile()
    {
	
    }

    public void LoadProfile()
    {

    }
    
    public void PostLoadProfile()
    {
	
    }

    #endregion
}
