/*
 * Popup that lets the player send the current share to a platform. Awake takes the share object
 * and the share camera's render target from the share manager. Initialize tints the platform mask
 * by the share's rarity. ShareToPlatform hands the stored share and the platform name back to the
 * manager, and Close ends the share. Opening the screen and pressing share are both reported as
 * tracking events.
 */
using System.Collections.Generic;
using MelriLor.Core.Collections;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;

public class SocialSharePopup : Popup
{
    [System.Serializable]
    public class SocialProviderDetails
    {
        public string UnlocalizedName;
        public string LocalisationKey;
        public Sprite Sprite;
    }

    [System.Serializable]
    public class SocialIconDictionary : SerializableDictionary<string, SocialProviderDetails>
    {

    }

    [SerializeField]
    private RawImage m_rawImage;

    [SerializeField]
    private RectTransform m_buttonParent;

    [SerializeField]
    private Image m_platformMask;

    [SerializeField]
    private GameObject m_buttonPrefab;

    [SerializeField]
    private SocialIconDictionary m_iconCollection = new SocialIconDictionary();

    [SerializeField]
    private List<string> m_safeShares = new List<string>();

    private ShareObject m_shareObject;

    private DKCShareManager m_shareManager;

    protected override void Awake()
    {
        base.Awake();

        m_shareManager = ManagerCollection.Get<DKCShareManager>();
        // Captured once here; ShareToPlatform uses this value even if Initialize is passed another
        // share.
        m_shareObject = m_shareManager.CurrentShare;
        // Shows whatever the share camera renders into its target texture.
        m_rawImage.texture = m_shareManager.Camera.targetTexture;

        Singleton<Tracking>.Instance.SendButtonActionEvent(FunnelData.FunnelType.Social, Tracking.Button.AccessedScreenWithButton);
    }

    public void Initialize(ShareObject share)
    {
        RarityVisualDefinition rarityDef = ManagerCollection.Get<CollectableVisualsManager>().GetRarityByRarity(share.Rarity);

        if (rarityDef != null)
        {
            m_platformMask.SetColor(rarityDef.InfoPopupBackPanelColor);
        }
        else
        {
            DKCLog.Error("Can not find Rarity for " + share.Rarity);
        }
    }

    public void ShareToPlatform(string platform)
    {
        m_shareManager.ShareToPlatform(m_shareObject, platform);
        Singleton<Tracking>.Instance.SendButtonActionEvent(FunnelData.FunnelType.Social, Tracking.Button.PressesButton);
    }

    public override void Close()
    {
        base.Close();
        // Runs after the popup's own close, so the manager ends the share last.
        m_shareManager.EndShare();
    }

    public void _OnShareImageClicked(Vector3 screenPosition)
    {
        // Reads the manager's current share afresh rather than the one stored in Awake.
        ManagerCollection.Get<DKCShareManager>().CurrentShare.OnClicked();
    }
}
