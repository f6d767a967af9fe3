/*
 * Shows exactly one of the two star visuals, disabled or activated.
 */
using UnityEngine;

public class MissionSelectStar : MonoBehaviour {
	public GameObject DisabledObject;
	public GameObject ActivatedObject;

	public void SetActivated(bool active) {
		DisabledObject.SetActive(!active);
		ActivatedObject.SetActive(active);
	}
}
