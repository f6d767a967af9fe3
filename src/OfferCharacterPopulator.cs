/*
 * Presents the featured reward of a chest offer: offer and bundle headers, duplicate count,
 * portrait, rarity, name, skills and edition badge, plus a live model or standalone spell card
 * spawned into a container. Populate resolves the collectable from the offer and hands it to
 * ShowCollectable. ShowCollectable remembers it in m_collectable, so showing the same collectable
 * again refreshes only the cheap fields and skips rebuilding the model. The click handlers and
 * OnClose drive the spawned model's animator: a click inside its bounds plays an attack, the skill
 * button plays a special, and closing plays death.
 */
using MelriLor;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class OfferCharacterPopulator : MonoBehaviour
{
    [SerializeField]
    private Image m_characterImage = null;
    [SerializeField]
    private Text m_offerHeader = null;
    [SerializeField]
    private Text m_bundleHeader = null;
    [SerializeField]
    private Transform m_monsterDisplayContainer = null;
    [SerializeField]
    private CharacterBounds m_clickableBounds = null;
    [SerializeField]
    private MonsterRarityImage m_monsterRarity = null;
    [SerializeField]
    private Image m_duplicateIcon = null;
    [SerializeField]
    private Text m_duplicateText = null;
    [SerializeField]
    private Text m_characterNameText = null;
    [SerializeField]
    private MonsterSkillsDisplay m_characterSkillDisplay = null;
    [SerializeField]
    private Text m_flavourText = null;
    [SerializeField]
    private Badge m_newBadge = null;
    [SerializeField]
    private GameObject m_limitedEditionBadge = null;
    [SerializeField]
    private Text m_limitedEditionBadgeText = null;

    
    /// <summary>
    /// Collectable currently shown; it is compared against the next one to decide whether the model
    /// must be rebuilt.
    /// </summary>
    private ICollectable m_collectable;
    /// <summary>
    /// Taken from the spawned model; the portrait click, skill and close handlers act only when it
    /// is set.
    /// </summary>
    private CharacterAnimator m_selectedCharacterAnimator;
    /// <summary>
    /// Area that must contain a click for the portrait to react; it is either the model's own
    /// bounds or the serialized fallback.
    /// </summary>
    private CharacterBounds m_activeClickableBounds;
    private StandaloneSpellCard m_standaloneSpellCard;

    /// <summary>
    /// Without an offer, no collectable is resolved, so only the duplicate text is set and
    /// ShowCollectable forgets the current collectable. With an offer, the bundle header is
    /// formatted with the translated collectable name. Example: a reward with 3 duplicates shows
    /// "x3".
    /// </summary>
    public void Populate(CharacterReward characterReward, LimitedTimeOffer offer)
    {
        ICollectable collectable = null;
        if (offer != null)
        {
            m_offerHeader.SetLocalisedText(offer.EventData.EventHeaderKey);
            collectable = ICollectableUtils.GetCollectable(offer.EventData.RewardType, characterReward.ID);
            m_bundleHeader.SetLocalisedText(offer.BundleData.BundleHeaderKey, MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(LocalisationStrings.GetCollectableName(collectable)));
        }

        if (m_duplicateText != null)
        {
            m_duplicateText.SetText(string.Format("x{0}", characterReward.Duplicates));
        }

        ShowCollectable(collectable);
    }

    public void OnDestroy()
    {
    }

    /// <summary>
    /// Silently does nothing when no display container is assigned.
    /// </summary>
    private void ShowCollectable(ICollectable collectable)
    {
        if (m_monsterDisplayContainer == null)
        {
            return;
        }

        if (m_collectable != null)
        {
            m_activeClickableBounds = null;
        }

        ICollectable oldCollectable = m_collectable;
        m_collectable = collectable;

        // A null collectable forgets the previous one but leaves the existing visuals in place.
        if (collectable == null)
        {
            return;
        }

        // The badge, portrait, rarity and duplicate icon are refreshed on every call, even for the
        // same collectable.
        m_newBadge.SetVisible(collectable.IsNew);

        CollectableVisualsManager colVisMan = ManagerCollection.Get<CollectableVisualsManager>();
        ACollectableVisualDefinition visuals = colVisMan.GetVisualsByCollectable(m_collectable);
        RarityVisualDefinition rarityVisuals = colVisMan.GetRarityByRarity(m_collectable.Rarity);

        if (m_characterImage != null)
        {
            m_characterImage.sprite = visuals.PortraitSprite;
        }

        if (m_monsterRarity != null)
        {
            m_monsterRarity.SetRarity(m_collectable.Rarity);
        }

        if (m_duplicateIcon != null)
        {
            m_duplicateIcon.SetImage(rarityVisuals.DuplicateIcon);
        }

        // For the same collectable as before, the name, skills, badge and model are already
        // correct, so the rebuild below is skipped.
        if (collectable == oldCollectable)
        {
            return;
        }

        // Visual change

        m_characterNameText.SetLocalisedText(LocalisationStrings.GetCollectableName(m_collectable));
        m_characterNameText.SetColor(rarityVisuals.NameTextColor);
        BetterOutline outline = m_characterNameText.GetComponent<BetterOutline>();
        if (outline != null)
        {
            outline.effectColor = rarityVisuals.NameTextOutlineColor;
        }

        // Each collectable kind gets its own skill setup; kinds not listed hide the skill display.
        if (m_characterSkillDisplay != null)
        {
            if (m_collectable is Defender)
            {
                m_characterSkillDisplay.Show();
                m_characterSkillDisplay.SetDefender(m_collectable as Defender);
            }
            else if (m_collectable is Trap)
            {
                m_characterSkillDisplay.Show();
                m_characterSkillDisplay.SetTrap(m_collectable as Trap);
            }
            else if (m_collectable is SpellCard)
            {
                m_characterSkillDisplay.Show();
                m_characterSkillDisplay.SetSpellCard(m_collectable as SpellCard);
            }
            else if (m_collectable is DummyPet)
            {
                m_characterSkillDisplay.Show();
                m_characterSkillDisplay.SetPet(m_collectable as DummyPet);
            }
            else
            {
                m_characterSkillDisplay.Hide();
            }
        }

        if (m_limitedEditionBadge != null)
        {
            // The badge is shown for limited-edition items and for items not yet unlocked; when
            // both apply, the limited-edition text wins. Either text is filled with the translated
            // rarity and collectable type.
            m_limitedEditionBadge.SetVisible(m_collectable.IsLimitedEdition || !m_collectable.IsUnlocked);
        }
        if (m_limitedEditionBadgeText != null)
        {
            if (m_collectable.IsLimitedEdition)
            {
                m_limitedEditionBadgeText.SetLocalisedText(LocalisationStrings.LimitedEdition,
                        MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(LocalisationStrings.GetRarity(m_collectable.Rarity)),
                        MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(LocalisationStrings.GetCollectableType(m_collectable)));
            }
            else if (!m_collectable.IsUnlocked)
            {
                m_limitedEditionBadgeText.SetLocalisedText(LocalisationStrings.EarlyAccess,
                    MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(LocalisationStrings.GetRarity(m_collectable.Rarity)),
                    MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(LocalisationStrings.GetCollectableType(m_collectable)));
            }
        }

        // Earlier models are destroyed before spawning, so the container holds only the new one.
        foreach (Transform child in m_monsterDisplayContainer.transform)
        {
            Destroy(child.gameObject);
        }

        if (m_standaloneSpellCard != null)
        {
            Destroy(m_standaloneSpellCard);
            m_standaloneSpellCard = null;
        }

        if (visuals.Template != null)
        {
            // Parented with worldPositionStays false and then zeroed, so the model sits at the
            // container's origin whatever the template's own placement.
            GameObject spawnedCharacter = Instantiate(visuals.Template);
            spawnedCharacter.transform.SetParent(m_monsterDisplayContainer, false);
            spawnedCharacter.transform.localPosition = Vector3.zero;
            m_selectedCharacterAnimator = spawnedCharacter.GetComponentInChildren<CharacterAnimator>();

            // If the character has a CharacterSpriteOffsetter, we should disable it
            CharacterSpriteOffsetter offsetter = spawnedCharacter.GetComponentInChildren<CharacterSpriteOffsetter>();
            if (offsetter != null)
            {
                offsetter.enabled = false;
            }

            // Every particle system, including inactive ones, is switched to simulate in this
            // object's space, so the effects move with the popup instead of staying behind in
            // world space.
            ParticleSystem[] particles = spawnedCharacter.GetComponentsInChildren<ParticleSystem>(true /*inactive*/);
            for (int i = 0; i < particles.Length; ++i)
            {
                ParticleSystem.MainModule mainModule = particles[i].main;
                mainModule.simulationSpace = ParticleSystemSimulationSpace.Custom;
                mainModule.customSimulationSpace = transform;
            }

            // Prefers bounds supplied by the model itself and falls back to the serialized ones.
            m_activeClickableBounds = spawnedCharacter.GetComponentInChildren<CharacterBounds>() ?? m_clickableBounds;
            CollectableVisualsManager.SortInFrontOfParent(spawnedCharacter, Layers.UI, SortingLayers.UI, 0);
        }
        else
        {
            // Check if we should use a special visualisation
            if (m_collectable is SpellCard)
            {
                // Spell cards with no model template get a standalone card, whose clicks are
                // tested against the serialized bounds.
                m_standaloneSpellCard = GameObject.Instantiate(colVisMan.StandaloneSpellCard);
                m_standaloneSpellCard.transform.SetParent(m_monsterDisplayContainer, false);
                m_standaloneSpellCard.transform.localPosition = Vector3.zero;
                m_activeClickableBounds = m_clickableBounds;
                m_standaloneSpellCard.Initialise(m_collectable as SpellCard);
                m_standaloneSpellCard.Show();
            }
        }
    }

    /// <summary>
    /// Converts the screen point into a ray from the UI camera and intersects it with the plane
    /// through the container, facing its forward axis; if the ray misses the plane, this object's
    /// position is used. The click's depth is then set to the bounds' centre, so only its x and y
    /// decide the hit.
    /// </summary>
    public void _OnPortraitInfoClicked(Vector3 screenPosition)
    {
        if (m_activeClickableBounds != null && m_selectedCharacterAnimator != null)
        {
            Vector3 clickWorldPos = transform.position;
            Camera uiCamera = Cameras.Instance.UICamera;
            screenPosition = new Vector3(screenPosition.x, screenPosition.y, uiCamera.nearClipPlane);
            Ray ray = uiCamera.ScreenPointToRay(screenPosition);

            Plane worldPlane = new Plane(m_monsterDisplayContainer.forward, m_monsterDisplayContainer.position);
            float cameraDistance;
            if (worldPlane.Raycast(ray, out cameraDistance))
            {
                clickWorldPos = ray.GetPoint(cameraDistance);
            }

            Bounds bounds = m_activeClickableBounds.GetBounds();
            Vector3 adjustedClickPos = clickWorldPos;
            adjustedClickPos.z = bounds.center.z;
            if (bounds.Contains(adjustedClickPos))
            {
                // Attack and trigger are not restarted while either animation is already playing,
                // which also keeps the attack sounds from stacking.
                if ((!(m_selectedCharacterAnimator.IsCurrentState("Attack")) &&
                    (!(m_selectedCharacterAnimator.IsCurrentState("Trigger")))))
                {
                    m_selectedCharacterAnimator.Attack();
                    m_selectedCharacterAnimator.Trigger();
                    ManagerCollection.Get<CharacterSoundManager>().PlayAttackSoundForCollectable(m_collectable);
                    ManagerCollection.Get<CollectionSoundManager>().PlayAttackSoundForCollectable(m_collectable, true);
                }
            }
        }
    }

    /// <summary>
    /// Plays the special animation on the spawned model, if there is one.
    /// </summary>
    public void _OnActiveSkillClicked()
    {
        if (m_selectedCharacterAnimator != null)
        {
            m_selectedCharacterAnimator.Special();
        }
    }

    /// <summary>
    /// Plays the model's death animation when the popup closes.
    /// </summary>
    public void OnClose()
    {
        if (m_selectedCharacterAnimator != null)
        {
            m_selectedCharacterAnimator.Death();
        }
    }
}
