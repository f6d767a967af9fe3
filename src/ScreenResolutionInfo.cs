/*
 * Displays resolution text from a Cameras component in m_text, refreshing it every
 * m_updateFrequency seconds of real time through a coroutine that runs while this component is
 * enabled; ShowInfo toggles the parent object holding the display.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ScreenResolutionInfo : MonoBehaviour
{
    [SerializeField]
    Text m_text;
    [SerializeField]
    GameObject parent;
    [SerializeField]
    Cameras cameras;

    // Update interval time
    [SerializeField]
    float m_updateFrequency = 0.5f;

    private void OnEnable()
    {
        StartCoroutine(DoFPSCoroutine());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    public void ShowInfo()
    {
        parent.SetActive(!parent.activeSelf);
    }

    IEnumerator DoFPSCoroutine()
    {
        var lastTime = Time.realtimeSinceStartup;
        var nextTime = lastTime + m_updateFrequency;
        var now = lastTime;
        var frameCount = 0;

        while (true)
        {
            // The predicate runs each frame, counting frames and sampling real time until nextTime
            // passes.
            yield return new WaitWhile(() =>
            {
                frameCount++;
                now = Time.realtimeSinceStartup;
                return now < nextTime;
            });

          if (cameras == null)
          {
             // Looked up again on each tick until an instance is found.
             cameras = SingletonInstance<Cameras>.Instance;
          }
          if (cameras != null)
          {
             m_text.text = cameras.RetrieveScreenResInfo();
          }

            // Get fps
            var fps = frameCount / (now - lastTime);

            // Get max allow step of time
            var updateIncrementStep = Mathf.Ceil((now - nextTime) / m_updateFrequency);

            // Add step time to next time.
            nextTime += updateIncrementStep * m_updateFrequency;
            // nextTime has moved forward by whole intervals: with a 0.5 interval, nextTime 1.0 and
            // now 1.2, the step is one, giving 1.5.
            lastTime = now;

            // Reset FPS
            frameCount = 0;
        }
    }
}
