/*
 * Shows a frame-rate readout in the attached Text, refreshed every m_updateFrequency seconds of
 * real time. OnEnable starts the sampling coroutine and OnDisable stops it, so each re-enable
 * restarts counting from zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MelriLor.UI
{
    [RequireComponent(typeof(Text))]
    public class FPSCounter : MonoBehaviour
    {
        Text m_text;
        
        [SerializeField] float m_updateFrequency = 0.5f;

        private void Awake()
        {
            m_text  = GetComponent<Text>();
        }

        private void OnEnable()
        {
            StartCoroutine(DoFPSCoroutine());
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        private System.Collections.IEnumerator DoFPSCoroutine()
        {
            float lastTime = Time.realtimeSinceStartup;
            float nextTime = lastTime + m_updateFrequency; 
            float now = lastTime;
             
            int frameCount = 0;

            while (true)
            {
                // Unity evaluates this predicate about once per frame, so each evaluation counts a
                // frame and records the time; the wait ends on the first frame at or past
                // nextTime.
                yield return new WaitWhile(() =>
                {
                    frameCount++;
                    now = Time.realtimeSinceStartup;
                    return now < nextTime;
                });

                // The rate uses the actual elapsed time rather than the nominal interval: 31
                // frames in 0.52 s give about 59.6 fps.
                float fps = frameCount / (now - lastTime);

                m_text.text = string.Format("{0:f2} fps", fps);

                // handle time slippage
                float updateIncrementStep = Mathf.Ceil((now - nextTime) / m_updateFrequency);
                // Moves nextTime forward by whole intervals past now. With interval 0.5, nextTime
                // 1.0 and now 1.7, Ceil(1.4)=2, so nextTime becomes 2.0 and readouts stay on the
                // same grid after a long frame.
                nextTime += updateIncrementStep * m_updateFrequency;
                
                lastTime = now;
                frameCount = 0;
            }
        }
    }
}
