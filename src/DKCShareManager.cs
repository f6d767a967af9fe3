using MelriLor.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds shareable picture cards from prefab templates, renders them through its own camera and
/// hands the image to the social share service.
/// </summary>
public class DKCShareManager : MonoBehaviour, IInitialised
{
    [SerializeField]
    Camera m_camera;
    [SerializeField]
    private Canvas m_canvas;

    public Canvas SharingCanvas { get { return m_canvas; } }

    [Header("Share Templates")]

    [SerializeField]
    private CharacterShare m_characterShareTemplate;
    [SerializeField]
    private TrapShare m_trapShareTemplate;
    [SerializeField]
    private SpellCardShare m_spellCardShareTemplate;

    private ShareObject m_currentShare;
    public ShareObject CurrentShare { get { return m_currentShare; } }

    public Camera Camera { get { return m_camera; } }

    private SocialShareManager m_shareManager;
    private Dictionary<Type, ShareObject> m_shareDictionary = new Dictionary<Type, ShareObject>();

    /// <summary>
    /// Templates are keyed by their exact runtime type, so CreateShare must ask for that same type.
    /// </summary>
    public void Initialise()
    {
        //Add all the reference share templates
        AddShareTemplateReference(m_characterShareTemplate);
        AddShareTemplateReference(m_trapShareTemplate);
        AddShareTemplateReference(m_spellCardShareTemplate);
    }

    public void Shutdown()
    {

    }

    /// <summary>
    /// Adds a reference share object to the share dictionary
    /// </summary>
    /// <param name="shareObject">The share object to add</param>
    private void AddShareTemplateReference(ShareObject shareObject)
    {
        m_shareDictionary[shareObject.GetType()] = shareObject;
    }

    /// <summary>
    /// Creates a new share object from the reference share templates
    /// </summary>
    /// <typeparam name="T">The type of share to create</typeparam>
    /// <returns>The newly created share object</returns>
    private T CreateShare<T>() where T : ShareObject
    {
        if (ManagerCollection.Get<OnlineServiceManager>().IsInternetConnected(true) == false)
        {
            StartCoroutine(ShowErrorPopup());
            return null;
        }

        // Only one share card exists at a time; any earlier one is destroyed first.
        if (m_currentShare != null)
        {
            Destroy(m_currentShare.gameObject);
        }

        ShareObject template = null;

        //Ensure the key exists
        if (!m_shareDictionary.TryGetValue(typeof(T), out template))
        {
            DKCLog.Error("Attempted to get a manager of type: " + typeof(T) + " that doesn't exist! Have you added it?");
            return null;
        }

        GameObject share = Instantiate(template.gameObject, m_canvas.transform, false);

        // Forces unit scale so the card matches the render texture size.
        share.transform.localScale = Vector3.one;

        m_currentShare = share.GetComponent<ShareObject>();

        // The 800 by 400 texture is created once and reused until EndShare destroys it.
        if(m_camera.targetTexture == null)
        {
            RenderTexture renderTexture = new RenderTexture(800, 400, 24);
            renderTexture.name = "ShareTexture";
            m_camera.targetTexture = renderTexture;
        }

        return m_currentShare as T;
    }

    /// <summary>
    /// Destroys the card and the camera's render texture.
    /// </summary>
    public void EndShare()
    {
        if (m_currentShare != null)
        {
            Destroy(m_currentShare.gameObject);
        }

        if (m_camera.targetTexture != null)
        {
            Destroy(m_camera.targetTexture);
        }
    }

    /// <summary>
    /// Starts a coroutine that allows the user to share content.
    /// </summary>
    private void ShareContent(ShareObject share)
    {
        StartCoroutine(ShareContentRoutine(share));
    }

    /// <summary>
    /// A coroutine that opens the share popup and waits for the results.
    /// </summary>
    private IEnumerator ShareContentRoutine(ShareObject share)
    {
        // Waits a frame before showing the camera so the new card is set up first.
        yield return null;

        UIExtensions.Show(m_camera);

        yield return StartCoroutine(ManagerCollection.Get<SceneTransitionManager>().LoadPopupAysnc(PopupType.SocialShare));
        var popup = ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<SocialSharePopup>();
        popup.Initialize(share);

        // The share camera stays visible until the popup closes.
        yield return popup.WaitForClose();

        UIExtensions.Hide(m_camera);
    }

    /// <summary>
    /// Create the share portrait card for a given character
    /// </summary>
    /// <param name="character">The character to share</param>
    public void ShareCharacter(Defender character, int animNameHash, float animNormalisedTime)
    {
        CharacterShare share = CreateShare<CharacterShare>();

        if (share == null)
        {
            return;
        }

        share.Populate(character, animNameHash, animNormalisedTime);

        ShareContent(share);
    }

    /// <summary>
    /// Create the share portrait card for a given trap
    /// </summary>
    /// <param name="trap">The trap to share</param>
    public void ShareTrap(Trap trap, int animNameHash, float animNormalisedTime)
    {
        TrapShare share = CreateShare<TrapShare>();

        if(share == null)
        {
            return;
        }

        share.Populate(trap, animNameHash, animNormalisedTime);

        ShareContent(share);
    }

    /// <summary>
    /// Create the share spell card for a given spell card
    /// </summary>
    /// <param name="spellCard">The spell card to share</param>
    public void ShareSpellCard(SpellCard spellCard)
    {
        SpellCardShare share = CreateShare<SpellCardShare>();

        if(share == null)
        {
            return;
        }

        share.Populate(spellCard);

        ShareContent(share);
    }

    /// <summary>
    /// Connectivity is checked again because it may have dropped while the share popup was open.
    /// </summary>
    public void ShareToPlatform(ShareObject shareObject, string provider)
    {
        //Double check again that the user is online.
        if (ManagerCollection.Get<OnlineServiceManager>().IsInternetConnected(true) == false)
        {
            StartCoroutine(ShowErrorPopup());
            return;
        }

        // The image is captured from the camera texture just before it is sent, so it shows the
        // card as currently displayed.
        shareObject.CaptureScreen(m_camera.targetTexture);

        Singleton<SocialShareManager>.Instance.DoShare(shareObject.Screenshot, provider, shareObject.Title, shareObject.Message);
    }

    private IEnumerator ShowErrorPopup()
    {
        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        yield return StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.ErrorMessage));

        GenericErrorPopup popup = sceneManager.GetCurrentPopup<GenericErrorPopup>();
        if(popup != null)
        {
            popup.Populate("OFFLINE_HEADER", "OFFLINE_POPUP_MESSAGE", GenericErrorPopup.Options.Continue);

            yield return popup.WaitForClose();
        }
    }
}
