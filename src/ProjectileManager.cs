/*
 * Keeps the list of live projectiles: Spawn builds one from the attacker's definition and level
 * and announces it to RaidManager, Update ticks all of them and then drops and announces those
 * with Health at or below 0, and Clear announces every removal before emptying.
 */
using System.Collections.Generic;

public sealed class ProjectileManager
{
    private List<Projectile> m_projectiles = new List<Projectile>();

    public ProjectileManager()
    {
    }

    public List<Projectile> Projectiles
    {
        get
        {
            return m_projectiles;
        }
    }

    public void Update(double deltaTime)
    {
        for (int i = 0; i < m_projectiles.Count; i++)
        {
            m_projectiles[i].Update(deltaTime);
        }

        // Removing from the end keeps the indices of entries not yet checked valid.
        for (int i = m_projectiles.Count - 1; i >= 0; i--)
        {
            if ( m_projectiles[i].Health <= 0f )
            {
                ManagerCollection.Get<RaidManager>().OnProjectileRemoved(m_projectiles[i]);
                m_projectiles.RemoveAt(i);
            }
        }
    }

    public Projectile Spawn(Character attacker, Character target)
    {
        Projectile projectile;
        // Taken from the current count, so after removals an index can repeat one still in use.
        int projectileIndex = m_projectiles.Count;

        projectile = new Projectile(ManagerCollection.Get<CharacterManager>(), attacker.Definition, attacker.Level, projectileIndex);
        m_projectiles.Add(projectile);
        projectile.Spawn(attacker.EnvironmentIndex, attacker, target);
        ManagerCollection.Get<RaidManager>().OnProjectileAdded(projectile);
        return projectile;
    }

    public void Clear()
    {
        for (int i = 0; i < m_projectiles.Count; i++)
        {
            ManagerCollection.Get<RaidManager>().OnProjectileRemoved(m_projectiles[i]);
        }

        m_projectiles.Clear();
    }
}
