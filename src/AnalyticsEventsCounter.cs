/*
 * Shows the analytics event count for the past hour as "AE: n" on a Text component on the same
 * object, rewriting it every m_updateFrequency seconds from a coroutine loop. Enabling deactivates
 * the text's object and disabling stops all coroutines.
 */
using System.Collections;
using MelriLor.Analytics;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class AnalyticsEventsCounter : MonoBehaviour
{
    private Text m_text;

    [SerializeField]
    private float m_updateFrequency = 0.5f;

    private void Awake()
    {
        m_text = GetComponent <Text>();
    }

    private void OnEnable()
    {
        m_text.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private IEnumerator DoFPSCoroutine()
    {
        while (true)
        {
            m_text.text = string.Format("AE: {0}", Analytics.Instance.EventCountPastHour  );
            // WaitForSeconds uses scaled game time, so a time scale of 0 pauses the refresh.
            yield return new WaitForSeconds(m_updateFrequency);
        }
    }

}
