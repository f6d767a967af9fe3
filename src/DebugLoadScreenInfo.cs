/*
 * A debug overlay that shows the app's current load step as spaced words, together with a running
 * minutes:seconds:milliseconds timer. The object deactivates itself in Awake, so it only updates
 * once something else activates it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugLoadScreenInfo : MonoBehaviour
{
    [SerializeField]
    private Text m_stepText;
    [SerializeField]
    private Text m_timeText;

    private App.LoadStep m_step;
    private DateTime m_startTime;

    private void Awake()
    {
        gameObject.SetActive(false);
    }

    private void Update()
    {
        // The step text is rebuilt only when the step changes, not every frame.
        if (m_step != App.CurrentLoadStep)
        {
            m_step = App.CurrentLoadStep;
            m_stepText.SetText(ParseByCase(m_step.ToString()));
        }

        TimeSpan time = DateTime.UtcNow - m_startTime;
        // D2 pads each part to at least two digits, but milliseconds can still show three: 7 s 45
        // ms appears as 00:07:45, while 123 ms shows as 123.
        m_timeText.SetText(string.Format("{0}:{1}:{2}", time.Minutes.ToString("D2"), time.Seconds.ToString("D2"), time.Milliseconds.ToString("D2")));    
    }

    /// <summary>
    /// Inserts a space before each uppercase letter that follows a lowercase one, so 'LoadProfile'
    /// becomes 'Load Profile', while a run of capitals such as 'UIReady' stays joined. The first
    /// character is compared with itself, so it never gets a leading space, and an empty input
    /// returns an empty string.
    /// </summary>
    public static String ParseByCase(string strInput)
    {
        string newStrName = String.Empty;
        var i = 0;
        int len = strInput.Length - 1;
        // Use a for loop and check each character's case by IF statement 
        for (i = 0; i <= len; i++)
        {
            char ch = strInput[i];
            var previousCh = ch;
            if (i > 0)
            {
                previousCh = strInput[i - 1];
            }

            // Add " " between tow words if Upper case found
            if (char.IsUpper(ch) && char.IsLower(previousCh))
            {
                newStrName += " ";
            }

            newStrName += ch;
        }
        return newStrName;
    }
}
