/*
 * Component for one pet entry, holding a name text and two ShowPet overloads.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor;

public class ChestOpenPet : MonoBehaviour
{
    [SerializeField]
    private Text m_nameText;

    public void ShowPet(CharacterReward reward, DummyPet dummyPet)
    {
    }

    public void ShowPet(CharacterReward reward)
    {
    }
}
