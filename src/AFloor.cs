/*
 * MonoBehaviour base for a floor: both OnRoomTapped overloads route to TapRoom, which by default
 * only hides the defender selection UI and returns false, while subclasses supply the locators,
 * containers and raider tapping.
 */
using Clicker.Core;
using UnityEngine;

public abstract class AFloor : MonoBehaviour, IFloor
{
    public abstract RaidLocators RaidLocators { get; }
    public abstract Transform DamageNumberContainer { get; }
    public abstract Transform RoomUIContainer { get; }

    public void OnRoomTapped()
    {
        OnRoomTapped(default(Vector3));
    }

    public void OnRoomTapped(Vector3 tappedScreenPosition)
    {
        TapRoom(tappedScreenPosition);
    }

    public virtual bool TapRoom(Vector3 tappedScreenPosition)
    {
        EnvironmentManager.UI.HideDefenderSelect();
        return false;
    }

    public abstract bool TapRaiders(Vector3 tappedScreenPosition);
}
