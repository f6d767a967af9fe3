using Clicker.Core;
using UnityEngine;

public class BasicTopBar : MonoBehaviour
{
    [SerializeField]
    private Canvas m_canvas; //override the sorting order of items within the prefab this bar is composed by, so that it appears above the popup.

    private Popup m_popup; //the popup that holds us in its hierarchy so that we know where to transition back to 

    public void Initialize(Popup popup)
    {
        // One above the popup's canvas so the bar draws over it. Initialize must run before any
        // click.
        m_canvas.sortingOrder = popup.PopupCanvas.sortingOrder + 1;
        m_popup = popup;
    }

    public void _OnHardCurrencyClicked()
    {
        GoToStore(PurchaseManager.StorePosition.Gems);
    }

    public void _OnSoftCurrencyClicked()
    {
        GoToStore(PurchaseManager.StorePosition.Gold);
    }

    private void GoToStore(PurchaseManager.StorePosition storePosition)
    {
        m_popup.Close();

        SceneTransitionManager sceneTransitionManager = ManagerCollection.Get<SceneTransitionManager>();

        if (sceneTransitionManager.CurrentSectionType != PopupType.Store)
        {
            // Queued before the store is shown, since the store popup opens only afterwards. An
            // already open store is snapped instead.
            ManagerCollection.Get<PurchaseManager>().SetQueueScoreState(storePosition);

            sceneTransitionManager.ShowOrHidePopup(PopupType.Store);
        }
        else
        {
            StorePopup storePopup = sceneTransitionManager.GetCurrentPopup<StorePopup>();

            // Null when the current popup is not a StorePopup.
            if (storePopup != null)
            {
                storePopup.SnapToPosition(storePosition);
            }
        }
    }
}
