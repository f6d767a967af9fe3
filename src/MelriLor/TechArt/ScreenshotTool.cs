/*
 * Captures the game view to a timestamped PNG when the shortcut key is released, hiding the listed
 * objects for that frame. TakeScreenshot hides them, requests the capture, and starts a coroutine
 * that re-enables them one frame later.
 */
using UnityEngine;
using System.Collections;
using System.IO;

namespace MelriLor.TechArt
{
    public class ScreenshotTool : MonoBehaviour
    {
        public GameObject[] ObjectsToHide;
        public string ScreenshotDir = "E:\\UnityScreenshots";
        public KeyCode ShortcutKey = KeyCode.F;
        /// <summary>
        /// Passed to the capture as its size factor, so a value of 2 writes an image twice the
        /// screen width and height.
        /// </summary>
        public int SizeMultiplier = 1;

        void Update()
        {
            if (Input.GetKeyUp(ShortcutKey))
            {
                TakeScreenshot();
            }
        }

        private void ShowObjects(GameObject[] gameObjects, bool hide)
        {
            if (gameObjects != null)
            {
                foreach (GameObject go in gameObjects)
                {
                    // The flag is passed to SetActive as given: true activates each object and
                    // false deactivates it.
                    go.SetActive(hide);
                }
            }
        }

        private void TakeScreenshot()
        {
            // The objects are made visible again on the frame after capture.
            ShowObjects(ObjectsToHide, false);
            string path = GenerateFilePath();
            ScreenCapture.CaptureScreenshot(path, SizeMultiplier);
            Debug.Log("Screenshot saved at " + path);
            StartCoroutine(ShowObjectsNextFrame());
        }

        private IEnumerator ShowObjectsNextFrame()
        {
            yield return null;
            ShowObjects(ObjectsToHide, true);
        }

        private string GenerateFilePath()
        {
            // CreateDirectory also creates any missing parent folders of ScreenshotDir.
            if (!Directory.Exists(ScreenshotDir))
            {
                Directory.CreateDirectory(ScreenshotDir);
            }

            // The format gives the date digits, an underscore, then hours, minutes, seconds and
            // four fractional-second digits. Several captures within one second therefore still
            // get distinct names.
            string filename = "screenshot_" + System.DateTime.Now.ToString("yyyyMMdd_HHmmssffff") + ".png";
            string fullpath = Path.Combine(ScreenshotDir, filename);
            return fullpath;
        }
    }
}
