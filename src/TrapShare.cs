/*
 * Populate fills the share card from one trap: it stores the trap and its rarity, builds the
 * translated title and a message naming the trap, sets the frame and frame populator, then calls
 * CreateVisual. CreateVisual instantiates the trap's template under the container, sorts it in
 * front of the sharing canvas and freezes its animator on the given pose. OnClicked uses the
 * animator that CreateVisual stored, so Populate must run before any click.
 */
using UnityEngine;

/// <summary>
/// Share card of a trap: its frame and its model, posed as it was on screen.
/// </summary>
public class TrapShare : ShareObject
{
    [SerializeField]
    private TrapFrameDisplay m_frameDisplay;
    [SerializeField]
    private CollectableFramePopulator m_framePopulator;

    [SerializeField]
    private Transform m_trapContainer;

    private CharacterAnimator m_trapAnimator;

    private Trap m_trap;

    public void Populate(Trap trap, int animNameHash, float animNormalisedTime)
    {
        m_trap = trap;
        m_objectRarity = trap.Rarity;

        MelriLor.Localisation.Localisation localisation = MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance;
        string name = localisation.Translate(LocalisationStrings.GetTrapName(m_trap.Definition.ID));

        // The trap name fills the parameter of a randomly chosen message key.
        m_message = localisation.TranslateWithParameter(RandomMessageKey, name);
        m_title = localisation.Translate(m_titleKey);

        // Passing the trap's own level with isLevelUp false makes SetTrap refresh the frame text
        // and portrait straight away.
        m_frameDisplay.SetTrap(m_trap, m_trap.Level);

        if (m_framePopulator != null)
        {
            m_framePopulator.Populate(trap);
        }

        CreateVisual(animNameHash, animNormalisedTime);
    }

    protected override void CreateVisual(int animNameHash, float normalisedAnimationTime)
    {
        GameObject trapInstance = GameObject.Instantiate(m_trap.Visuals.Template);

        if (trapInstance == null)
        {
            return;
        }

        trapInstance.transform.localPosition = Vector3.zero;
        // With worldPositionStays false the zeroed local position is kept relative to the
        // container.
        trapInstance.transform.SetParent(m_trapContainer, false);
        m_trapContainer.gameObject.SetActive(true);

        // The sharing canvas's sorting order is used so the model draws in front of that canvas's
        // UI.
        int sortingOrder = ManagerCollection.Get<DKCShareManager>().SharingCanvas.sortingOrder;
        CollectableVisualsManager.SortInFront(trapInstance, Layers.SubVisual, SortingLayers.UI, sortingOrder);

        m_trapAnimator = trapInstance.GetComponentInChildren<CharacterVisualComponents>().Animator;

        Animator animator = trapInstance.GetComponentInChildren<Animator>();
        if (animator)
        {
            // A zero hash starts at time 0 rather than the given normalised time.
            animator.Play(animNameHash, 0, animNameHash != 0 ? normalisedAnimationTime : 0);

            // Stopped on the chosen frame so the render texture captures that pose.
            animator.enabled = false;
            animator.speed = 0;
            animator.StopPlayback();
        }
    }

    public override void OnClicked()
    {
        // Clicks while the Attack state is playing are ignored, so they neither re-trigger it nor
        // play another sound.
        if (!m_trapAnimator.IsCurrentState("Attack"))
        {
            m_trapAnimator.Trigger();
            ManagerCollection.Get<CollectionSoundManager>().PlayPokeSound(m_trap, CollectionAudioKey.Attack, true, false);
        }
    }
}
