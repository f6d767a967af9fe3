/*
 * Keeps one LimitedTimeOfferDisplay per offer returned by GetTodaysOffers, reusing a growing pool
 * of displays by index and cloning an empty template built in Start. Each refresh runs once in
 * Start and again on every OnOffersUpdated. On each refresh, every display's old visuals are
 * destroyed and new ones are instantiated from the offer's icon definition or from the default
 * template. Displays beyond the current offer count are hidden and kept for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class LimitedTimeOfferDisplaySpawner : MonoBehaviour 
{
    [SerializeField]
    private Transform m_updaterContainer;

    [SerializeField]
    private GameObject m_defaultIconVisualsTemplate;

    [SerializeField]
    private Transform m_visualsContainer;

    [SerializeField]
    private OfferVisualCollection m_iconCollection;

    private LimitedTimeOfferDisplay m_updaterTemplate;

    private LimitedTimeOfferManager m_offerManager;

    private List<LimitedTimeOfferDisplay> m_updaters = new List<LimitedTimeOfferDisplay>();

    private void Start()
    {
        m_offerManager = ManagerCollection.Get<LimitedTimeOfferManager>();
        // An empty object holding only a LimitedTimeOfferDisplay serves as the prototype that
        // RefreshOffers clones.
        var container = new GameObject("LTO Updater Template");
        container.transform.SetParent(transform, false);
        m_updaterTemplate = container.AddComponent<LimitedTimeOfferDisplay>();

        RefreshOffers();

        // Subscribed after the first refresh; OnDestroy removes it only when Start obtained a
        // manager.
        m_offerManager.OnOffersUpdated += RefreshOffers;
    }

    private void OnDestroy()
    {
        if (m_offerManager != null)
        {
            m_offerManager.OnOffersUpdated -= RefreshOffers;
        }
    }

    private void RefreshOffers()
    {
        if (m_offerManager == null)
        {
            return;
        }

        var lifetimeManager = ManagerCollection.Get<LimitedTimeOfferManager>();

        bool firstTimeOfferExpired = lifetimeManager.IsFirstTimeOfferExpired();

        var offers = m_offerManager.GetTodaysOffers();

        int updatersUsed = 0;
        for (int updaterIndex = 0; updaterIndex < offers.Count; updaterIndex++)
        {
            LimitedTimeOfferDisplay updater = null;
            LimitedTimeOfferDisplayVisuals visuals = null;

            var offer = offers[updaterIndex];

            updatersUsed++;

            // Displays are matched to offers by index: with 3 pooled displays and 2 offers,
            // indices 0 and 1 are reused and index 2 is hidden by the loop at the end.
            if (updaterIndex < m_updaters.Count)
            {
                updater = m_updaters[updaterIndex];
            }
            else
            {
                updater = Instantiate(m_updaterTemplate, m_updaterContainer);
                m_updaters.Add(updater);
            }

            if (offer.BundleData != null)
            {
                string iconID = null;
                // The bundle's icon ID wins, and the event's icon ID is the fallback.
                if (!string.IsNullOrEmpty(offer.BundleData.IconID))
                {
                    iconID = offer.BundleData.IconID;
                }
                else if (!string.IsNullOrEmpty(offer.EventData.IconID))
                {
                    iconID = offer.EventData.IconID;
                }

                OfferVisualDefinition iconTemplate = null;

                if (iconID != null)
                {
                    iconTemplate = m_iconCollection.GetDefinitionByStringId(iconID);
                }

                // A definition whose Template is null leaves visuals null, so the display is
                // disabled and an error is logged; having no definition at all, including having
                // no icon ID, falls back to the default template.
                if (iconTemplate != null)
                {
                    var iconTemplateObject = iconTemplate.Template;
                    if (iconTemplateObject != null)
                    {
                        var visualsObject = Instantiate(iconTemplateObject, m_visualsContainer);
                        visuals = visualsObject.GetComponent<LimitedTimeOfferDisplayVisuals>();
                    }
                }
                else
                {
                    // Default to basic template
                    var iconTemplateObject = m_defaultIconVisualsTemplate;

                    var visualsObject = Instantiate(iconTemplateObject, m_visualsContainer);
                    visuals = visualsObject.GetComponent<LimitedTimeOfferDisplayVisuals>();
                }
            }

            // Old visuals are destroyed on every refresh, even when the same offer stays at this
            // index.
            if (updater.Visuals != null)
            {
                Destroy(updater.Visuals.gameObject);
            }

            // Offers without BundleData also reach here with no visuals and are disabled.
            if (visuals != null)
            {
                updater.Visuals = visuals;
                updater.Populate(offer);
                updater.gameObject.SetActive(true);
            }
            else
            {
                updater.gameObject.SetActive(false);
                DKCLog.Error("Missing visuals for offer with product ID: " + offer.ProductId);
            }
        }

        // updatersUsed equals offers.Count here; surplus displays lose their visuals but stay in
        // the pool.
        for (int ii = updatersUsed; ii < m_updaters.Count; ++ii)
        {
            var updater = m_updaters[ii];
            if (updater.Visuals != null)
            {
                Destroy(updater.Visuals.gameObject);
            }
            updater.gameObject.SetActive(false);
        }
    }
}
