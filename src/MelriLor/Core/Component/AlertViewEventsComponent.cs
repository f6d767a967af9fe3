/*
 * Parses each native alert reply into a button index and hands it to the linked AlertView, if one
 * is set.
 */
#define ENABLE_ALOGS

using UnityEngine;

namespace MelriLor.Core.Component
{
    public class AlertViewEventsComponent : MonoBehaviour
    {
        /// <summary>
        /// Passed to the native side as the callback method name, so it must match OnAlertResponse
        /// below.
        /// </summary>
        internal const string AlertResponseMessage = "OnAlertResponse";

        public AlertView AlertView
        {
            get { return m_alertView; }
            set { m_alertView = value; }
        }

        void Start()
        {        
		}

		void OnWebViewLoaded()
		{

		}

        void OnAlertResponse(string response)
        {            
            Log.Debug(AlertResponseMessage); 

            var responseCode = int.Parse(response);

            if(m_alertView != null)
            {
                m_alertView.OnResponseCode(responseCode);
            }
        }

        private AlertView m_alertView;
    }
}
