/*
 * Toggles an overlay's darkening layer, spinner and input blocker independently. Show, Hide and
 * SetVisible act on the first child transform, so the object needs at least one child.
 */
using UnityEngine;

public class UiServerRequestDarkenator : MonoBehaviour
{
    public GameObject Darkenator;
    public GameObject InputBlocker;
    public GameObject Spinner;

    public void Initialise(bool darkinate, bool showSpinner, bool blockInput)
    { 
        Darkenator.SetActive(darkinate);
        Spinner.SetActive(showSpinner);
        InputBlocker.SetActive(blockInput);
    }

    public void Show()
    {
        transform.GetChild(0).Show();
    }

    public void Hide()
    {
        transform.GetChild(0).Hide();
    }

    public void SetVisible(bool visible)
    {
        transform.GetChild(0).SetVisible(visible);
    }
}
