/*
 * Environment-level floor that supplies raid locators and parents for UI and damage numbers, and
 * routes screen taps to presents, raiders and the raid timer in a fixed priority order.
 */
using UnityEngine;

public class EnvironmentFloor : AFloor
{
	[SerializeField]
    private Transform m_roomUIContainer;

	public override RaidLocators RaidLocators
    {
        get
        {
            return EnvironmentManager.EnvironmentRaidManager.RaidLocators;
        }
    }

	public override Transform DamageNumberContainer
    {
        get 
        { 
            // Damage numbers are parented directly under this floor's own transform rather than
            // under a separate container.
            return transform; 
        }
    }

    public override Transform RoomUIContainer
    {
        get 
        { 
            return m_roomUIContainer; 
        }
    }

    public override bool TapRoom(Vector3 tappedScreenPosition)
    {
        // The base handling runs first and its result is ignored; after that the first handler
        // that consumes the tap ends the chain, so a present overlapping a raider takes the tap.
        base.TapRoom(tappedScreenPosition);

        if (ManagerCollection.Get<PresentManager>().PresentAreaTapped(tappedScreenPosition))
        {
            return true;
        }

        if (TapRaiders(tappedScreenPosition))
        {
            return true;
        }

        if (EnvironmentManager.RaidTimer.TryTappingRaidTimer(tappedScreenPosition))
        {
            return true;
        }

        return false;
    }
	
	public override bool TapRaiders(Vector3 tappedScreenPosition)
    {
        // Raider hits are tested against the same locators this floor exposes through
        // RaidLocators.
        return ManagerCollection.Get<TapDamageManager>().TryTap(tappedScreenPosition, RaidLocators, -1);
    }
}
