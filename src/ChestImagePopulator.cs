/*
 * Shows only the configured chest images whose type matches the chest passed to SetChest and hides
 * every other image in the inspector-assigned list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChestImagePopulator : MonoBehaviour
{
    [Serializable]
    public class ChestImage
    {
        public ChestType Type;
        public Image Image;
    }

    #pragma warning disable 0649
    [SerializeField]
    private List<ChestImage> m_images = null;
    #pragma warning restore 0649

    public void SetChest(ChestType type)
    {
        for(int i = 0; i < m_images.Count; ++i)
        {
            if(m_images[i].Type == type)
            {
                m_images[i].Image.Show();
            }
            else
            {
                m_images[i].Image.Hide();
            }
        }
    }

}
