/*
 * A faction choice in the raid target list, tied to its FactionToAttackSelection. Pressing it
 * broadcasts this item through the selection, and every enabled item then highlights itself and
 * shows its attack button only if it is the chosen one.
 */
using UnityEngine;
using UnityEngine.UI;

public class FactionToAttackItem : MonoBehaviour
{
	[SerializeField]
	private Color activeColor;
	[SerializeField]
	private Color inactiveColor;

	[SerializeField]
	private Image image;
	[SerializeField]
	private GameObject attackBtn;

	[SerializeField]
	private FactionToAttackSelection factionToAtk;

	public bool isSelected = false;

	void OnEnable()
	{
		factionToAtk.OnItemSelected += ItemSelected;
		if(attackBtn != null)
		{	
			attackBtn.SetActive(false);
		}
		// Each item starts highlighted with its button hidden until the first selection arrives.
		image.color = activeColor;
	}

	void OnDisable()
	{
		factionToAtk.OnItemSelected -= ItemSelected;
	}

	void ItemSelected(FactionToAttackItem fai)
	{
		isSelected = (fai == this);
		if(attackBtn != null)
		{
			attackBtn.SetActive(isSelected);
		}
		image.color = isSelected ? activeColor : inactiveColor;
	}

	public void OnSelect ()
	{
		factionToAtk.HighlightFaction(this);
	}
}
