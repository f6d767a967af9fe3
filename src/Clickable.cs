/*
 * Passes a UI pointer click to the serialized OnClick event with the pointer position, then asks
 * the online service manager whether services should be refreshed.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class Clickable : UnityEngine.MonoBehaviour, IPointerClickHandler {
    [System.Serializable] public class ClickEvent : UnityEvent<UnityEngine.Vector3> { }
    public ClickEvent OnClick;

    public virtual void OnPointerClick(PointerEventData eventData) {
        OnClick.Invoke(eventData.position);
        ManagerCollection.Get<OnlineServiceManager>().ConsiderRefreshingServices();
    }
}
