/*
 * Shows one credits line by writing the given string into its text.
 */
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class CreditsEntry : MonoBehaviour
{
    [SerializeField] private Text m_text;

    public void Populate(string text)
    {
        m_text.SetText(text);
    }
}
