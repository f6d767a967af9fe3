/*
 * Shows the banner sprite for a dungeon index. An index of -1 selects the last sprite, and an
 * index with no sprite leaves the image unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonsterCollectionDungeonBanner : MonoBehaviour
{
    [SerializeField]
    private Image m_banner;

    [SerializeField]
    private Sprite[] m_dungeonBanners;

    public void Initialise(int dungeonIndex)
    {
        if (dungeonIndex == -1)
        {
            dungeonIndex = m_dungeonBanners.Length - 1;
        }

        if (m_dungeonBanners == null || m_dungeonBanners.Length <= dungeonIndex || m_dungeonBanners[dungeonIndex] == null)
        {
            return;
        }

        m_banner.SetImage(m_dungeonBanners[dungeonIndex]);
    }
}
