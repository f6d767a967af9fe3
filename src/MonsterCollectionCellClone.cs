/*
 * When a cloned cell's card is selected, calls the original cell's OnCardSelected with the
 * original's defender, ignoring the clone's argument.
 */
using UnityEngine;

public class MonsterCollectionCellClone : MonoBehaviour, INUFCloneable
{
	public void UpdateClone (GameObject original, GameObject clone)
	{
		MonsterCollectionCell originalButton = original.GetComponent<MonsterCollectionCell>();
		MonsterCollectionCell cloneButton	 = clone.GetComponent<MonsterCollectionCell>();
		cloneButton.OnCardSelected += (c) => {
			originalButton.OnCardSelected(originalButton.Defender);
		};
	}
}
