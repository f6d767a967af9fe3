/*
 * Looks up visual definitions for collectables in serialized databases, choosing the database by
 * the object's runtime type and the entry by its string id. It also moves GameObject hierarchies
 * onto a new layer so they draw over the current popup or section canvas. The lookups use type
 * tests in order and return null for any other type. SortInFront and SortInFrontOfParent only work
 * out a sorting-order offset from a canvas and pass it to ChangeTagSortingLayer, which applies it
 * to the object and each of its descendants.
 */
using UnityEngine;
using UnityEngine.Rendering;

/*!
* @brief 	Visuals manager. The Singleton object containing all inventory visual definitions.
*
* Primary interface for any class wanting to access these definitions.
*
*/
public class CollectableVisualsManager : MonoBehaviour
{
    #region Visual Asset References
    [SerializeField] private CharacterVisualDatabase m_characterVisuals;
    [SerializeField] private SpellCardVisualDatabase m_spellCardVisuals;
    [SerializeField] private TrapVisualDatabase m_trapCardVisuals;
    [SerializeField] private PetVisualDatabase m_petVisuals;
    [SerializeField] private RarityVisualCollection m_rarityVisuals;
    [SerializeField] private StandaloneSpellCard m_standaloneSpellCard;
    #endregion

    #region Public Properties
    public StandaloneSpellCard StandaloneSpellCard {
        get { return m_standaloneSpellCard; }
    }
    #endregion

    #region Public Methods
    /*!
    * Returns the visual definition for the collectable's id.
    *
    * Returns NULL if the collectable type is not handled.
    */
    public ACollectableVisualDefinition GetVisualsByCollectable(ICollectable collectable)
    {
        // The type tests run in this order, so an object that passes more than one test uses the
        // first matching database.
        if (collectable is Defender)
        {
            return m_characterVisuals.GetDefinitionByStringId(collectable.Id);
        }
        else if (collectable is SpellCard)
        {
            return m_spellCardVisuals.GetDefinitionByStringId(collectable.Id);
        }
        else if (collectable is Trap)
        {
            return m_trapCardVisuals.GetDefinitionByStringId(collectable.Id);
        }
        else if (collectable is DummyPet)
        {
            return m_petVisuals.GetDefinitionByStringId(collectable.Id);
        }
        else
        {
            return null;
        }
    }

    /*!
    * Returns the visual definition of a character, spell card or trap (depending on type you cast to).
    *
    * Returns NULL if the collectable type is not handled.
    */
    public T GetVisualsByCollectable <T>(ICollectable collectable) where T : ACollectableVisualDefinition
    {
        // Unlike the non-generic overload, this one does not test for DummyPet, so a pet falls
        // through to null. A definition that is not a T also gives null through the as cast.
        if (collectable is Defender)
        {
            return m_characterVisuals.GetDefinitionByStringId(collectable.Id) as T;
        }
        else if (collectable is SpellCard)
        {
            return m_spellCardVisuals.GetDefinitionByStringId(collectable.Id) as T;
        }
        else if (collectable is Trap)
        {
            return m_trapCardVisuals.GetDefinitionByStringId(collectable.Id) as T;
        }
        else
        {
            return null;
        }
    }

    public RarityVisualDefinition GetRarityByRarity(Rarity rarity)
    {
        return m_rarityVisuals.GetVisualDefintionByRarity(rarity);
    }
    #endregion

    #region Layering Visuals
    public static void SortInFront(GameObject o, Layers newLayer, SortingLayers newSortingLayer, int sortingOrderOffset = 0)
    {
        var sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        // An open popup is preferred over the current section. Example: a popup canvas with order
        // 10 and an offset of 2 gives 2 + 10 + 1 = 13, which is added to each renderer.
        var popup = sceneManager.CurrentPopup ?? sceneManager.CurrentSection;
        if (popup != null)
        {
            sortingOrderOffset += popup.PopupCanvas.sortingOrder + 1;
        }

        ChangeTagSortingLayer(o, newLayer, newSortingLayer, sortingOrderOffset);
    }

    public static void SortInFrontOfParent(GameObject o, Layers newLayer, SortingLayers newSortingLayer, int sortingOrderOffset = 0)
    {
        var sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        // GetComponentInParent also checks the object itself, so a Canvas on o is used before any
        // ancestor's. The popup canvas and then the section canvas are the fallbacks.
        var parentCanvas = o.GetComponentInParent<Canvas>();
        if (parentCanvas == null)
        {
            parentCanvas = sceneManager.CurrentPopup != null ? sceneManager.CurrentPopup.PopupCanvas : null;
        }
        if (parentCanvas == null)
        {
            parentCanvas = sceneManager.CurrentSection != null ? sceneManager.CurrentSection.PopupCanvas : null;
        }
        if (parentCanvas != null)
        {
            sortingOrderOffset += parentCanvas.sortingOrder + 1;
        }

        ChangeTagSortingLayer(o, newLayer, newSortingLayer, sortingOrderOffset);
    }

    private static void ChangeTagSortingLayer(GameObject o, Layers layer, SortingLayers sortingLayer, int sortingLayerValue)
    {
        // The numeric value of the layer enum becomes the GameObject layer, and each sorting layer
        // is set by the name of the enum member.
        o.layer = (int)layer;

        var spriteRenderer = o.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.sortingLayerName = sortingLayer.ToString();
            // The offset is added to each existing order rather than replacing it. Relative order
            // among the children is kept, and calling this twice shifts the order twice.
            spriteRenderer.sortingOrder += sortingLayerValue;
        }

        var particleRenderer = o.GetComponent<ParticleSystemRenderer>();
        if (particleRenderer != null)
        {
            particleRenderer.sortingLayerName = sortingLayer.ToString();
            particleRenderer.sortingOrder += sortingLayerValue;
        }

        var sortingGroup = o.GetComponent<SortingGroup>();
        if (sortingGroup != null)
        {
            sortingGroup.sortingLayerName = sortingLayer.ToString();
            sortingGroup.sortingOrder += sortingLayerValue;
        }

        // The recursion uses the same offset across the whole hierarchy, so a SortingGroup and the
        // renderers under it are both shifted.
        foreach (Transform childTransform in o.transform)
        {
            ChangeTagSortingLayer(childTransform.gameObject, layer, sortingLayer, sortingLayerValue);
        }
    }
    #endregion
}
