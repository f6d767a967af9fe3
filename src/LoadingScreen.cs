/*
 * Updates the loading screen every frame from App's current load step. Once the step is past
 * ConnectToRemoteConfig, the version label gains the remote config version (set once). The bar
 * then shows the average of the load-step fraction and the scene load progress, and never moves
 * backward. The ID label is filled as soon as a positive ID is loaded. The hashtag object is shown
 * or hidden once, according to the restrictions, when the step equals InitialisePlatformServices.
 */
using MelriLor;
using MelriLor.PCubed.Services;
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour
{
	[SerializeField] private Image    m_bar;
	[SerializeField] private Text     m_text;
	[SerializeField] private Text     m_pCubeIDText;
	[SerializeField] private Text     m_appVersionText;
	[SerializeField] private Text     m_networkText;
	[SerializeField] private GameObject m_hashtagParent;
	
	private long m_pcubedID;

	private UserService m_userService;
	
    /// <summary>
    /// Makes the remote config version get appended to the label only once.
    /// </summary>
    bool m_setRemoteConfig = false;
    string m_loadSource;

    private OnlineServiceManager.PCubedNetwork m_network = OnlineServiceManager.PCubedNetwork.None;

    private bool m_hashtagInitialised = false;

    #region Unity Methods
	void Awake()
	{
		m_bar.fillAmount = 0f;
		m_appVersionText.SetText("v" + Application.version);
		
		m_pCubeIDText.SetText(string.Empty);
	}

	void Start()
	{
		RefreshPCubedId();
    }

    void Update()
    {
	    // Polls every frame until the id is set
	    RefreshPCubedId();

	    if ( App.CurrentLoadStep > App.LoadStep.ConnectToRemoteConfig)
        {
            if (!m_setRemoteConfig)
            {
                OnlineServiceManager onlineServiceManager = ManagerCollection.Get<OnlineServiceManager>();

                m_appVersionText.SetText("v" + Application.version + " (" + onlineServiceManager.RemoteConfigManager.ConfigVersion + ")");

                m_setRemoteConfig = true;
            }

			// Loading is split into two phases. The first is main game progress, the second is the progress of the loading scene itself
			float     mainLoadProgress = (int)App.CurrentLoadStep / 14f;
			float scene1LoadProgress = ManagerCollection.Get<SceneTransitionManager>().SceneLoadProgress;

            // For example, a step fraction of 0.5 and scene progress of 0.2 give 0.35, displayed
            // as "35%".
            float progress =  (mainLoadProgress + scene1LoadProgress) * 0.5f;

			// Try to prevent jolts back in progress bar.
			if( progress > m_bar.fillAmount)
				m_bar.fillAmount = progress;
			
			// Shows the bar's value, not the raw progress, so the text also never drops.
			m_text.SetText( Mathf.RoundToInt( m_bar.fillAmount * 100f) + "%");
		}

	    // Checks for the exact step, so the restriction is applied on the first frame that
	    // observes that step.
	    if (!m_hashtagInitialised && App.CurrentLoadStep == App.LoadStep.InitialisePlatformServices)
	    {
	        var restrictions = ManagerCollection.Get<RestrictionsManager>().Restrictions;

	        var enableHashtag = restrictions.EnableHashtag;

            if (m_hashtagParent != null)
	        {
	            m_hashtagParent.SetActive(enableHashtag);
	        }

	        m_hashtagInitialised = true;
	    }
    }
    #endregion

	private void RefreshPCubedId()
	{
		SetPCubedID(App.LoadedPCubedID);
	}
	private void SetPCubedID(long pcubedID)
	{
        // IDs of zero or below are ignored, and an unchanged ID skips rebuilding the label on
        // every frame.
        if (pcubedID > 0 && m_pcubedID != pcubedID)
        {
			m_pcubedID = pcubedID;

			m_pCubeIDText.SetText("MelriLorPlus ID: " + m_pcubedID.ToString());
		}
	}
}
