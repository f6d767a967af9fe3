/*
 * Exposes one shared recorder with start, stop, display and discard calls, and each of these
 * returns early when ReplayKitEnabled is false. PreviewAvailable is the only state the shown
 * methods change. OnPreviewAvailable sets it, DiscardRecording clears it, and OnPreviewFinished
 * clears it by going through DiscardRecording.
 */
using MelriLor.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MelriLor.Social
{
    public class ScreenRecorder : Singleton<ScreenRecorder>
    {
        public bool PreviewAvailable = false;
        public bool m_recordingEnabled = false;

        void Start()
        {

        }

        void OnDestroy()
        {

        }

        public void StartRecording()
        {
            if (!ReplayKitEnabled())
            {
                // Only this entry point logs its early return; the other guarded calls return
                // silently.
                print("StartRecording fails - ReplayKitEnabled is false");
                return;
            }
        }

        public void StopRecording()
        {
            if (!ReplayKitEnabled())
            {
                return;
            }
        }

        public void DisplayRecording()
        {
            if (!ReplayKitEnabled())
            {
                return;
            }
        }

        public void DiscardRecording()
        {
            if (!ReplayKitEnabled())
            {
                return;
            }
            PreviewAvailable = false;
        }

        public void ToggleRecordingEnabled(bool enabled) 
        {
        }

        public bool ReplayKitAvailable() 
        {
            return true;
        }

        /// <summary>
        /// Gates every public recording call. It returns false only when ReplayKitAvailable does,
        /// and ReplayKitAvailable returns true.
        /// </summary>
        public bool ReplayKitEnabled()
        {
            if (!ReplayKitAvailable())
            {
                return false;
            }

            return true;
        }

        void OnStartRecordingError()
        {
        }

        void OnStopRecordingError()
        {
        }

        void OnPreviewAvailable()
        {
            PreviewAvailable = true;
        }

        /// <summary>
        /// Going through DiscardRecording means the same ReplayKitEnabled guard applies before
        /// PreviewAvailable is reset.
        /// </summary>
        void OnPreviewFinished()
        {
            DiscardRecording();
        }
    }
}
