/*
 * Popup shown after an artifact is conjured. On Awake it starts the "NewConjure" animation and
 * fills the artifact view with the artifact manager's most recent purchase, if there is one.
 * m_animState moves from Opening to ReadyToClaim to Closing as animation-complete callbacks
 * arrive, and pressing back jumps straight to Closing.
 */
using UnityEngine;

public class ArtifactConjuredPopup : Popup, IAnimationStateCompleteListener
{
    enum AnimState
    {
        Opening,
        ReadyToClaim,
        Closing
    }

    [SerializeField] Animator m_animator;
    [SerializeField] ArtifactItemView m_artifactView;

    AnimState m_animState;

    protected override void Awake()
    {
        m_animState = AnimState.Opening;

        m_animator.SetBool("NewConjure", true);

        Artifact artifactObject = ManagerCollection.Get<ArtifactManager>().MostRecentPurchase;

        if (artifactObject != null)
        {
            m_artifactView.Initialize(artifactObject);
        }

        base.Awake();
    }

    /// <summary>
    /// The first completion, while Opening, only marks the popup ready. Every later completion sets
    /// Closing and passes the call on to the base Popup handling.
    /// </summary>
    public override void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (m_animState == AnimState.Opening)
        {
            m_animState = AnimState.ReadyToClaim;
        }
        else
        {
            m_animState = AnimState.Closing;
            base.OnAnimationComplete(animator, stateInfo, layerIndex);
        }
    }

    public override bool BackPressed()
    {
        m_animState = AnimState.Closing;
        Close();
        return true;
    }
}
