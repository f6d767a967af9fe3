using UnityEngine;

/// <summary>
/// Animation event relay so the reward can be given from the box's own animator.
/// </summary>
public class CourierPresentBoxEvent : MonoBehaviour
{
    /// <summary>
    /// Gets rewarded when the box breaks on the ground
    /// </summary>
    [SerializeField]
    private CourierPresent m_courierPresent = null;

    public void BoxBroke()
    {
        m_courierPresent.GiveReward();
    }
}
