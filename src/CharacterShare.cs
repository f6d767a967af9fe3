/*
 * Fills a share card for one defender. Populate resolves the localised name and uses it as a
 * parameter in a randomly chosen message. It fills the frame display and the optional frame
 * populator, sets the store badges, then calls CreateVisual. CreateVisual spawns the character
 * model under the container and freezes its animator on a chosen pose. m_character must be set
 * before CreateVisual, which reads its definition ID. OnEnable triggers the "Share" animator
 * state, and OnClicked plays an attack with sounds when one isn't already running.
 */
using MelriLor.UI;
using UnityEngine;


public class CharacterShare : ShareObject
{
    [SerializeField]
    private MonsterFrameDisplay m_display;
    [SerializeField]
    private CollectableFramePopulator m_framePopulator;

    [SerializeField]
    private CharacterBounds m_characterBounds;
    [SerializeField]
    private Transform m_characterContainer;


    [SerializeField]
    private GameObject m_appleBadge;
    [SerializeField]
    private GameObject m_googleBadge;

    private CharacterAnimator m_characterAnimator;

    private Defender m_character;

    public void Populate(Defender character, int animNameHash, float animNormalisedTime)
    {
        m_character = character;
        // Stored so the base Rarity property can report it, for example to tint the share popup.
        m_objectRarity = character.Rarity;

        MelriLor.Localisation.Localisation localisation = MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance;
        string name = localisation.TranslateWithParameter(LocalisationStrings.GetCharacterName(m_character.Definition.ID));

        m_message = localisation.TranslateWithParameter(RandomMessageKey, name);
        m_title = localisation.Translate(m_titleKey);

        m_display.SetDefender(m_character);

        if (m_framePopulator != null)
        {
            m_framePopulator.Populate(character);
        }
        
        // Set shared by pack
        if (m_appleBadge != null
            && m_googleBadge != null)
        {
            // Runs only when both badges are assigned; it hides the Apple badge and shows the
            // Google one.
            m_appleBadge.SetActive(false);
            m_googleBadge.SetActive(true);
        }
        
        // Create and manage character visuals
        CreateVisual(animNameHash, animNormalisedTime);
    }

    protected override void CreateVisual(int animNameHash, float normalisedAnimationTime)
    {
        CharacterVisualDefinition visualDefinition = ManagerCollection.Get<CharacterManager>().FindVisualsFromID(m_character.Definition.ID);
        GameObject characterInstance = GameObject.Instantiate(visualDefinition.Template);

        if (characterInstance == null)
        {
            return;
        }

        // SetParent below is called with worldPositionStays false, so this zero local position is
        // kept and the model sits at the container's origin.
        characterInstance.transform.localPosition = Vector3.zero;
        characterInstance.transform.SetParent(m_characterContainer, false);
        m_characterContainer.gameObject.SetActive(true);

        CharacterSpriteOffsetter offsetter = characterInstance.GetComponentInChildren<CharacterSpriteOffsetter>();
        offsetter.enabled = false;

        // The instance is sorted on the UI sorting layer using the sharing canvas's order, so it
        // draws relative to that canvas.
        int sortingOrder = ManagerCollection.Get<DKCShareManager>().SharingCanvas.sortingOrder;

        CollectableVisualsManager.SortInFront(characterInstance, Layers.SubVisual, SortingLayers.UI, sortingOrder);

        // Kept for OnClicked, which checks and drives attacks through it.
        m_characterAnimator = characterInstance.GetComponentInChildren<CharacterVisualComponents>().Animator;

        Animator animator = characterInstance.GetComponentInChildren<Animator>();
        if (animator) 
        {
            // A zero hash starts at time 0 instead of the given normalised time; for example, hash
            // 0 with time 0.5 still starts at 0.
            if(animNameHash != 0)
                animator.Play(animNameHash, 0, normalisedAnimationTime);
            else
                animator.Play(animNameHash, 0, 0);

            // With the animator disabled, it no longer advances past the pose just set.
            animator.enabled = false;

            // Need to stop playback after we set the normalisedAnimation - otherwise it will play the animation at a weird point when the renderTexture renders
            animator.speed = 0;
            animator.StopPlayback();
        }
    }

    void OnEnable()
    {
        Animator characterAnimator = GetComponentInChildren<Animator>();
        if(characterAnimator != null)
            characterAnimator.SetTrigger("Share");
    }

    public override void OnClicked()
    {
        // Skipped while Attack is the current state, so repeated clicks don't restart the attack
        // or stack sounds.
        if (!m_characterAnimator.IsCurrentState("Attack"))
        {
            m_characterAnimator.Attack();
            ManagerCollection.Get<CharacterSoundManager>().PlayAttackSound(m_character);
            ManagerCollection.Get<CollectionSoundManager>().PlayPokeSound(m_character, CollectionAudioKey.Attack, true);
        }
    }
}
