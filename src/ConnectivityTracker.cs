/*
 * Each frame, once the app's load step reaches PCubedInit, writes the internet (uncached),
 * app-server and PCubed connection flags into the Text on this object.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectivityTracker : MonoBehaviour
{
	Text m_text;

	void Awake()
	{
		m_text = GetComponent<Text>();
	}

	void Update()
	{
		if (App.CurrentLoadStep < App.LoadStep.PCubedInit)
		{
			return;
		}

		UIExtensions.SetText(m_text, string.Format("Internet: {0}\nAppServer: {1}\nPCubed {2}", ManagerCollection.Get<OnlineServiceManager>().IsInternetConnected(useCachedValue: false), ManagerCollection.Get<OnlineServiceManager>().IsDedicatedServerConnected(), ManagerCollection.Get<OnlineServiceManager>().IsPCubedConnected()));
	}
}
