using MelriLor.Core.Platform;
using UnityEngine;


namespace MelriLor.Core
{
    public class AlertView
    {
        private static int s_alertViewCount = 0;

        public AlertView(GameObject parentObject)
        {
            s_alertViewCount++;
            string webViewName = "AlertViewListener_" + s_alertViewCount;

            m_gameObject = new GameObject(webViewName);
            m_gameObject.transform.SetParent(parentObject.transform);
            m_component = m_gameObject.AddComponent<Component.AlertViewEventsComponent>();
            m_component.AlertView = this;

            // Create the native view
#if UNITY_IOS
            m_alertView = new AlertViewPlatform_IOS();
#elif UNITY_ANDROID
            m_alertView = new AlertViewPlatform_Android();
#endif

            m_alertView.Initialise(webViewName);
        }

        private IAlertViewPlatform m_alertView;
        private GameObject m_gameObject;

        public event System.Action<int> ButtonPressed;

        public void ShowAlways(string title, string message, string button0)
        {
            m_alertView.Show(title, message, button0, null, null, true);
        }
        public void Show(string title, string message, string button0)
        {
            m_alertView.Show(title, message, button0, null, null, false);
        }

        public void Show(string title, string message, string button0, string button1)
        {
            m_alertView.Show(title, message, button0, button1, null, false);
        }

        public void Show(string title, string message, string button0, string button1, string button2)
        {
            m_alertView.Show(title, message, button0, button1, button2, false);
        }

        public bool IsVisible()
        {
            return m_alertView.IsVisible();
        }

        public void Hide()
        {
            m_alertView.Hide();
        }              
        
        public void OnResponseCode(int responseCode)
        {
            if(responseCode >= 0 && responseCode < 3)
            {
                ButtonPressed(responseCode);
            }
            else
            {
                Log.Debug("Unrecognised AlertView Response Code: " + responseCode);
            }
        }

        private Component.AlertViewEventsComponent m_component;
    }
}
