using MelriLor.Core;
using MelriLor.Social;
using UnityEngine;

/// <summary>
/// Hands a share card to the device's share sheet, where the player posts it to the provider.
/// </summary>
public class SocialShareManager : Singleton<SocialShareManager>
{
    /// <summary>
    /// The provider names the image file; the title is the content that OnSocialShared reports
    /// once the post is sent.
    /// </summary>
    public void DoShare(Texture2D image, string provider, string title, string message)
    {
        SocialSharing.ScreenshotShareInfo shareInfo = new SocialSharing.ScreenshotShareInfo();
        shareInfo.FacebookShareText = message;
        shareInfo.TwitterShareText = message;
        shareInfo.ShareLink = string.Empty;
        shareInfo.LocalStorageName = provider;

        SocialSharing.Content = title;
        SocialSharing.ShareTexture(shareInfo, image);
    }
}
