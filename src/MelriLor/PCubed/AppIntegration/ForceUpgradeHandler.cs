using UnityEngine;
using MelriLor.Core;

namespace MelriLor.PCubed.AppIntegration
{
	/// <summary>
	/// Used to handle a "forced upgrade" of the game.
	/// </summary>
	public class ForceUpgradeHandler : MonoBehaviour
	{
		/// <summary>
		/// Title for an alert view message box.
		/// </summary>
		[SerializeField]
		string m_title;
		
		/// <summary>
		/// Body for the alert view message box.
		/// </summary>
		[SerializeField]
		string m_body;


		/// <summary>
		/// Text for the only button in the message box.
		/// </summary>
		[SerializeField]
		string m_button;


		/// <summary>
		/// The URL to navigate to when upgrade is pressed.
		/// </summary>
		[SerializeField]
		string m_url;
		
		/// <summary>
		/// Alert box for showing the forced upgrade message.
		/// </summary>
		AlertView m_alertView;

		/// <summary>
		/// Title for an alert view message box.
		/// </summary>
		public virtual string Title
		{
			get { return m_title; }
			set { m_title = value; }
		}

		/// <summary>
		/// Body for the alert view message box.
		/// </summary>
		public virtual string Body
		{
			get { return m_body; }
			set { m_body = value; }
		}

		/// <summary>
		/// Text for the only button in the message box.
		/// </summary>
		public virtual string Button
		{
			get { return m_button; }
			set { m_button = value; }
		}

		/// <summary>
		/// The URL to navigate to when upgrade is pressed.
		/// </summary>
		/// <value>
		/// The URL.
		/// </value>
		public virtual string URL
		{
			get { return m_url; }
			set { m_url = value; }
		}

		/// <summary>Handles an upgrade error response from a Request.</summary>
		public void HandleUpgradeError(Request request)
		{
			// The alert view is created once and reused, so the button handler is subscribed only
			// once.
			if (m_alertView == null)
			{
				m_alertView = new AlertView(gameObject);
				m_alertView.ButtonPressed += OnButtonPressed;
			}

			// Repeated upgrade errors while the alert is showing do not stack alerts.
			if (!m_alertView.IsVisible())
			{
				m_alertView.ShowAlways(Title, Body, Button);
			}
		}

		void OnButtonPressed(int obj)
		{
			// The button always opens the store URL; the alert is not dismissed here.
			UnityEngine.Application.OpenURL(URL);
		}
	}
}
