/*
 * Shows or hides the whole GameObject this component sits on.
 */
using UnityEngine;

public class EnvironmentDarkenator : MonoBehaviour
{
	public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}
