/*
 * Loads the visuals for a prestige sequence. Load picks a definition by type, or a random one from
 * the prestige manager's visual database when the type is Unknown or has no definition. It then
 * instantiates the sequence, barb and scroll-top prefabs under their containers and sets the two
 * scroll sprites. It runs once; later calls return early. Awake caches the database used for typed
 * lookups, so it must run before Load.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrestigeSequenceLoader : MonoBehaviour
{
    [SerializeField] Transform m_sequenceContainer;
    [SerializeField] Transform m_bartContainer;
    [SerializeField] Transform m_scrollTopContainer;
    [SerializeField] Image m_scrollImage;
    [SerializeField] Image m_scrollStampedImage;

    PrestigeVisualDatabase m_database;

    PrestigeVisualDefinition m_currentPrestige;
    bool                     m_loaded;

    public PrestigeVisualDefinition CurrentPrestige => m_currentPrestige;

    void Awake()
    {
        m_database = ManagerCollection.Get<PrestigeManager>().VisualDatabase;
    }

    public void UnLoad()
    {

    }

    public void Load(PrestigeType type = PrestigeType.Unknown)
    {
        // m_loaded is never cleared here, so a second Load with a different type keeps the first
        // prestige.
        if (m_loaded)
        {
            return;
        }

        m_currentPrestige = GetPrestige(type);

        InstantiateResourceObject(m_currentPrestige.SequenceResource, m_sequenceContainer);
        InstantiateResourceObject(m_currentPrestige.BarbResource, m_bartContainer);
        InstantiateResourceObject(m_currentPrestige.ScrollTopResource, m_scrollTopContainer);

        m_scrollImage.SetImage(m_currentPrestige.ScrollSprite);
        m_scrollStampedImage.SetImage(m_currentPrestige.ScrollStampedSprite);

        m_loaded = true;
    }

    PrestigeVisualDefinition GetPrestige(PrestigeType type)
    {
        PrestigeVisualDefinition prestige = null;
        
        // Unknown skips the typed lookup and goes straight to the random fallback.
        if (type != PrestigeType.Unknown)
        {
            prestige = m_database.GetDefinition(type);
        }

        // Reached both for Unknown and for a type the database returns no definition for.
        if (prestige == null)
        {
            prestige = ManagerCollection.Get<PrestigeManager>().VisualDatabase.GetRandomDefinition();
        }

        return prestige;
    }

    GameObject InstantiateResourceObject(ResourcesObject resource, Transform parent)
    {
        // A resource that fails to load is logged and returns null; Load carries on with the
        // remaining resources and sprites.
        GameObject loadedObject = resource.LoadAs<GameObject>();

        if (loadedObject == null)
        {
            DKCLog.Debug("loadedObject is null");
            return null;
        }

        // Passing false for worldPositionStays keeps the prefab's local transform under the
        // parent. Renaming the instance drops the "(Clone)" suffix that Unity adds.
        GameObject instance = Instantiate(loadedObject, parent, false);
        instance.name = loadedObject.name;
        return instance;
    }

    public bool IsLoaded()
    {
        return m_loaded;
    }
}
