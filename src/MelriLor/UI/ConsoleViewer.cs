/*
 * Mirrors Unity's log output into an on-screen text panel. Awake hooks
 * Application.logMessageReceived, and each message is formatted and queued. The queue is trimmed
 * to the newest m_maxLogs entries and the whole text is rebuilt from it. ToggleConsole only shows
 * or hides the panel, so logs keep collecting while it is hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Text;

using UnityEngine;
using UnityEngine.UI;

namespace MelriLor.UI
{
    public class ConsoleViewer : MonoBehaviour
    {
        [SerializeField] private GameObject m_panel;
        [SerializeField] private Text m_text;
        
        [SerializeField] private int m_maxLogs = 30;

        Queue<string> m_logs = new Queue<string>();

        private StringBuilder m_StringBuilder = new StringBuilder();

        private void Awake()
        {
            Application.logMessageReceived += OnConsoleLogged;
            Debug.Log("Console Viewer Initialized");
        }

        private void OnDestroy()
        {
            // The event is static, so without unhooking it would keep invoking this handler after
            // the component is destroyed.
            Application.logMessageReceived -= OnConsoleLogged;
        }

        private void OnConsoleLogged(string logString, string stackTrace, LogType type)
        {
            m_logs.Enqueue(string.Format("<color=#05F>[{0}]</color> {1}\n{2}", type, logString, stackTrace));
            
            // Drops the oldest entries first: with m_maxLogs at 30, the 31st message pushes out
            // the first, and with m_maxLogs at zero every message is dropped at once.
            while (m_logs.Count > m_maxLogs)
            {
                m_logs.Dequeue();
            }
            
            // Setting Length to 0 clears the reused builder, because the full text is rebuilt from
            // the queue on every message.
            m_StringBuilder.Length = 0;
            foreach (var log in m_logs)
            {
                m_StringBuilder.AppendLine(log);
            }

            m_text.text = m_StringBuilder.ToString();
        }
        
        public void ToggleConsole()
        {
            m_panel.SetActive(!m_panel.activeSelf);
        }
    }
}
