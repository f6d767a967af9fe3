using UnityEngine;
using UnityEngine.UI;
using MelriLor.UI;

[RequireComponent(typeof(Image))]
public class ColorChanger : MonoBehaviour
{
    Image m_image;
    Material m_material;

    Color m_lastColor = Color.black;
    [SerializeField]
    private Color m_color = Color.white;

    /// <summary>
    /// Each image gets its own material copy so tinting one never tints others sharing the source
    /// material.
    /// </summary>
    void Awake()
    {
        m_image = GetComponent<Image>();
        m_material = new Material(m_image.material);
        m_image.material = m_material;

        //Set the color of the image as the color we want, then set it to white so the material isn't affected by it
        m_color = m_image.color;
        m_image.color = Color.white;

        UpdateMaterial();
    }

    void UpdateMaterial()
    {
        m_material.color = m_color;
        m_lastColor = m_color;
    }

    void Update()
    {
        // Per-channel compare, so the material is rewritten only when some channel changes.
        if (m_color.r != m_lastColor.r || m_color.g != m_lastColor.g || m_color.b != m_lastColor.b || m_color.a != m_lastColor.a)
        {
            UpdateMaterial();
        }
    }
}
