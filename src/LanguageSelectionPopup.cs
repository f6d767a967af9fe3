/*
 * Builds a language picker in Awake from Localisation.Instance.Languages. Each language gets one
 * toggle, cloned from a template, with the current language marked active. The container is then
 * sized to fit all toggles. Clicking a toggle raises its event into OnLanguageSelected, which
 * marks only the matching toggle active and switches the localisation language.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.UI;

public class LanguageSelectionPopup : Popup
{
    [SerializeField] private GameObject m_languageTemplate = null;
    [SerializeField] private RectTransform m_container = null;

    private List<LanguageToggle> m_languages;


    protected override void Awake()
    {
        base.Awake();

        m_languages = new List<LanguageToggle>();
        var languages = Localisation.Instance.Languages;
        for (int i = 0; i < languages.Count; i++)
        {
            var language = languages[i];
            var go = GameObject.Instantiate<GameObject>(m_languageTemplate);
            // false keeps the clone's local layout values instead of preserving its world position
            // under the container.
            go.transform.SetParent(m_container, false);
            go.name = language.LanguageNameLocalisationKey;
            // Active when the language's resource name equals the current language. At most one
            // toggle starts highlighted if resource names are unique.
            var active = language.ResourceName == Localisation.Instance.CurrentLanguage;

            var toggle = go.GetComponent<LanguageToggle>();
            toggle.SetLanguage(language.LanguageNameLocalisationKey, language.ResourceName);
            toggle.SetActive(active);
            toggle.OnLanguageSelected += OnLanguageSelected;
            m_languages.Add(toggle);
        }

        var layout = m_container.GetComponent<VerticalLayoutGroup>();
        // Height is the template height times the count, plus spacing between items, plus top and
        // bottom padding. For example, 4 items at 80 with spacing 10 and padding 20 each give 320
        // + 30 + 40 = 390.
        float height = m_languages.Count * ((RectTransform)m_languageTemplate.transform).rect.height;
        height += (m_languages.Count - 1) * layout.spacing;
        height += layout.padding.top;
        height += layout.padding.bottom;
        m_container.sizeDelta = new Vector2(m_container.sizeDelta.x, height);
    }


    public void OnLanguageSelected(string language)
    {
        for (int i = 0; i < m_languages.Count; i++)
        {
            // Compares by resource name, so the clicked toggle turns on and every other toggle
            // turns off.
            m_languages[i].SetActive(m_languages[i].Language == language);
        }

        Localisation.Instance.SetLanguage(language);
    }


    public void OnCloseClicked()
    {
        Close();
    }


    public override void Close()
    {
        base.Close();
    }
}
