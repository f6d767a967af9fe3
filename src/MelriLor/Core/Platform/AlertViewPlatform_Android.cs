/*
 * Drives a native Java alert object on Android; Initialise must run first, as it creates the
 * object that Show, IsVisible and Hide call, and Dispose releases it.
 */
using UnityEngine;

namespace MelriLor.Core.Platform
{
    public class AlertViewPlatform_Android : IAlertViewPlatform
	{
		private AndroidJavaObject m_javaObject;

		public AlertViewPlatform_Android()
		{
		}

		public void Initialise(string messageReceiver)
		{
			m_javaObject = new AndroidJavaObject("com.melrilor.AlertView");
			// Tells the native side which Unity object and method receive button replies.
			m_javaObject.Call("Initialise", messageReceiver, Component.AlertViewEventsComponent.AlertResponseMessage);
		}

		public void Show(string title, string message, string button0, string button1, string button2, bool displayAlways)
		{
			m_javaObject.Call("Show", title, message, button0, button1, button2, displayAlways);
		}

		public bool IsVisible()
		{
			return m_javaObject.Call<bool>("IsVisible");
		}

		public void Hide()
		{
			m_javaObject.Call("Hide");
		}

		public void Dispose()
		{
			m_javaObject.Dispose();
			m_javaObject = null;
		}
	}
}
