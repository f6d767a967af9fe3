/*
 * A single language entry: SetLanguage gives every name label the same localisation key, SetActive
 * swaps between two state objects, and a click reports the stored resource name through
 * OnLanguageSelected.
 */
using UnityEngine;

using MelriLor.Localisation;

public class LanguageToggle : MonoBehaviour
{

    /// <summary>
    /// Subscribed by the popup that creates the toggle. OnClicked invokes it directly.
    /// </summary>
    public System.Action<string> OnLanguageSelected;
    [SerializeField] private GameObject m_activeState;
    [SerializeField] private GameObject m_inactiveState;
    [SerializeField] private LocaliseText[] m_languageNames;
    private string m_language;

    public string Language { get { return m_language; } }

    public void SetLanguage(string titleKey, string language)
    {
        m_language = language;
        for (int i = 0; i < m_languageNames.Length; i++)
        {
            m_languageNames[i].SetKey(titleKey);
        }
    }


    public void SetActive(bool active)
    {
        // The active and inactive objects are always opposite, so exactly one of them is shown.
        m_activeState.SetActive(active);
        m_inactiveState.SetActive(!active);
    }


    public void OnClicked()
    {
        OnLanguageSelected(m_language);
    }
}
