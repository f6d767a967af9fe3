/*
 * Clones materials that use one of three tintable shaders, so a group of renderers and UI images
 * can be recoloured together without changing the shared assets. AddInTransform walks a hierarchy
 * and replaces each matching material with a clone, looked up by the source material's name.
 * SetTint then writes the colour to every clone made so far. Each instance serves one group, such
 * as one room or the global set, so clones are shared within a group but not across groups.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class RoomMaterials
{
#region Statics
    /// <summary>
    /// Only materials whose shader name exactly matches one of these are cloned; all others are
    /// left untouched.
    /// </summary>
    private static readonly string[] SHADERS = new string[] { "Unlit/HardLightBlend", "Unlit/HardLightBlendSolid", "Unlit/HardLightBlendSolidTransparent" };
#endregion

#region Fields
    /// <summary>
    /// Keyed by material name, so renderers that share a material also share one clone. The list
    /// lets SetTint loop by index.
    /// </summary>
    private Dictionary<string, Material> m_clonedMaterials;
    private List<Material> m_clonedMaterialsList;
#endregion

#region Methods
    public void SetTint(Color tint)
    {
        for (int i = 0; i < m_clonedMaterialsList.Count; i++)
        {
            // Both properties are written so that shaders reading either name pick up the tint.
            m_clonedMaterialsList[i].SetColor("_Tint", tint);
            m_clonedMaterialsList[i].SetColor("_Color", tint);
        }
    }

    public void AddInTransform(GameObject go)
    {
        AddInTransform(go.transform);
    }

    public void AddInTransform(Transform transform)
    {
        // GetComponentsInChildren skips inactive objects by default, so children that are already
        // disabled are not registered.
        Renderer[] renderers = transform.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer renderer = renderers[i];
            // Only the first material of a renderer is checked and replaced.
            if (IsIncludedShader(renderer.sharedMaterial.shader))
            {
                AddRenderer(renderer);
            }
        }

        Image[] images = transform.GetComponentsInChildren<Image>();
        for (int i = 0; i < images.Length; i++)
        {
            Image image = images[i];
            if (IsIncludedShader(image.material.shader))
            {
                AddImage(image);
            }
        }
    }
#endregion

#region Methods - Privates

    private void AddRenderer(Renderer renderer)
    {
        string materialName = renderer.sharedMaterial.name;
        Material material;
        if (!m_clonedMaterials.TryGetValue(materialName, out material))
        {
            material = new Material(renderer.sharedMaterial);
            m_clonedMaterials[materialName] = material;
            m_clonedMaterialsList.Add(material);
        }
        // The renderer now holds the clone, so a later call over the same object looks it up by
        // the clone's name.
        renderer.sharedMaterial = material;
    }

    private void AddImage(Image image)
    {
        string materialName = image.material.name;
        Material material;
        if (!m_clonedMaterials.TryGetValue(materialName, out material))
        {
            material = new Material(image.material);
            m_clonedMaterials[materialName] = material;
            m_clonedMaterialsList.Add(material);
        }
        image.material = material;
    }

    private bool IsIncludedShader(Shader shader)
    {
        for (int i = 0; i < SHADERS.Length; i++)
        {
            if (SHADERS[i] == shader.name)
            {
                return true;
            }
        }

        return false;
    }
#endregion

#region Accessors
#endregion

#region Unity Messages
    public RoomMaterials()
    {
        m_clonedMaterials = new Dictionary<string, Material>();
        m_clonedMaterialsList = new List<Material>();
    }
#endregion
}
