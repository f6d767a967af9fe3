/*
 * Shows the current faction from FactionsManager in a UI text every frame; the manager is fetched
 * once in Awake, and each refresh is skipped while the text or the manager is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugFactionInfo : MonoBehaviour
{
    [SerializeField]
    private Text m_text;

    private FactionsManager fm;

    private void Awake()
    {
        fm = ManagerCollection.Get<FactionsManager>();
    }

    private void Update()
    {
        Refresh();
    }

    void Refresh()
    {
        if (m_text == null)
            return;

        if (fm == null)
            return;

        m_text.SetText("Faction: {0}", fm.GetFaction().ToString());
    }
}
