/*
 * Polls each frame until the app's load step is platform-service initialisation, then shows or
 * hides the text once from the Chinese splash-screen restriction flag and stops checking.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChinesePsa : MonoBehaviour
{
#pragma warning disable 0649
    [SerializeField]
    private Text m_text;
#pragma warning restore 0649

    private bool m_isInitialised = false;

    private void Update()
    {
        if(m_isInitialised)
        {
            return;
        }

        if(App.CurrentLoadStep == App.LoadStep.InitialisePlatformServices)
        {
            var restrictionsManager = ManagerCollection.Get<RestrictionsManager>();
            bool showWarning = restrictionsManager.Restrictions.UseChineseSplashScreen;
            m_text.gameObject.SetActive(showWarning);

            m_isInitialised = true;
        }
    }
}
