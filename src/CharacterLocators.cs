using UnityEngine;

/// <summary>
/// Points on a character's visual: where damage numbers appear and where projectiles leave from.
/// </summary>
public class CharacterLocators : MonoBehaviour
{
    [SerializeField] private GameObject m_damage;
    [SerializeField] private GameObject m_projectile;

    public GameObject Damage
    {
        get { return m_damage; }
    }

    public GameObject Projectile
    {
        get { return m_projectile; }
    }
}
