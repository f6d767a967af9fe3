/*
 * Base for items shown in the share view. Subclasses fill m_title, m_message and m_objectRarity,
 * build their visual through CreateVisual and react to clicks through OnClicked. CaptureScreen
 * copies a render texture into a Texture2D that Screenshot then returns; until it is called,
 * Screenshot is null.
 */
using UnityEngine;
using MelriLor.Core;

/// <summary>
/// An object to be placed in the share view, requirements are unknown yet - currently what is needed
/// for the Character Share Object.
/// </summary>
public abstract class ShareObject : MonoBehaviour
{
    [SerializeField]
    protected string m_titleKey;

    [SerializeField]
    protected string[] m_messageKeys;

    protected string m_title;
    protected string m_message;

    protected Rarity m_objectRarity;

    public string Title
    {
        get
        {
            return m_title;
        }
    }
    public string Message
    {
        get
        {
            return m_message;
        }
    }
    public Texture2D Screenshot
    {
        get
        {
            return m_screenshot;
        }
    }

    public Rarity Rarity
    {
        get
        {
            return m_objectRarity;
        }
    }

    protected string TitleKey
    {
        get
        {
            return m_titleKey;
        }
    }

    protected string[] MessageKeys
    {
        get
        {
            return m_messageKeys;
        }
    }

    protected string RandomMessageKey
    {
        get
        {
            // Random.Range with ints excludes the upper bound, so the index runs from 0 to
            // Length-1; an empty array makes this throw.
            return m_messageKeys[Random.Range(0, m_messageKeys.Length)];
        }
    }

    private Texture2D m_screenshot;

    public void CaptureScreen(RenderTexture renderTexture)
    {
        m_screenshot = RenderTextureToTexture2D(renderTexture);
    }

    private Texture2D RenderTextureToTexture2D(RenderTexture renderTexture)
    {
        // RGB24 keeps no alpha channel.
        Texture2D texture2D = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false);

        // ReadPixels reads from the active render texture, so the target is made active for the
        // read and the previous one is restored afterwards.
        RenderTexture currentRenderTexture = RenderTexture.active;
        RenderTexture.active = renderTexture;

        texture2D.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);

        RenderTexture.active = currentRenderTexture;

        return texture2D;
    }



    protected abstract void CreateVisual(int animNameHash, float animNormalisedTime);

    /// <summary>
    /// Called when the shared character is clicked.
    /// </summary>
    public abstract void OnClicked();
}
