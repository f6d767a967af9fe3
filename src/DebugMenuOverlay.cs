/*
 * Holds the debug overlay's links to its menu trigger, a language-button label, an online-state
 * display template and instance slot, FPS and analytics counters, and a fake purchase-information
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugMenuOverlay : MonoBehaviour
{
	[SerializeField]
	private DebugMenuTrigger m_menuTrigger;

	[SerializeField]
	private Text m_languageButtonText;

	[SerializeField]
	private OnlineStateDisplay m_onlineStateDisplayTemplate;
	private OnlineStateDisplay m_onlineStateDisplay;

	private MelriLor.UI.FPSCounter m_fps;

	private AnalyticsEventsCounter m_analyticsCounter;
	
	/// <summary>
	/// Created together with the component, so each overlay gets its own instance.
	/// </summary>
	private FakeImplementationPurchase fip = new FakeImplementationPurchase();
}
