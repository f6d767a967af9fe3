/*
 * Holds an offer visual's ID, tags and prefab resource, and Template loads the prefab again on
 * each read.
 */
using UnityEngine;

[System.Serializable]
public class OfferVisualDefinition : DatabaseDefinition
{
    [SerializeField] private string m_id;
    [SerializeField] private ResourcesObject m_prefabResource;
    [SerializeField, EnumFlags] private OfferVisualTag m_tags;

    override public string ID
    {
        get { return m_id; }
    }

    public GameObject Template
    {
        get 
        {
            // An invalid resource only logs a warning: the load below still runs, so callers must
            // handle whatever LoadAs returns.
            if (!m_prefabResource.IsValid())
            {
                DKCLog.Warning("Missing visual prefab for visual definition {0}", m_id);
            }
            return m_prefabResource.LoadAs<GameObject>(true);
        }
    }

    public OfferVisualTag Tags
    {
        get { return m_tags; }
    }
}
