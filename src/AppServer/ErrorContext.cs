/*
 * Describes an error for display: a title, a message, a code, and one or more buttons that each
 * pair a label with an optional action.
 */
using System;

namespace AppServer
{
	public class ErrorContext
	{
		public class ErrorButton
		{
			private string m_text = string.Empty;
			public string Text { get { return m_text; } }
			
			private Action m_action;
			public Action Action { get { return m_action; } }
	
			public ErrorButton(string text, Action action)
			{
				m_text = text;
				m_action = action;
			}
		}

		protected string m_title = string.Empty;
		public string Title { get { return m_title; } }
		
		protected string m_message = string.Empty;
		public string Message { get { return m_message; } }

		protected string m_errorCode = string.Empty;
		public string Code { get { return m_errorCode; } }

		protected ErrorButton[] m_buttons;
		
		public ErrorContext(string titleText, string messageKey, string errorCode, params ErrorButton[] buttons)
		{
			// An empty or null button list is only logged, and the context is still built with it.
			if (buttons == null || buttons.Length == 0)
				UnityEngine.Debug.LogError("AIIIYA, you need atleast one button action.");
				
			m_title = titleText;			
			m_message = messageKey;
			m_errorCode = errorCode;
			m_buttons = buttons;
		}
	}
}
