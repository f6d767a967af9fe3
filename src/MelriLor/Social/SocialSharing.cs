/*
 * Shares text, or a screenshot with text, through the Android share chooser by way of Unity's JNI
 * wrappers, so these calls work only in the Android player. DoSocialScreenshot stores the content
 * id in the static Content, packs its settings into a ScreenshotShareInfo and starts the
 * DoScreenShot coroutine on the singleton instance. That coroutine waits for the end of the frame,
 * works out a pixel rectangle (optionally cropped to an aspect ratio), reads it into a texture and
 * hands it to ShareTexture. ShareTexture writes a PNG into the activity's cache directory and
 * launches a SEND intent for it. OnPostSent raises OnSocialShared with the channel it receives and
 * the Content recorded by the last screenshot request.
 */
using System;
using UnityEngine;
using System.Collections;
using MelriLor.Core;

namespace MelriLor.Social
{
	public class SocialSharing : Singleton<SocialSharing>
	{
        /// <summary>
        /// Raised by OnPostSent with the channel name first and the stored Content second.
        /// </summary>
        public static Action<string, string> OnSocialShared;

		/// <summary>
		/// Holds the contentId of the most recent DoSocialScreenshot call, and each new call
		/// overwrites it.
		/// </summary>
		public static string Content { get; set; }

		public static void ShareMessage( string generic_message, string twitter_message, string app_url)
		{

			// Builds a plain-text SEND intent whose text is twitter_message followed by a space
			// and app_url, then starts it from the current activity through a chooser titled
			// "Share".
			AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject unactivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject intentobj = new AndroidJavaObject("android.content.Intent", new object[1] { "android.intent.action.SEND" });
			intentobj.Call<AndroidJavaObject>("putExtra", new object[2] { "android.intent.extra.TEXT", twitter_message + " " + app_url });
			intentobj.Call<AndroidJavaObject>("setType", new object[1] { "text/plain" });
			unactivity.Call("startActivity", new object[1] { intentobj.CallStatic<AndroidJavaObject>("createChooser", intentobj, "Share") });

		}


        /// <summary>
        /// Takes the screenshot and sets the native sharing intent up with it for the specified services
        /// </summary>
        /// <param name="_Camera"></param>
        /// <param name="_ScreenshotAreaZeroToOne"></param>
        /// <param name="_ConstrainAspectRatio"></param>
        /// <param name="_FacebookShareText"></param>
        /// <param name="_TwitterShareText"></param>
        /// <param name="_ShareLink"></param>
        /// <param name="_LocalStorageName"></param>
        public static void DoSocialScreenshot(Camera _Camera, Rect _ScreenshotAreaZeroToOne, float _ConstrainAspectRatio, string _FacebookShareText, string _TwitterShareText, string _ShareLink, string _LocalStorageName, string contentId)
        {
            // Set before the capture starts so a later OnPostSent reports this request's id; a
            // second request made before that callback replaces it.
            Content = contentId;

            // Every field is assigned below, which lets the struct be used without calling a
            // constructor.
            ScreenshotShareInfo newShareInfo;
            newShareInfo.TheCamera = _Camera;
            newShareInfo.ScreenshotAreaZeroToOne = _ScreenshotAreaZeroToOne;
            newShareInfo.ConstrainAspectRatio = _ConstrainAspectRatio;
            newShareInfo.FacebookShareText = _FacebookShareText;
            newShareInfo.TwitterShareText = _TwitterShareText;
            newShareInfo.ShareLink = _ShareLink;
            newShareInfo.LocalStorageName = _LocalStorageName;
            // A static method can't run a coroutine, so the singleton instance hosts it.
            Instance.StartCoroutine(Instance.DoScreenShot(newShareInfo));
        }

        //Store the share info about this share request
        public struct ScreenshotShareInfo
        {
            public Camera TheCamera;
            public Rect ScreenshotAreaZeroToOne; //0...1 screen coords for backbuffer capture
            public float ConstrainAspectRatio; //<=0 for none
            public string FacebookShareText; //facebook caption for share
            public string TwitterShareText; //twitter caption for share
            public string ShareLink; //link share for anything that requires one
            public string LocalStorageName; //share name prefix to use on local files where necessary
        }

        //Screenshot for twitter/facebook share, with camera share settings
        private IEnumerator DoScreenShot(ScreenshotShareInfo newShareInfo)
        {
            // ReadPixels reads the current render target, so the capture waits until the frame has
            // finished rendering.
            yield return new WaitForEndOfFrame();
            Rect screenRect = new Rect();

            //Calculate the size of screenshot in in pixels
            screenRect.x = Screen.width * newShareInfo.ScreenshotAreaZeroToOne.xMin;
            screenRect.y = Screen.height * newShareInfo.ScreenshotAreaZeroToOne.yMin;
            // The width and height fields receive the scaled right and top edges, not sizes, and
            // save_width and save_height subtract the left and bottom edges to get sizes. For
            // example, the area (0.25, 0, 0.75, 1) on a 1920-wide screen gives x 480, width 1440
            // and save_width 960.
            screenRect.width = Screen.width * newShareInfo.ScreenshotAreaZeroToOne.xMax;
            screenRect.height = Screen.height * newShareInfo.ScreenshotAreaZeroToOne.yMax;
            float save_width = screenRect.width - screenRect.x;
            float save_height = screenRect.height - screenRect.y;

            //Constrain aspect ratio on screenshot if necessary
            if (newShareInfo.ConstrainAspectRatio > 0.0f)
            {
                // The ratio is width over height, and a value of zero or less skips the crop
                // entirely.
                float save_ratio = save_width / save_height;
                if (newShareInfo.ConstrainAspectRatio > save_ratio)
                {
                    // The target is wider than the capture, so height is trimmed and centred. For
                    // example, 1920x1080 with target 2.0 gives new_height 960, y 0 + 60 = 60 and
                    // top edge 1020.
                    float new_height = save_width / newShareInfo.ConstrainAspectRatio;
                    screenRect.y += (save_height - new_height) * 0.5f;
                    screenRect.height = screenRect.y + new_height;
                    UnityEngine.Debug.Log($"Constrain ratio from {save_ratio} to {newShareInfo.ConstrainAspectRatio} : height {save_height} to {new_height}");
                    save_height = new_height;
                }
                else if (newShareInfo.ConstrainAspectRatio < save_ratio)
                {
                    // The target is narrower, so width is trimmed and centred. For example,
                    // 1920x1080 with target 1.0 gives new_width 1080, x 0 + 420 = 420 and right
                    // edge 1500.
                    float new_width = save_height * newShareInfo.ConstrainAspectRatio;
                    screenRect.x += (save_width - new_width) * 0.5f;
                    screenRect.width = screenRect.x + new_width;
                    UnityEngine.Debug.Log($"Constrain ratio from {save_ratio} to {newShareInfo.ConstrainAspectRatio} : width {save_width} to {new_width}");
                    save_width = new_width;
                }
            }

            UnityEngine.Debug.Log($"DoScreenShot captures pixels... x: {screenRect.x} to {screenRect.width}, y: {screenRect.y} to {screenRect.height}\n -> Texture size is {save_width} by {save_height}");

            //Get the screenshot texture
            Texture2D tex = new Texture2D((int)save_width, (int)save_height, TextureFormat.RGB24, false);
            // Screen coordinates start at the bottom left, and the pixels are copied to the
            // texture's origin.
            tex.ReadPixels(new Rect(screenRect.x, screenRect.y, save_width, save_height), 0, 0);
            // Apply uploads the read pixels to the GPU copy of the texture.
            tex.Apply();

            // ShareTexture encodes the PNG bytes before it returns, so the texture can be
            // destroyed straight after.
            ShareTexture(newShareInfo, tex);

            UnityEngine.Object.Destroy(tex);
        }

        /// <summary>
        /// Share a texture with a social promo to all the usual social networks (local write, facebook, twitter etc)
        /// </summary>
        /// <param name="tex"></param>
        public static void ShareTexture(ScreenshotShareInfo newShareInfo, Texture2D tex)
        {
            byte[] bytes = UnityEngine.ImageConversion.EncodeToPNG(tex);

            // A new GUID gives each share its own file name,
            // "<LocalStorageName>_ScreenShot_<guid>.png", so earlier files are not overwritten.
            string randomStringGuid = System.Guid.NewGuid().ToString();
            string png_name = newShareInfo.LocalStorageName + "_ScreenShot_" + randomStringGuid + ".png";
            string png_full_path = UnityEngine.Application.temporaryCachePath + "/" + png_name;

            string facebook_share_message = newShareInfo.FacebookShareText + " " + newShareInfo.ShareLink;
            string twitter_share_message = newShareInfo.TwitterShareText + " " + newShareInfo.ShareLink;

            AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject unactivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJavaObject unactivityfile = unactivity.Call<AndroidJavaObject>("getCacheDir");
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");

            // The file goes into the activity's getCacheDir, written with Java streams.
            AndroidJavaObject fileObject = new AndroidJavaObject("java.io.File", unactivityfile, png_name);
            AndroidJavaObject fileOutputStreamObject = new AndroidJavaObject("java.io.FileOutputStream", fileObject);
            AndroidJavaObject out2 = new AndroidJavaObject("java.io.BufferedOutputStream", fileOutputStreamObject);
            out2.Call("write", bytes);
            out2.Call("flush");
            // The stream is closed before the intent starts so the receiving app finds the
            // complete file.
            out2.Call("close");

            AndroidJavaClass contentUriClass = new AndroidJavaClass("android.support.v4.content.FileProvider");
            // Other apps can't read this app's private cache path, so FileProvider issues a
            // content URI. getUriForFile requires the authority to match a provider declared by
            // the app, with the cache directory among its paths.
            AndroidJavaObject contentUriObject = contentUriClass.CallStatic<AndroidJavaObject>("getUriForFile", unactivity, "com.melrilor.dojo.play.provider", fileObject);



            AndroidJavaObject intentobj = new AndroidJavaObject("android.content.Intent", new object[1] { "android.intent.action.SEND" });
            // The text that goes with the image is the Twitter caption plus the share link.
            intentobj.Call<AndroidJavaObject>("putExtra", new object[2] { "android.intent.extra.TEXT", twitter_share_message });
            int FLAG_GRANT_READ_URI_PERMISSION = 0x00000001;
            // Read permission on the content URI lets the app picked in the chooser open the PNG.
            intentobj.Call<AndroidJavaObject>("addFlags", new object[1] { FLAG_GRANT_READ_URI_PERMISSION });          
            intentobj.Call<AndroidJavaObject>("putExtra", new object[2] { "android.intent.extra.STREAM", contentUriObject });
            intentobj.Call<AndroidJavaObject>("setType", new object[1] { "image/png" });            
            unactivity.Call("startActivity", new object[1] { intentobj.CallStatic<AndroidJavaObject>("createChooser", intentobj, "Share") });
        }

        /// <summary>
        /// Only this callback raises OnSocialShared.
        /// </summary>
        public void OnPostSent(string channel)
        {
            Log.Debug("SocialShareManager: OnPostSent(): channel=" + channel + "\n");
            OnSocialShared?.Invoke(channel, Content);
        }

		/// <summary>
		/// A failure is logged only and raises no event.
		/// </summary>
		public void OnPostFailed(string error)
		{
			Log.Debug("SocialShareManager: OnPostFailed(): error=" + error + "\n");
		}
    }
}
