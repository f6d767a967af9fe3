using UnityEngine;

public class CreditsPopup : Popup
{
    [SerializeField] private CreditsEntry m_titleTemplate;
    [SerializeField] private CreditsEntry m_nameTemplate;
    [SerializeField] private Transform m_container;

    private void OnEnable()
    {
        Populate();
    }

    public void Populate()
    {
        CreditsDatabase credits = ManagerCollection.Get<CreditsManager>().Credits;
        MelriLor.Localisation.Localisation localise = MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance;
        for (int i = 0; i < credits.Count; i++)
        {
            CreditsDefinition.Type type = credits[i].CreditsType;
            if (type == CreditsDefinition.Type.Title)
            {
                // Passing false for worldPositionStays makes the copy adopt the container's layout
                // instead of keeping its world position.
                CreditsEntry entry = Instantiate(m_titleTemplate, m_container, false);
                string text = credits[i].CreditsName;
                // Headings other than these four are shown exactly as stored.
                if (text == "Development Team")
                {
                    text = localise.Translate("CREDITS_DEVELOPMENT_TEAM");
                }
                else if (text == "Support and Publishing")
                {
                    text = localise.Translate("CREDITS_SUPPORT_PUBLISHING");
                }
                else if (text == "Special Thanks")
                {
                    text = localise.Translate("CREDITS_SPECIAL_THANKS");
                }
                else if (text == "Management")
                {
                    text = localise.Translate("CREDITS_MANAGEMENT");
                }

                entry.Populate(text);
            }
            else if (type == CreditsDefinition.Type.Copyright)
            {
                CreditsEntry entry = Instantiate(m_nameTemplate, m_container, false);

                string text = localise.Translate("CREDITS_COPYRIGHT");

                entry.Populate(text);
            }
            else
            {
                CreditsEntry entry = Instantiate(m_nameTemplate, m_container, false);
                entry.Populate(credits[i].CreditsName);
            }
        }
    }
}
